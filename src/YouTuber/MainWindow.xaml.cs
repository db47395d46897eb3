using System;
using System.ComponentModel;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Net;
using Microsoft.Win32;

namespace YouTuber
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        // Counts the lookups started, so that only the newest one fills the list.
        int lookups;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void DownloadBtn_Click(object sender, RoutedEventArgs e)
        {
            if (cmo.SelectedItem != null)
            {
                // The suggested file name is title plus extension, for example "clip.mp4".
                SaveFileDialog dialog = new SaveFileDialog();
                var video = cmo.SelectedItem as YoutubeVideo;
                dialog.FileName = video.VideoTitle + "." + video.Extention;
                if (dialog.ShowDialog() == true)
                {
                    startDownload(video.DownloadUrl, dialog.FileName);
                }
            }
        }
        void startDownload(string link,string topath)
        {
            // A new client for each download, so several downloads can run side by side, each
            // reporting to the same bar and label.
            WebClient client = new WebClient();

            client.DownloadProgressChanged += client_DownloadProgressChanged;
            client.DownloadFileCompleted += client_DownloadFileCompleted;

            // Returns at once. The progress and completion events are raised on the UI thread
            // because the download starts from it.
            client.DownloadFileAsync(new Uri(link), topath);
        }
        void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            double bytesIn = e.BytesReceived;
            double totalBytes = e.TotalBytesToReceive;
            // For example, 512 of 2048 bytes gives 25, which truncates to 25 on the bar.
            double percentage = bytesIn / totalBytes * 100;

            Status.Content = "Downloaded " + e.BytesReceived + " of " + e.TotalBytesToReceive;
            // With no length from the server the total is -1 (or 0 for an empty file), and the bar
            // stays where it is.
            if (totalBytes > 0)
                progressbar.Value = Math.Truncate(percentage);
        }
        void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A failed or cancelled download leaves a broken file, so it isn't shown as completed.
            if (e.Error != null)
                Status.Content = "Failed: " + e.Error.Message;
            else if (e.Cancelled)
                Status.Content = "Cancelled";
            else
                Status.Content = "Completed";
        }

        /// <summary>
        /// Runs on every keystroke. The list is cleared first, so text that fails to parse leaves
        /// it empty.
        /// </summary>
        private async void Urltxtbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var youtubeUrl = new YoutubeUrl();
            int lookup = ++lookups;
            progressbar.IsIndeterminate = true;
            try
            {
                cmo.Items.Clear();
                // Only absolute URIs reach the service, so partial text makes no request.
                if (Uri.TryCreate(Urltxtbox.Text, UriKind.Absolute, out _))
                {
                    // Any network or JSON error is swallowed and the list stays empty.
                    var videos = await youtubeUrl.getVideos(Urltxtbox.Text);
                    // A lookup that a newer keystroke has overtaken adds nothing to its list.
                    if (lookup == lookups)
                        foreach (var video in videos)
                            cmo.Items.Add(video);
                }
            }
            catch
            {

            }
          
            // Runs whether the lookup succeeded or failed; a newer lookup still running keeps it on.
            if (lookup == lookups)
                progressbar.IsIndeterminate = false;
        }
    }
}

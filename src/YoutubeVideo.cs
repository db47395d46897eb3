/*
 * Describes one downloadable stream and fills in its size and format. After DownloadUrl is set,
 * SetAll asks the server for the length of the link and reads the itag code from the link to pick
 * a container name and frame size. ToString then renders these for display, for example "MP4
 * (1280-720) - 1.5 MB". Size stays 0, and the format stays "Unknown" with 0×0, when a step finds
 * nothing.
 */
using System;
using System.Windows;
using System.Net;

public class YoutubeVideo
{
    private string _videoID;
    private string _videoTitle;
    private string _extention;
    private string _downloadUrl;
    private string _videoUrl;
    private long _videoSize;
    private Size _dimension;
    private long _length;
    public string VideoID
    {
        get
        {
            return _videoID;
        }
        set
        {
            _videoID = value;
        }
    }
    public string VideoTitle
    {
        get
        {
            return _videoTitle;
        }
        set
        {
            _videoTitle = value;
        }
    }
    public string Extention
    {
        get
        {
            return _extention;
        }
        set
        {
            _extention = value;
        }
    }
    public string DownloadUrl
    {
        get
        {
            return _downloadUrl;
        }
        set
        {
            _downloadUrl = value;
        }
    }
    public string VideoUrl
    {
        get
        {
            return _videoUrl;
        }
        set
        {
            _videoUrl = value;
        }
    }
    public long VideoSize
    {
        get
        {
            return _videoSize;
        }
        set
        {
            _videoSize = value;
        }
    }
    public Size Dimension
    {
        get
        {
            return _dimension;
        }
        set
        {
            _dimension = value;
        }
    }
    public long Length
    {
        get
        {
            return _length;
        }
        set
        {
            _length = value;
        }
    }
    /// <summary>
    /// DownloadUrl must be set first: both steps read it, and SetQuality calls Contains on it,
    /// which throws when it is null.
    /// </summary>
    public void SetAll()
    {
        SetSize();
        SetQuality();
    }
    private void SetSize(long size)
    {
        VideoSize = size;
    }
    /// <summary>
    /// Sends a request and reads ContentLength from the response headers, then aborts the request
    /// instead of reading the body. A length of -1 (no length header) or any failure leaves
    /// VideoSize unchanged, which is 0 for a new object; getVideos counts that as a failed link.
    /// </summary>
    private void SetSize()
    {
        try
        {
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(DownloadUrl);
            var httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            var contentLength = httpWebResponse.ContentLength;
            httpWebRequest.Abort();
            if (contentLength != -1)
            {
                SetSize(contentLength);
            }
        }
        catch (Exception ex)
        {
        }
    }
    private void SetQuality(string Extention, Size Dimension)
    {
        this.Extention = Extention;
        this.Dimension = Dimension;
    }
    /// <summary>
    /// Resets to "Unknown" and 0×0 first, so a link with no listed itag keeps those values. The
    /// tests are substring checks on the whole link, and the first match wins. An earlier, shorter
    /// code that is a prefix of another (for example "itag=5" and "itag=5x") takes it, so a new
    /// code must go above any code that is its prefix. Entries with 0×0 name a container but give
    /// no frame size.
    /// </summary>
    public void SetQuality()
    {
        SetQuality("Unknown", new Size(0, 0));
        if (DownloadUrl.Contains("itag=5"))
        {
            SetQuality("flv", new Size(320, 240));
        }
        else if (DownloadUrl.Contains("itag=6"))
        {
            SetQuality("flv", new Size(480, 360));
        }
        else if (DownloadUrl.Contains("itag=17"))
        {
            SetQuality("3gp", new Size(176, 144));
        }
        else if (DownloadUrl.Contains("itag=18"))
        {
            SetQuality("mp4", new Size(480, 360));
        }
        else if (DownloadUrl.Contains("itag=22"))
        {
            SetQuality("mp4", new Size(1280, 720));
        }
        else if (DownloadUrl.Contains("itag=34"))
        {
            SetQuality("flv", new Size(400, 226));
        }
        else if (DownloadUrl.Contains("itag=35"))
        {
            SetQuality("flv", new Size(640, 380));
        }
        else if (DownloadUrl.Contains("itag=36"))
        {
            SetQuality("3gp", new Size(320, 240));
        }
        else if (DownloadUrl.Contains("itag=37"))
        {
            SetQuality("mp4", new Size(1920, 1080));
        }
        else if (DownloadUrl.Contains("itag=38"))
        {
            SetQuality("mp4", new Size(2048, 1080));
        }
        else if (DownloadUrl.Contains("itag=43"))
        {
            SetQuality("webm", new Size(480, 360));
        }
        else if (DownloadUrl.Contains("itag=44"))
        {
            SetQuality("webm", new Size(640, 480));
        }
        else if (DownloadUrl.Contains("itag=45"))
        {
            SetQuality("webm", new Size(1280, 720));
        }
        else if (DownloadUrl.Contains("itag=46"))
        {
            SetQuality("webm", new Size(1920, 1080));
        }
        else if (DownloadUrl.Contains("itag=82"))
        {
            SetQuality("mp4", new Size(640, 360));
        }
        else if (DownloadUrl.Contains("itag=83"))
        {
            SetQuality("mp4", new Size(854, 480));
        }
        else if (DownloadUrl.Contains("itag=84"))
        {
            SetQuality("mp4", new Size(1280, 720));
        }
        else if (DownloadUrl.Contains("itag=85"))
        {
            SetQuality("mp4", new Size(1920, 1080));
        }
        else if (DownloadUrl.Contains("itag=133"))
        {
            SetQuality("mp4", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=140"))
        {
            SetQuality("m4a", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=139"))
        {
            SetQuality("m4a", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=160"))
        {
            SetQuality("mp4", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=136"))
        {
            SetQuality("mp4", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=134"))
        {
            SetQuality("mp4", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=141"))
        {
            SetQuality("m4a", new Size(0, 0));
        }
        else if (DownloadUrl.Contains("itag=135"))
        {
            SetQuality("mp4", new Size(0, 0));
        }
    }
    public override string ToString()
    {
        // The placeholder entry getVideos adds when no sizes are found has no Extention; it shows
        // as the Unknown format, like a link with no known itag.
        return string.Format("{0} ({1}-{2}) - {3}", (Extention ?? "Unknown").ToUpper(), Dimension.Width, Dimension.Height, formatSizeBinary(VideoSize, 2));
    }
    /// <summary>
    /// Divides by 1024 until the value is below 1024, counting the steps to pick the unit. For
    /// example, 1536 becomes 1.5 after one step, giving "1.5 KB", and 0 gives "0 Bytes". A long
    /// tops out within the EB range, so the index stays inside the table.
    /// </summary>
    private string formatSizeBinary(long size, int decimals = 2)
    {
        var sizes = new[] {
			"Bytes",
			"KB",
			"MB",
			"GB",
			"TB",
			"PB",
			"EB",
			"ZB",
			"YB"
		};
        double sz = size;
        int order = 0;
        while (sz >= 1024 & order < sizes.Length)
        {
            sz /= 1024;
            order += 1;
        }
        return string.Format("{0} {1}", Math.Round(sz, decimals).ToString(), sizes[order]);
    }
}

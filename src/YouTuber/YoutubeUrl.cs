/*
 * Adds a settable Url string to the YoutubeUrl lookup class.
 */
namespace YouTuber
{
	public partial class YoutubeUrl
	{
		public string Url { get; set; }
	}
}

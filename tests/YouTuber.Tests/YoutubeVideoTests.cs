/*
 * Checks that SetQuality takes extension and dimensions from the itag in DownloadUrl, and that
 * ToString scales the size.
 */
using Xunit;

namespace YouTuber.Tests
{
	public class YoutubeVideoTests
	{
		/// <summary>
		/// 5368709 / 1048576 is 5.1199, shown as 5.12 MB; 2048 is 2 KB; itag 999 is unmapped, so it
		/// gives Unknown and zero dimensions.
		/// </summary>
		[Theory]
		[InlineData("http://host/videoplayback?itag=22&id=a", 5368709, "mp4", 1280, 720, "MP4 (1280-720) - 5.12 MB")]
		[InlineData("http://host/videoplayback?itag=43&id=a", 2048, "webm", 480, 360, "WEBM (480-360) - 2 KB")]
		[InlineData("http://host/videoplayback?itag=999&id=a", 12, "Unknown", 0, 0, "UNKNOWN (0-0) - 12 Bytes")]
		public void SetQualityMapsTheItagToItsFormat(string link, long size, string extention, int width, int height, string shown)
		{
			var video = new global::YoutubeVideo { DownloadUrl = link, VideoSize = size };
			video.SetQuality();
			Assert.Equal(extention, video.Extention);
			Assert.Equal(width, video.Dimension.Width);
			Assert.Equal(height, video.Dimension.Height);
			Assert.Equal(shown, video.ToString());
		}
	}
}

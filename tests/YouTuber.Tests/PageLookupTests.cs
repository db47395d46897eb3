using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace YouTuber.Tests
{
	public class PageLookupTests : IClassFixture<StandIn>
	{
		readonly StandIn standIn;

		public PageLookupTests(StandIn standIn)
		{
			this.standIn = standIn;
		}

		[Fact]
		public async Task GetVideosReadsEachStreamOfTheWatchPage()
		{
			var videos = await new global::YoutubeUrl().getVideos(standIn.Address + "watch?v=sampleclip1");

			Assert.Equal(new[] { "mp4", "mp4", "webm" }, videos.Select(v => v.Extention));
			Assert.Equal(new[] { 480, 1280, 480 }, videos.Select(v => (int)v.Dimension.Width));
			Assert.Equal(new[] { 360, 720, 360 }, videos.Select(v => (int)v.Dimension.Height));
			var files = new[] { "18-360p.mp4", "22-720p.mp4", "43-360p.webm" };
			for (int i = 0; i < files.Length; i++)
			{
				Assert.Equal("sampleclip1", videos[i].VideoID);
				Assert.Equal("Sample clip", videos[i].VideoTitle);
				Assert.Equal(new FileInfo(Path.Combine(standIn.Media, "sampleclip1", files[i])).Length, videos[i].VideoSize);
			}
		}

		[Fact]
		public async Task GetVideosGivesOneUnknownEntryForAnUnknownVideo()
		{
			var videos = await new global::YoutubeUrl().getVideos(standIn.Address + "watch?v=unknown");

			Assert.Equal("unknown", Assert.Single(videos).VideoID);
			Assert.Equal("UNKNOWN (0-0) - 0 Bytes", videos[0].ToString());
		}
	}
}

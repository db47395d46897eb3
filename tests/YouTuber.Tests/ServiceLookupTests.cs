/*
 * Checks the converter-service lookup and the SampleVideo JSON model against the fixture's
 * VideoService, which lists a video's files as JSON and serves each file through a signed link.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace YouTuber.Tests
{
	public class ServiceLookupTests : IClassFixture<StandIn>
	{
		readonly StandIn standIn;

		public ServiceLookupTests(StandIn standIn)
		{
			this.standIn = standIn;
			// ServiceUrl is static, so each test instance sets it before any lookup runs.
			YoutubeUrl.ServiceUrl = standIn.Address + "api/widget-json/youtube/fk+";
		}

		[Fact]
		public async Task GetVideosListsEachFormatOfAVideo()
		{
			var videos = await new YoutubeUrl().getVideos(standIn.Address + "watch?v=sampleclip1");

			Assert.Equal(new[] { "MP4 (360p)", "MP4 (720p)", "WEBM (360p)" }, videos.Select(v => v.ToString()));
			var files = new[] { "18-360p.mp4", "22-720p.mp4", "43-360p.webm" };
			for (int i = 0; i < files.Length; i++)
			{
				var file = Path.Combine(standIn.Media, "sampleclip1", files[i]);
				Assert.Equal("Sample clip", videos[i].VideoTitle);
				Assert.Equal(Path.GetExtension(file).TrimStart('.'), videos[i].Extention);
				Assert.Equal(new FileInfo(file).Length, videos[i].FileSize);
				// The link must return the file's exact bytes; the service answers 403 when the
				// signature in it does not match.
				Assert.Equal(File.ReadAllBytes(file), new WebClient().DownloadData(videos[i].DownloadUrl));
			}
			// The service writes the literal null for an id its folder does not hold.
			Assert.Null(await new YoutubeUrl().getVideos(standIn.Address + "watch?v=unknown"));
		}

		[Fact]
		public void SampleVideoReadsAndWritesOneFormat()
		{
			var json = new WebClient().DownloadString(YoutubeUrl.ServiceUrl + WebUtility.UrlEncode(standIn.Address + "watch?v=sampleclip1"));
			// Element 1 is 22-720p.mp4, second in ordinal order; the 37 below is that file's
			// length in bytes.
			var video = SampleVideo.FromJson(JArray.Parse(json)[1].ToString());

			Assert.Equal("sampleclip1", video.VideoId);
			Assert.Equal("Sample clip", video.VideoTitle);
			Assert.Equal("mp4", video.Extention);
			Assert.Equal("720p", video.QualityText);
			Assert.Equal(37, video.FileSize);
			Assert.True(video.Ready);
			Assert.Contains("itag=22", video.DownloadUrl);
			Assert.Equal(video.ToJson(), SampleVideo.FromJson(video.ToJson()).ToJson());
		}
	}
}

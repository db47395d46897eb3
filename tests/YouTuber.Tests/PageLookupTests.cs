/*
 * Checks the page-reading lookup against the VideoService that the StandIn fixture starts once for
 * this class. The lookup must return one entry per stream, in the service's file-name order, with
 * sizes equal to the files on disk. A second page fetch must replace a first one whose links found
 * no sizes. An unknown id must give a single empty entry.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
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

			// The service orders files ordinally as 18-360p, 22-720p and 43-360p, which sets this
			// sequence; the dimensions are those the lookup gives for itags 18, 22 and 43.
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
		public async Task GetVideosKeepsOnlyTheStreamsOfThePassThatFoundSizes()
		{
			// A page host whose first answer links each stream at a path that the stand-in doesn't
			// serve, so the first pass finds no sizes and a second pass reads the real page.
			var page = new WebClient().DownloadString(standIn.Address + "watch?v=sampleclip1");
			// Every videoplayback in the map becomes gone, a path the service answers with 404.
			var answers = new Queue<string>(new[] { page.Replace("videoplayback", "gone"), page });
			var host = new HttpListener();
			var address = "http://127.0.0.1:" + StandIn.FreePort() + "/";
			host.Prefixes.Add(address);
			host.Start();
			var serving = Task.Run(() =>
			{
				// The loop answers only two requests, so awaiting serving below also shows that
				// the lookup fetched the page a second time.
				while (answers.Count > 0)
				{
					var context = host.GetContext();
					var body = Encoding.UTF8.GetBytes(answers.Dequeue());
					context.Response.OutputStream.Write(body, 0, body.Length);
					context.Response.Close();
				}
			});

			var videos = await new global::YoutubeUrl().getVideos(address + "watch?v=sampleclip1");
			await serving;
			host.Stop();

			Assert.Equal(3, videos.Count);
			Assert.All(videos, v => Assert.Contains("videoplayback", v.DownloadUrl));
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

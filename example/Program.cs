using System;
using System.Threading.Tasks;

namespace Example
{
	/// <summary>
	/// The example of both lookups: dotnet run --project example -- "page link" "service address"
	/// </summary>
	static class Program
	{
		static async Task Main(string[] args)
		{
			Console.WriteLine("Page-reading lookup:");
			foreach (var video in await new YoutubeUrl().getVideos(args[0]))
				Console.WriteLine(video + "  " + video.DownloadUrl);

			Console.WriteLine("Converter service lookup:");
			YouTuber.YoutubeUrl.ServiceUrl = args[1];
			// The service answers null for an id that it doesn't hold.
			foreach (var video in await new YouTuber.YoutubeUrl().getVideos(args[0]) ?? new System.Collections.Generic.List<YouTuber.YoutubeVideo>())
				Console.WriteLine(video + "  " + video.DownloadUrl);
		}
	}
}

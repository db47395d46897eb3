using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace YouTuber
{
	public partial class YoutubeUrl
	{
		/// <summary>
		/// The converter service's address; getVideos asks it followed by the encoded page link.
		/// </summary>
		public static string ServiceUrl = "https://api.onlinevideoconverter.pro/api/widget-json/youtube/fk+";

		/// <summary>
		/// Returns null when the response body is the JSON null. A non-success status throws.
		/// </summary>
		public async Task<List<YoutubeVideo>> getVideos(string url)
		{
			string json;
			using (var client = new HttpClient())
			{
				// The service is called with a browser-like user agent and a fixed referer.
				client.DefaultRequestHeaders.Add("user-agent", "Mozilla/5.0 (Windows NT 10.0; Win64; x64)");
				client.DefaultRequestHeaders.Add("referer", "https://keepvid.pro/en/youtube/fVhK10QuOt4");
				// The page link is UTF-8 URL-encoded so it fits into the request path after ServiceUrl.
				json = await client.GetStringAsync(ServiceUrl + HttpUtility.UrlEncode(url, Encoding.UTF8));
			}
			var videos = JsonConvert.DeserializeObject<List<YoutubeVideo>>(json);

			return videos;
		}
	}
}

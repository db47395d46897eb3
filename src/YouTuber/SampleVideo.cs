using System;

namespace YouTuber
{
	public partial class SampleVideo : YoutubeVideo
	{
		/// <summary>
		/// Parses with the shared settings so that date strings stay as text unless a property is
		/// typed as a date.
		/// </summary>
		public static SampleVideo FromJson(string json) => Newtonsoft.Json.JsonConvert.DeserializeObject<SampleVideo>(json, YouTuber.Converter.Settings);
	}

	public static class Serialize
	{
		/// <summary>
		/// Extension method, so callers can write video.ToJson().
		/// </summary>
		public static string ToJson(this SampleVideo self) => Newtonsoft.Json.JsonConvert.SerializeObject(self, YouTuber.Converter.Settings);
	}
}

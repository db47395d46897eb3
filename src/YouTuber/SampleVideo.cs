/*
 * Converts a SampleVideo from and to JSON with Converter.Settings; ToJson is an extension, called
 * as video.ToJson().
 */
using System;
using Newtonsoft.Json;

namespace YouTuber
{
	public partial class SampleVideo : YoutubeVideo
	{
		public static SampleVideo FromJson(string json) => JsonConvert.DeserializeObject<SampleVideo>(json, Converter.Settings);
	}

	public static class Serialize
	{
		public static string ToJson(this SampleVideo self) => JsonConvert.SerializeObject(self, Converter.Settings);
	}
}

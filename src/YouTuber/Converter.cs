/*
 * Shared Json.NET settings that SampleVideo's FromJson and ToJson pass on; getVideos deserializes
 * its list without them.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace YouTuber
{
	internal static class Converter
	{
		/// <summary>
		/// Date strings without a zone are read as UTC.
		/// </summary>
		public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
		{
			MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
			DateParseHandling = DateParseHandling.None,
			Converters =
			{
				new IsoDateTimeConverter { DateTimeStyles = DateTimeStyles.AssumeUniversal }
			},
		};
	}
}

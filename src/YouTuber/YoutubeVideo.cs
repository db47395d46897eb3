/*
 * One downloadable format as getVideos deserializes it from the service's JSON, matching
 * properties by name and ignoring case; the window lists these and saves DownloadUrl to a file
 * named VideoTitle.Extention.
 */
using System;
using System.Web;

namespace YouTuber
{
	public class YoutubeVideo
	{
		public int Quality { get; set; }
		public int Progress { get; set; }
		public string VideoTitle { get; set; }
		public string VideoId { get; set; }
		public string DownloadUrl { get; set; }
		public string Action { get; set; }
		public string Extention { get; set; }
		public string ThumbnailUrl { get; set; }
		public int Length { get; set; }
		public bool AsAudioOnly { get; set; }
		public bool HasError { get; set; }
		public long? FileSize { get; set; }
		public bool Ready { get; set; }
		public int QualityRank { get; set; }
		public string QualityText { get; set; }
		public string RequestedAction { get; set; }
		public string OnlyNewTools { get; set; }
		public bool InProgress { get; set; }

		/// <summary>
		/// What the list shows for this format, e.g. "MP4 (720p)".
		/// </summary>
		public override string ToString()
		{
			// Extention must be non-null here; a null QualityText gives empty parentheses, e.g.
			// "MP4 ()".
			return string.Format("{0} ({1})", Extention.ToUpper(), QualityText);
		}
	}
}

// Stand-in for the online converter service that the window asks for a video's formats, and for
// the video site whose watch page the older page-reading lookup reads. It is neither: a small
// HttpListener server on 127.0.0.1 that answers from a media folder, one sub-folder per video id
// holding title.txt and one file per stream named <itag>-<quality text>.<extension>, e.g. 22-720p.mp4.
//   /api/widget-json/youtube/fk+<url-encoded link>  the video's streams as a JSON array, or null
//   /watch?v=<id>  a page with the title and the stream map, or without the map for an unknown id
//   /videoplayback?id=<id>&itag=<itag>&signature=<signature>  a stream file's bytes
// Start it with: dotnet run --project stubs/VideoService -- stubs/media 8080
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace Stubs
{
	public class VideoService
	{
		const string ServicePath = "/api/widget-json/youtube/fk+";

		readonly string media;
		readonly string address;
		readonly HttpListener listener = new HttpListener();

		public VideoService(string media, int port)
		{
			this.media = media;
			address = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(address);
		}

		static void Main(string[] args)
		{
			new VideoService(args[0], int.Parse(args[1])).Start();
			Thread.Sleep(Timeout.Infinite);
		}

		public void Start()
		{
			listener.Start();
			new Thread(() =>
			{
				while (listener.IsListening)
				{
					try
					{
						var context = listener.GetContext();
						ThreadPool.QueueUserWorkItem(_ => Answer(context));
					}
					catch (Exception)
					{
					}
				}
			}) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			listener.Stop();
		}

		void Answer(HttpListenerContext context)
		{
			var request = context.Request;
			var response = context.Response;
			try
			{
				if (request.RawUrl.StartsWith(ServicePath))
					Send(response, 200, "application/json", Encoding.UTF8.GetBytes(Formats(HttpUtility.UrlDecode(request.RawUrl.Substring(ServicePath.Length)))));
				else if (request.Url.AbsolutePath == "/watch")
					Send(response, 200, "text/html", Encoding.UTF8.GetBytes(Page(request.QueryString["v"])));
				else if (request.Url.AbsolutePath == "/videoplayback")
					Play(response, request.QueryString["id"], request.QueryString["itag"], request.QueryString["signature"]);
				else
					Send(response, 404, "text/plain", new byte[0]);
			}
			catch (Exception)
			{
				// A bad request, or a client that hung up once it had read the headers.
				response.Abort();
			}
		}

		string Formats(string link)
		{
			var uri = new Uri(link);
			var id = uri.Host.EndsWith("youtu.be") ? uri.AbsolutePath.Trim('/') : HttpUtility.ParseQueryString(uri.Query)["v"];
			var streams = Streams(id);
			if (streams == null)
				return "null";
			var title = Title(id);
			return JsonConvert.SerializeObject(streams.Select(stream => new
			{
				videoId = id,
				videoTitle = title,
				extention = stream.Extension,
				qualityText = stream.Quality,
				fileSize = new FileInfo(stream.Path).Length,
				ready = true,
				downloadUrl = address + "videoplayback?id=" + id + "&itag=" + stream.Itag + "&signature=" + Signature(id, stream.Itag),
			}));
		}

		/// <summary>
		/// The stream map gives each stream's signature under one of the three keys that the reader
		/// accepts, in turn, so that each form is read.
		/// </summary>
		string Page(string id)
		{
			var streams = Streams(id);
			if (streams == null)
				return "<html><body>This video is unavailable.</body></html>";
			var keys = new[] { "sig", "s", "signature" };
			var map = string.Join(",", streams.Select((stream, i) => "url=" + HttpUtility.UrlEncode(address + "videoplayback")
				+ "\\u0026itag=" + stream.Itag + "\\u0026id=" + id + "\\u0026" + keys[i % keys.Length] + "=" + Signature(id, stream.Itag)));
			return "<html><head><script>var config = {'VIDEO_TITLE': '" + Title(id) + "'};\n"
				+ "var args = {\"url_encoded_fmt_stream_map\":\"" + map + "\"};</script></head><body></body></html>";
		}

		void Play(HttpListenerResponse response, string id, string itag, string signature)
		{
			if (signature == null || signature != Signature(id, itag))
			{
				Send(response, 403, "text/plain", new byte[0]);
				return;
			}
			var stream = (Streams(id) ?? new List<StreamFile>()).FirstOrDefault(s => s.Itag == itag);
			if (stream == null)
				Send(response, 404, "text/plain", new byte[0]);
			else
				Send(response, 200, "application/octet-stream", File.ReadAllBytes(stream.Path));
		}

		static void Send(HttpListenerResponse response, int status, string type, byte[] body)
		{
			response.StatusCode = status;
			response.ContentType = type;
			response.ContentLength64 = body.Length;
			response.OutputStream.Write(body, 0, body.Length);
			response.Close();
		}

		/// <summary>
		/// The streams of a video, ordered by file name, or null for an id that the folder doesn't hold.
		/// </summary>
		List<StreamFile> Streams(string id)
		{
			if (string.IsNullOrEmpty(id) || !File.Exists(Path.Combine(media, id, "title.txt")))
				return null;
			return Directory.GetFiles(Path.Combine(media, id))
				.Where(path => Path.GetFileName(path) != "title.txt")
				.OrderBy(path => path, StringComparer.Ordinal)
				.Select(path => new StreamFile(path))
				.ToList();
		}

		string Title(string id)
		{
			return File.ReadAllText(Path.Combine(media, id, "title.txt")).Trim();
		}

		static string Signature(string id, string itag)
		{
			using (var sha = SHA1.Create())
				return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(id + "/" + itag))).Replace("-", "").ToLowerInvariant();
		}

		class StreamFile
		{
			public readonly string Path, Itag, Quality, Extension;

			public StreamFile(string path)
			{
				Path = path;
				var name = System.IO.Path.GetFileNameWithoutExtension(path);
				Itag = name.Substring(0, name.IndexOf('-'));
				Quality = name.Substring(name.IndexOf('-') + 1);
				Extension = System.IO.Path.GetExtension(path).TrimStart('.');
			}
		}
	}
}

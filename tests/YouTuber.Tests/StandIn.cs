/*
 * Starts one VideoService for a test class on a free loopback port and stops it on dispose. It
 * serves the stubs/media folder, found by walking up from the test output directory.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Stubs;

namespace YouTuber.Tests
{
	/// <summary>
	/// The stand-in video service on a free port of 127.0.0.1, serving stubs/media.
	/// </summary>
	public class StandIn : IDisposable
	{
		public readonly string Media;
		public readonly string Address;
		readonly VideoService service;

		public StandIn()
		{
			var root = AppDomain.CurrentDomain.BaseDirectory;
			while (!Directory.Exists(Path.Combine(root, "stubs", "media")))
				root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
			Media = Path.Combine(root, "stubs", "media");
			var port = FreePort();
			Address = "http://127.0.0.1:" + port + "/";
			service = new VideoService(Media, port);
			service.Start();
		}

		/// <summary>
		/// Port 0 makes the system pick an unused port, which is released again so the caller can
		/// bind it.
		/// </summary>
		public static int FreePort()
		{
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			var port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			return port;
		}

		public void Dispose()
		{
			service.Stop();
		}
	}
}

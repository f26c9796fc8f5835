using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>
	/// Starts the game afresh, as the program does, in a new data folder, and plays actions on the
	/// console device, a frame after each; returns what was printed.
	/// </summary>
	public static class Session
	{
		private static string dir;

		public static string Start(params string[] actions) => Start(false, actions);

		/// <summary>
		/// With sameFolder, the previous run ends as the program's does (preferences saved) and the
		/// game starts again in its data folder.
		/// </summary>
		public static string Start(bool sameFolder, params string[] actions)
		{
			if (sameFolder && dir != null)
			{
				PlayerPrefs.Save();
			}
			else
			{
				dir = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
			}
			Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
			Engine.Reset();
			var output = new StringWriter();
			Engine.Out = output;
			Program.Start();
			return output + Play(actions);
		}

		/// <summary>
		/// A first launch with consent given, on the main menu (with the intro over it).
		/// </summary>
		public static string Launch(params string[] actions) => Start(new[] { "consent yes", "wait 1" }.Concat(actions).ToArray());

		/// <summary>
		/// Goes on in the same run.
		/// </summary>
		public static string Play(params string[] actions)
		{
			var output = new StringWriter();
			Engine.Out = output;
			foreach (string action in actions)
			{
				ConsoleDevice.Execute(action);
				Engine.Frame();
			}
			return output.ToString();
		}
	}

	/// <summary>
	/// The ad price server as the game reaches it: an HTTP proxy on this machine, set in http_proxy
	/// while it lives. It answers every request with the price text, a late one of an earlier run
	/// included, and keeps the first.
	/// </summary>
	public sealed class PriceProxy : IDisposable
	{
		private readonly TcpListener server = new TcpListener(IPAddress.Loopback, 0);
		private readonly string proxy = Environment.GetEnvironmentVariable("http_proxy");
		public readonly ManualResetEventSlim Served = new ManualResetEventSlim();
		public string Request { get; private set; }

		public PriceProxy(string body)
		{
			server.Start();
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + ((IPEndPoint)server.LocalEndpoint).Port);
			Task.Run(() =>
			{
				try
				{
					for (; ; )
					{
						using TcpClient client = server.AcceptTcpClient();
						NetworkStream stream = client.GetStream();
						var head = new StringBuilder();
						while (!head.ToString().EndsWith("\r\n\r\n")) head.Append((char)stream.ReadByte());
						Request ??= head.ToString();
						byte[] reply = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
						stream.Write(reply, 0, reply.Length);
						Served.Set();
					}
				}
				catch (Exception) { }
			});
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("http_proxy", proxy);
			server.Stop();
		}
	}
}

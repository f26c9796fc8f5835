using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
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

		// Only a test's own price server is reached.
		[ModuleInitializer]
		internal static void ClearProxy() => Environment.SetEnvironmentVariable("http_proxy", null);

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
	/// The ad price server's stand-in, started as the README says with a file of the prices, and
	/// http_proxy pointed at it while it lives.
	/// </summary>
	public sealed class PriceServer : IDisposable
	{
		private readonly Process process;

		public PriceServer(string prices)
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, prices);
			var free = new TcpListener(IPAddress.Loopback, 0);
			free.Start();
			int port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop();
			string server = Path.Combine(AppContext.BaseDirectory, "PriceServer.dll");
			process = Process.Start(new ProcessStartInfo("dotnet", $"\"{server}\" \"{file}\" {port}") { RedirectStandardOutput = true });
			// It is listening once it says so.
			NextLine();
			Environment.SetEnvironmentVariable("http_proxy", "http://127.0.0.1:" + port);
		}

		/// <summary>
		/// The server's next line, such as the request that it served; null after 10 s.
		/// </summary>
		public string NextLine()
		{
			Task<string> line = process.StandardOutput.ReadLineAsync();
			return line.Wait(10000) ? line.Result : null;
		}

		public void Dispose()
		{
			Environment.SetEnvironmentVariable("http_proxy", null);
			process.Kill();
			process.WaitForExit();
		}
	}
}

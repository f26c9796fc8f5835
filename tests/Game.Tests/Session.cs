using System;
using System.IO;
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
}

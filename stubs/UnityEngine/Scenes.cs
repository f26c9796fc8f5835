// Stand-in for the Unity engine: SceneManager over scenes that the start builds in code.
using System;

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public int buildIndex { get; internal set; }
	}

	public static class SceneManager
	{
		static Action[] builders = new Action[0];
		static int active = -1;
		internal static int pending = -1;
		static AsyncOperation pendingOp;

		// Stand-in extra: the build's scenes; index = build index.
		public static void SetScenes(params Action[] builders) => SceneManager.builders = builders;
		public static int sceneCountInBuildSettings => builders.Length;
		public static Scene GetActiveScene() => new Scene { buildIndex = active };

		// The switch happens at the end of the frame.
		public static void LoadScene(int sceneBuildIndex)
		{
			if (!Valid(sceneBuildIndex)) return;
			pending = sceneBuildIndex;
			pendingOp = null;
		}

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
		{
			if (!Valid(sceneBuildIndex)) return null;
			var op = new AsyncOperation();
			Engine.polls.Add(() =>
			{
				// Progress climbs by 0.3 per poll up to 0.9, and then the switch always follows,
				// since there is no allowSceneActivation to hold it back as in Unity.
				if (op.progress < 0.9f) { op.progress = Math.Min(0.9f, op.progress + 0.3f); return false; }
				pending = sceneBuildIndex;
				pendingOp = op;
				return true;
			});
			return op;
		}

		static bool Valid(int i)
		{
			if (i >= 0 && i < builders.Length) return true;
			Console.Error.WriteLine("Scene with build index " + i + " couldn't be loaded");
			return false;
		}

		internal static void Switch()
		{
			int i = pending;
			var op = pendingOp;
			pending = -1;
			pendingOp = null;
			Engine.Unload();
			active = i;
			Engine.levelFrame = Engine.frame;
			builders[i]();
			if (op != null) { op.progress = 1; op.isDone = true; }
		}

		internal static void Clear()
		{
			builders = new Action[0];
			active = pending = -1;
			pendingOp = null;
		}
	}
}

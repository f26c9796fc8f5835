// Stand-in for the Android Java side reached through AndroidJavaClass: UnityPlayer and the consent dialog.
using System;
using UnityEngine;

namespace Android {
	public static class JavaClasses {
		// Called once by the game's start, before scene 0 loads.
		public static void Register() {
			AndroidJavaClass.Register("com.unity3d.player.UnityPlayer", typeof(UnityPlayer));
			AndroidJavaClass.Register("com.dordevel.consent.gdpr.ContestDialog", typeof(ContestDialog));
			ConsoleDevice.AddCommand("consent", args => ContestDialog.Answer(args.Length > 0 && args[0] == "yes"));
		}
	}

	public static class UnityPlayer {
		public static readonly object currentActivity = new object();
	}

	// The consent dialog: asks on the console device (`consent yes|no`) and keeps the answer on the device.
	public static class ContestDialog {
		private const string Key = "ContestDialog_Answer";
		private static string objectName, methodName;

		static ContestDialog() {
			Engine.OnReset += () => objectName = null;
		}

		public static bool isEuUser(AndroidJavaObject context) => Environment.GetEnvironmentVariable("EU_USER") == "1";

		public static void showDialog(AndroidJavaObject context, bool forceAsk, bool testMode, string policyUrl, string objectName, string methodName) {
			ContestDialog.objectName = objectName;
			ContestDialog.methodName = methodName;
			if (!forceAsk && PlayerPrefs.HasKey(Key)) Reply();
			else Engine.Out.WriteLine("Consent dialog: " + policyUrl + " (consent yes|no)");
		}

		internal static void Answer(bool yes) {
			if (objectName == null) return;
			PlayerPrefs.SetInt(Key, yes ? 1 : 0);
			PlayerPrefs.Save();
			Reply();
		}

		private static void Reply() {
			string target = objectName;
			objectName = null;
			GameObject.Find(target)?.SendMessage(methodName, PlayerPrefs.GetInt(Key).ToString());
		}
	}
}

// Stand-in for the maker's SDK: sound, music and vibration settings; the device prints each sound and vibration.
using System.Globalization;
using UnityEngine;

namespace Dordevel {
	public static class SoundManager {
		public static float GetSoundLevel() => PlayerPrefs.GetFloat("SoundManager_Sound", 1f);
		public static void SetSoundLevel(float level) => SetFloat("SoundManager_Sound", level);
		public static float GetMusicLevel() => PlayerPrefs.GetFloat("SoundManager_Music", 1f);
		public static void SetMusicLevel(float level) => SetFloat("SoundManager_Music", level);
		public static bool GetVibration() => PlayerPrefs.GetInt("SoundManager_Vibration", 1) == 1;

		public static void SetVibration(bool on) {
			PlayerPrefs.SetInt("SoundManager_Vibration", on ? 1 : 0);
			PlayerPrefs.Save();
		}

		public static void Play(string name) {
			if (GetSoundLevel() > 0f) Engine.Out.WriteLine("Sound: " + name);
		}

		public static void PlayClick() => Play("Click");

		public static void Vibrate(float seconds) {
			if (GetVibration()) Engine.Out.WriteLine("Vibrate: " + seconds.ToString(CultureInfo.InvariantCulture) + " s");
		}

		private static void SetFloat(string key, float value) {
			PlayerPrefs.SetFloat(key, value);
			PlayerPrefs.Save();
		}
	}
}

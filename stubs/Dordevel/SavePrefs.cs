// Stand-in for the maker's SDK: a typed store over PlayerPrefs (arrays as JSON; the trailing bool stores plainly).
using System.Text.Json;
using UnityEngine;

namespace Dordevel {
	public static class SavePrefs {
		public static void Init() { }
		public static void Save() => PlayerPrefs.Save();
		public static bool HasKey(string key) => PlayerPrefs.HasKey(key);
		public static void DeleteKey(string key) => PlayerPrefs.DeleteKey(key);

		public static int GetInt(string key, int defaultValue = 0) => PlayerPrefs.GetInt(key, defaultValue);
		public static void SetInt(string key, int value) => PlayerPrefs.SetInt(key, value);

		public static int Get(string key, int defaultValue, bool crypt = false) => PlayerPrefs.GetInt(key, defaultValue);
		public static void Set(string key, int value, bool crypt = false) => PlayerPrefs.SetInt(key, value);

		public static string Get(string key, string defaultValue, bool crypt = false) => PlayerPrefs.GetString(key, defaultValue);
		public static void Set(string key, string value, bool crypt = false) => PlayerPrefs.SetString(key, value);

		public static bool Get(string key, bool defaultValue) => PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
		public static void Set(string key, bool value) => PlayerPrefs.SetInt(key, value ? 1 : 0);

		public static int[] Get(string key, int[] defaultValue) => GetArray(key, defaultValue);
		public static void Set(string key, int[] value) => PlayerPrefs.SetString(key, JsonSerializer.Serialize(value));

		public static string[] Get(string key, string[] defaultValue) => GetArray(key, defaultValue);
		public static void Set(string key, string[] value) => PlayerPrefs.SetString(key, JsonSerializer.Serialize(value));

		private static T[] GetArray<T>(string key, T[] defaultValue) =>
			PlayerPrefs.HasKey(key) ? JsonSerializer.Deserialize<T[]>(PlayerPrefs.GetString(key)) : defaultValue;
	}
}

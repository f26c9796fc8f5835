// Stand-in for the Unity engine: Debug, PlayerPrefs (a JSON file in GAME_DATA_DIR), Application, Input and attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Debug
	{
		public static void Log(object message) => Engine.Out.WriteLine(message);
	}

	/// <summary>
	/// Unlike Unity's PlayerPrefs, which use the platform's own store, these live in
	/// PlayerPrefs.json under GAME_DATA_DIR or ~/.game-data; the file is read on first use and
	/// written only by Save.
	/// </summary>
	public static class PlayerPrefs
	{
		sealed class Data
		{
			public Dictionary<string, int> ints { get; set; } = new Dictionary<string, int>();
			public Dictionary<string, float> floats { get; set; } = new Dictionary<string, float>();
			public Dictionary<string, string> strings { get; set; } = new Dictionary<string, string>();
		}
		static Data data;
		static string Dir
		{
			get
			{
				var d = Environment.GetEnvironmentVariable("GAME_DATA_DIR");
				return string.IsNullOrEmpty(d) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".game-data") : d;
			}
		}
		static Data D
		{
			get
			{
				if (data != null) return data;
				var f = Path.Combine(Dir, "PlayerPrefs.json");
				return data = File.Exists(f) ? JsonSerializer.Deserialize<Data>(File.ReadAllText(f)) : new Data();
			}
		}
		internal static void Load() => data = null;
		public static void Save()
		{
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "PlayerPrefs.json"), JsonSerializer.Serialize(D));
		}
		public static int GetInt(string key, int defaultValue = 0) => D.ints.TryGetValue(key, out var v) ? v : defaultValue;
		public static float GetFloat(string key, float defaultValue = 0) => D.floats.TryGetValue(key, out var v) ? v : defaultValue;
		public static string GetString(string key, string defaultValue = "") => D.strings.TryGetValue(key, out var v) ? v : defaultValue;
		public static void SetInt(string key, int value) { DeleteKey(key); D.ints[key] = value; }
		public static void SetFloat(string key, float value) { DeleteKey(key); D.floats[key] = value; }
		public static void SetString(string key, string value) { DeleteKey(key); D.strings[key] = value; }
		public static bool HasKey(string key) => D.ints.ContainsKey(key) || D.floats.ContainsKey(key) || D.strings.ContainsKey(key);
		public static void DeleteKey(string key) { D.ints.Remove(key); D.floats.Remove(key); D.strings.Remove(key); }
	}

	public static class Application
	{
		// Set by the start, as the player settings do.
		public static string identifier { get; set; } = "com.DefaultCompany.Game";
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
	}

	/// <summary>
	/// Only English and Russian exist here, unlike Unity's enum of many languages.
	/// </summary>
	public enum SystemLanguage
	{
		English, Russian
	}

	public enum KeyCode { None = 0, Escape = 27 }

	public static class Input
	{
		// The device's back key is down for the one frame after the console's `back`.
		public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && Engine.backFrame == Engine.frame;
	}

	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	public sealed class HideInInspector : Attribute { }
	public abstract class PropertyAttribute : Attribute { }
	public sealed class RangeAttribute : PropertyAttribute
	{
		public readonly float min, max;
		public RangeAttribute(float min, float max) { this.min = min; this.max = max; }
	}
	public sealed class HeaderAttribute : PropertyAttribute
	{
		public readonly string header;
		public HeaderAttribute(string header) => this.header = header;
	}
	public sealed class SpaceAttribute : PropertyAttribute { }
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0, m_Type1, m_Type2;
		public RequireComponent(Type requiredComponent, Type requiredComponent2 = null, Type requiredComponent3 = null)
		{
			m_Type0 = requiredComponent; m_Type1 = requiredComponent2; m_Type2 = requiredComponent3;
		}
	}
	public sealed class CreateAssetMenuAttribute : Attribute
	{
		public string fileName { get; set; }
		public string menuName { get; set; }
	}
}

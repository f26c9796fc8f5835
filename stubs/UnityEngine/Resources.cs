// Stand-in for the Unity engine: Resources (code-built assets and the JSON files under Resources/) and TextAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> added = new Dictionary<string, Object>(), cache = new Dictionary<string, Object>();

		// Stand-in extra: registers a code-built asset (e.g. a prefab) under a path.
		public static void Add(string path, Object asset) => added[path] = asset;

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
		public static Object Load(string path, Type type)
		{
			if (string.IsNullOrEmpty(path)) return null;
			if (added.TryGetValue(path, out var a))
				return type.IsInstanceOfType(a) ? a : a is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;
			bool text = type == typeof(TextAsset);
			var key = (text ? "text:" : "") + path;
			if (cache.TryGetValue(key, out var c) && c) return type.IsInstanceOfType(c) ? c : null;
			// Assets come only from JSON files under Resources beside the program, whereas Unity
			// loads assets built into the player.
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			var name = path.Substring(path.LastIndexOf('/') + 1);
			Object r = null;
			if (text)
			{
				if (File.Exists(file)) r = new TextAsset(File.ReadAllText(file));
			}
			else if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (!File.Exists(file) || type.IsAbstract) return null;
				var s = (ScriptableObject)Serializer.Create(type);
				s.name = name;
				cache[key] = s;
				using (var d = JsonDocument.Parse(File.ReadAllText(file))) Serializer.Fill(s, d.RootElement);
				ScriptableObject.Init(s);
				return s;
			}
			// A sprite, material and the like: a blank placeholder named after the path.
			else if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract) r = (Object)Activator.CreateInstance(type);
			// A placeholder sprite or material is cached and returned even when no file exists at
			// the path, whereas Unity returns null.
			if (r != null)
			{
				r.name = name;
				cache[key] = r;
			}
			return r;
		}

		internal static void Clear()
		{
			foreach (var o in cache.Values) o.m_Destroyed = true;
			cache.Clear();
			added.Clear();
		}
	}

	public class TextAsset : Object
	{
		public TextAsset(string text) => this.text = text;
		public string text { get; }
	}
}

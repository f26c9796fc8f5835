// Stand-in for the Unity engine: the touch screen as a text device (actions in, what the screen shows out).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static class ConsoleDevice
	{
		static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();
		static readonly Dictionary<EventTrigger, PointerEventData> pressed = new Dictionary<EventTrigger, PointerEventData>();
		static readonly string[] actions = { "tap", "type", "drag", "release", "back", "wait", "screen" };

		public static void AddCommand(string name, Action<string[]> handler) => commands[name] = handler;

		public static void Run(TextReader input)
		{
			string line;
			while ((line = input.ReadLine()) != null)
			{
				Execute(line);
				Engine.Frame();
			}
			PlayerPrefs.Save();
		}

		public static void Execute(string line)
		{
			var w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (w.Length == 0) return;
			var a = w.Skip(1).ToArray();
			try
			{
				if (commands.TryGetValue(w[0], out var handler)) { handler(a); return; }
				switch (w[0])
				{
					case "tap" when a.Length == 1 || a.Length == 2 && int.TryParse(a[1], out _):
						Tap(a[0], a.Length > 1 ? int.Parse(a[1]) : 1);
						return;
					case "type" when a.Length >= 1:
						var rest = line.TrimStart().Substring(4).TrimStart();
						int sp = rest.IndexOf(' ');
						Type(sp < 0 ? rest : rest.Substring(0, sp), sp < 0 ? "" : rest.Substring(sp + 1));
						return;
					case "drag" when a.Length == 3 && Num(a[1], out var x) && Num(a[2], out var y):
						Drag(a[0], new Vector2(x, y));
						return;
					case "release" when a.Length == 1:
						Release(a[0]);
						return;
					case "back" when a.Length == 0:
						Engine.backFrame = Engine.frame + 1;
						return;
					case "wait" when a.Length == 1 && Num(a[0], out var s):
						Engine.Run(s);
						return;
					case "screen" when a.Length == 0:
						Engine.Out.WriteLine(Screen());
						return;
				}
				Engine.Out.WriteLine((actions.Contains(w[0]) ? "mistyped action: " : "unknown action: ") + line.Trim());
			}
			catch (Exception e) { Console.Error.WriteLine(e); }
		}

		// Every active Text, Slider, Toggle and Button, in hierarchy order.
		public static string Screen()
		{
			var lines = new List<string>();
			foreach (var g in Engine.Walk())
				foreach (var c in g.comps)
					if (c is Behaviour b && b.enabled)
						switch (c)
						{
							case Text t: lines.Add(g.name + ": " + t.text); break;
							case Slider s: lines.Add(g.name + ": " + N(s.value) + "/" + N(s.maxValue)); break;
							case Toggle t: lines.Add(g.name + ": " + (t.isOn ? "on" : "off")); break;
							case Button bt: lines.Add("[" + g.name + "]" + (bt.interactable ? "" : " (disabled)")); break;
						}
			return string.Join("\n", lines);
		}

		internal static void Clear() => pressed.Clear();

		static bool Num(string s, out float v) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v);
		static string N(float v) => v.ToString("0.##", CultureInfo.InvariantCulture);
		static void NotFound(string name) => Engine.Out.WriteLine("not found: " + name);

		// A copy answers to its original's name, as a player sees no "(Clone)".
		static bool Named(GameObject g, string name) => g.name == name || g.name == name + "(Clone)";

		static T Find<T>(string name) where T : Behaviour
		{
			foreach (var g in Engine.Walk())
				if (Named(g, name))
					foreach (var c in g.comps)
						if (c is T t && t.enabled && !(t is Selectable s && !s.interactable)) return t;
			return null;
		}

		static void Tap(string name, int n)
		{
			foreach (var g in Engine.Walk())
				if (Named(g, name))
					foreach (var c in g.comps)
						if (c is Selectable s && (s is Button || s is Toggle) && s.enabled && s.interactable && --n == 0)
						{
							// onClick is invoked directly, with no pointer or EventSystem events,
							// and a tapped Toggle is always switched on, whereas clicking a Unity
							// Toggle flips it, so tapping a toggle that is on leaves it on.
							if (s is Button b) b.onClick.Invoke();
							else ((Toggle)s).isOn = true;
							return;
						}
			NotFound(name);
		}

		static void Type(string name, string text)
		{
			var f = Find<InputField>(name);
			if (f == null) { NotFound(name); return; }
			f.text = text;
			f.onEndEdit.Invoke(f.text);
		}

		// Presses at the screen centre unless already pressed, then drags by delta, holding.
		static void Drag(string name, Vector2 delta)
		{
			var t = Find<EventTrigger>(name);
			if (t == null) { NotFound(name); return; }
			if (!pressed.TryGetValue(t, out var d))
			{
				// The press always starts at the screen centre, not over the dragged element as a
				// real touch in Unity would.
				var centre = new Vector2(UnityEngine.Screen.width / 2f, UnityEngine.Screen.height / 2f);
				pressed[t] = d = new PointerEventData { position = centre };
				t.OnPointerDown(d);
			}
			d.position += delta;
			t.OnDrag(d);
		}

		static void Release(string name)
		{
			var t = pressed.Keys.FirstOrDefault(k => k && k.name == name);
			if (t == null) { NotFound(name); return; }
			var d = pressed[t];
			pressed.Remove(t);
			t.OnPointerUp(d);
		}
	}
}

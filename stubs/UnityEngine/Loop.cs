// Stand-in for the Unity engine: the headless player loop (frames, messages, coroutines, timers) and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.SceneManagement;

// The player loop must stay fast in Debug builds too: let the JIT optimize this assembly.
[assembly: System.Diagnostics.Debuggable(System.Diagnostics.DebuggableAttribute.DebuggingModes.IgnoreSymbolStoreSequencePoints)]

namespace UnityEngine
{
	public static class Engine
	{
		/// <summary>
		/// Every frame lasts exactly this long, so Time.deltaTime never varies and exactly one
		/// FixedUpdate runs per frame, while in Unity deltaTime follows real time and the number of
		/// fixed steps per frame varies.
		/// </summary>
		public const float FrameTime = 0.02f;
		public static TextWriter Out = Console.Out;
		public static event Action OnReset;

		internal static int frame, levelFrame, fixedPhase, backFrame = -1;
		internal static double Now => frame * (double)FrameTime;
		internal static readonly List<GameObject> roots = new List<GameObject>(), prefabs = new List<GameObject>();
		internal static readonly List<MonoBehaviour> ticking = new List<MonoBehaviour>(), starting = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Timer> timers = new List<Timer>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		internal static readonly List<Func<bool>> polls = new List<Func<bool>>();
		// Messages sent every frame, looked up once per type: the ticks, then the trigger messages.
		static readonly string[] hot = { "FixedUpdate", "Update", "LateUpdate", "OnTriggerEnter2D", "OnTriggerStay2D" };
		static readonly Dictionary<Type, Msg[]> hots = new Dictionary<Type, Msg[]>();

		// An Invoke (method), a clip event (act) or a delayed Destroy of owner (neither).
		internal sealed class Timer { public Object owner; public string method; public Action act; public double due; public bool dead; }
		// A message's method; called through a compiled delegate once it is called often.
		internal sealed class Msg
		{
			public MethodInfo m;
			public bool arg;
			int calls;
			Func<Object, object, object> fn;
			public object Invoke(Object target, object a)
			{
				if (fn == null && ++calls == 8)
				{
					var t = Expression.Parameter(typeof(Object));
					var p = Expression.Parameter(typeof(object));
					Expression call = Expression.Call(Expression.Convert(t, m.DeclaringType), m, arg ? new[] { Expression.Convert(p, m.GetParameters()[0].ParameterType) } : new Expression[0]);
					call = m.ReturnType == typeof(void) ? Expression.Block(call, Expression.Constant(null)) : Expression.Convert(call, typeof(object));
					try { fn = Expression.Lambda<Func<Object, object, object>>(call, t, p).Compile(); } catch (Exception) { }
				}
				return fn != null ? fn(target, a) : m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, arg ? new[] { a } : null, null);
			}
		}

		public static GameObject NewPrefab(string name)
		{
			var g = new GameObject(name);
			roots.Remove(g);
			g.prefab = true;
			g.live = false;
			prefabs.Add(g);
			return g;
		}

		public static void Run(float seconds)
		{
			for (int n = (int)Math.Ceiling(seconds / FrameTime - 1e-3); n > 0; n--) Frame();
		}

		public static void Frame()
		{
			frame++;
			foreach (var p in polls.ToArray()) if (p()) polls.Remove(p);
			RunStarts();
			Tick(0);
			Physics2D.Step();
			fixedPhase++;
			Resume(true);
			RunStarts();
			Tick(1);
			Resume(false);
			RunTimers();
			Tick(2);
			ParticleSystem.Simulate();
			Flush();
			if (SceneManager.pending >= 0) SceneManager.Switch();
			ticking.RemoveAll(b => b.m_Destroyed);
			coroutines.RemoveAll(c => c.done);
		}

		public static void Reset()
		{
			for (int i = 0; i < 3 && roots.Count > 0; i++) foreach (var g in roots.ToArray()) DestroyNow(g);
			foreach (var g in prefabs.ToArray()) DestroyNow(g);
			roots.Clear(); prefabs.Clear(); ticking.Clear(); starting.Clear(); coroutines.Clear();
			timers.Clear(); destroyQueue.Clear(); polls.Clear();
			frame = levelFrame = fixedPhase = 0;
			backFrame = -1;
			SceneManager.Clear();
			Resources.Clear();
			PlayerPrefs.Load();
			Random.InitState(0);
			Physics2D.Clear();
			ConsoleDevice.Clear();
			OnReset?.Invoke();
		}

		static void RunStarts()
		{
			if (starting.Count == 0) return;
			var a = starting.ToArray();
			starting.Clear();
			foreach (var b in a)
				if (b.m_Sent && !b.m_Started && !b.m_Destroyed)
				{
					b.m_Started = true;
					if (Send(b, "Start") is IEnumerator e) b.StartCoroutine(e);
				}
		}

		static void Tick(int k)
		{
			foreach (var b in ticking.ToArray())
				if (b.m_Sent && b.m_Started && !b.m_Destroyed) Call(b, Hot(b)[k], null);
		}

		internal static Msg[] Hot(MonoBehaviour b)
		{
			if (b.m_Hot != null) return b.m_Hot;
			var t = b.GetType();
			if (!hots.TryGetValue(t, out var h)) hots[t] = h = Array.ConvertAll(hot, n => Find(t, n));
			return b.m_Hot = h;
		}

		// Messages are found by name, as Unity does: private ones and those of base classes too.
		static readonly Dictionary<(Type, string), Msg> msgs = new Dictionary<(Type, string), Msg>();
		internal static Msg Find(Type t, string name)
		{
			if (msgs.TryGetValue((t, name), out var r)) return r;
			for (var b = t; r == null && b != null; b = b.BaseType)
				foreach (var m in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition)
					{
						r = new Msg { m = m, arg = m.GetParameters().Length == 1 };
						break;
					}
			return msgs[(t, name)] = r;
		}

		internal static object Call(Object target, Msg msg, object arg)
		{
			if (msg == null) return null;
			try { return msg.Invoke(target, arg); }
			catch (Exception e) { Console.Error.WriteLine(e); return null; }
		}

		internal static object Send(Object target, string name, object arg = null) => Call(target, Find(target.GetType(), name), arg);

		// Sends the activation messages to what changed its activeInHierarchy.
		internal static void Refresh(GameObject g)
		{
			bool now = g.activeInHierarchy;
			if (now == g.live) return;
			g.live = now;
			foreach (var c in g.comps.ToArray())
			{
				if (g.live != now) return;
				if (now) Activate(c);
				else Deactivate(c);
			}
			foreach (var t in g.tf.children.ToArray()) Refresh(t.m_GameObject);
		}

		internal static void Activate(Component c)
		{
			if (!(c is MonoBehaviour b) || b.m_Destroyed) return;
			if (!b.m_Awoken)
			{
				b.m_Awoken = true;
				var h = Hot(b);
				if (h[0] != null || h[1] != null || h[2] != null) ticking.Add(b);
				Send(b, "Awake");
				if (b.m_Destroyed || !b.m_GameObject.live) return;
			}
			if (b.m_Enabled && !b.m_Sent) Enable(b);
		}

		static void Enable(MonoBehaviour b)
		{
			b.m_Sent = true;
			Send(b, "OnEnable");
			if (!b.m_Started) starting.Add(b);
		}

		internal static void Deactivate(Component c)
		{
			foreach (var t in timers) if (ReferenceEquals(t.owner, c)) t.dead = true;
			// As Unity's default, an animator forgets its parameters when switched off.
			if (c is Animator a) a.values.Clear();
			if (!(c is MonoBehaviour b)) return;
			if (b.m_Sent)
			{
				b.m_Sent = false;
				Send(b, "OnDisable");
			}
			b.StopAllCoroutines();
		}

		internal static void EnabledChanged(Behaviour x)
		{
			if (!(x is MonoBehaviour b) || !b.m_Awoken || !b.m_GameObject.live || b.m_Destroyed) return;
			if (b.m_Enabled && !b.m_Sent) Enable(b);
			else if (!b.m_Enabled && b.m_Sent)
			{
				b.m_Sent = false;
				Send(b, "OnDisable");
			}
		}

		internal static void DestroyNow(Object o)
		{
			// A Transform passed here is silently left alone, where Unity refuses to destroy a
			// Transform and logs an error.
			if (!o || o.m_Dying || o is Transform) return;
			o.m_Dying = true;
			if (o is GameObject g)
			{
				Kill(g);
				var p = g.tf.parentT;
				if (p != null) p.children.Remove(g.tf);
				else { roots.Remove(g); prefabs.Remove(g); }
			}
			else if (o is Component c)
			{
				Deactivate(c);
				Finish(c);
				c.m_GameObject.comps.Remove(c);
			}
			else o.m_Destroyed = true;
		}

		static void Kill(GameObject g)
		{
			foreach (var t in g.tf.children.ToArray()) Kill(t.m_GameObject);
			foreach (var c in g.comps.ToArray()) Deactivate(c);
			foreach (var c in g.comps.ToArray()) Finish(c);
			g.live = false;
			g.m_Destroyed = true;
		}

		static void Finish(Component c)
		{
			if (c is MonoBehaviour b && b.m_Awoken) Send(b, "OnDestroy");
			c.m_Destroyed = true;
		}

		static void Flush()
		{
			while (destroyQueue.Count > 0)
			{
				var a = destroyQueue.ToArray();
				destroyQueue.Clear();
				foreach (var o in a) DestroyNow(o);
			}
		}

		internal static void Unload()
		{
			Flush();
			foreach (var g in roots.ToArray()) if (!g.kept) DestroyNow(g);
		}

		internal static Coroutine Start(MonoBehaviour b, IEnumerator e)
		{
			if (e == null) return null;
			if (!b.m_GameObject.activeInHierarchy)
			{
				Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + b.name + "' is inactive!");
				return null;
			}
			var c = new Coroutine { e = e, owner = b };
			b.m_Coroutines ??= new List<Coroutine>();
			if (b.m_Coroutines.Count > 16) b.m_Coroutines.RemoveAll(x => x.done);
			b.m_Coroutines.Add(c);
			coroutines.Add(c);
			Step(c);
			return c;
		}

		// Runs a coroutine to its next yield and notes what it waits for.
		static void Step(Coroutine c)
		{
			bool more;
			try { more = c.e.MoveNext(); }
			catch (Exception e) { Console.Error.WriteLine(e); more = false; }
			if (c.done) return;
			if (!more)
			{
				c.done = true;
				if (c.waiter != null && !c.waiter.done) Step(c.waiter);
				return;
			}
			object w = c.wait = c.e.Current;
			c.kind = 0;
			c.stamp = frame;
			if (w is WaitForFixedUpdate) { c.kind = 1; c.stamp = fixedPhase; }
			else if (w is WaitForSeconds s) { c.kind = 2; c.due = Now + s.seconds; }
			else if (w is AsyncOperation) c.kind = 3;
			if (w is Coroutine n && !n.done) { c.kind = 4; n.waiter = c; }
		}

		static void Resume(bool fixedPhaseEnd)
		{
			foreach (var c in coroutines.ToArray())
			{
				if (c.done) continue;
				if (fixedPhaseEnd ? c.kind == 1 && c.stamp < fixedPhase
					: c.kind == 0 && c.stamp < frame || c.kind == 2 && Now >= c.due - 1e-6 || c.kind == 3 && ((AsyncOperation)c.wait).isDone)
					Step(c);
			}
		}

		static void RunTimers()
		{
			timers.RemoveAll(t => t.dead);
			foreach (var t in timers.Where(t => t.due <= Now + 1e-6).OrderBy(t => t.due).ToArray())
			{
				if (t.dead) continue;
				t.dead = true;
				if (t.act != null) t.act();
				else if (t.owner) Send(t.owner, t.method);
			}
			timers.RemoveAll(t => t.dead);
		}

		// Live scene objects in hierarchy order; objects kept across loads come last.
		internal static IEnumerable<GameObject> Walk()
		{
			foreach (var kept in new[] { false, true })
				foreach (var r in roots.ToArray())
					if (r.kept == kept)
						foreach (var g in Walk(r)) yield return g;
		}
		static IEnumerable<GameObject> Walk(GameObject g)
		{
			if (!g.live || g.m_Destroyed) yield break;
			yield return g;
			foreach (var t in g.tf.children.ToArray())
				foreach (var x in Walk(t.m_GameObject)) yield return x;
		}
		internal static IEnumerable<T> All<T>() { foreach (var g in Walk()) foreach (var c in g.comps.ToArray()) if (c is T t) yield return t; }
	}

	public static class Time
	{
		public static float time => (float)Engine.Now;
		public static float deltaTime => Engine.FrameTime;
		/// <summary>
		/// This always equals Time.time, while in Unity fixedTime is the time of the last fixed
		/// step and can lag behind time within a frame.
		/// </summary>
		public static float fixedTime => time;
		public static float fixedDeltaTime => Engine.FrameTime;
		public static float timeSinceLevelLoad => (Engine.frame - Engine.levelFrame) * Engine.FrameTime;
	}

	public class YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) => this.seconds = seconds;
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal IEnumerator e;
		internal MonoBehaviour owner;
		internal Coroutine waiter;
		internal object wait;
		internal bool done;
		internal int kind, stamp;
		internal double due;
	}
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
	}
}

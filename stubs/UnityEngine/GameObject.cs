// Stand-in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour, ScriptableObject.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal Transform tf;
		internal bool self = true, live, prefab, kept;
		public int layer;

		public GameObject(string name, params Type[] components) : this(typeof(Transform), name)
		{
			live = true;
			Engine.roots.Add(this);
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(Type transformType, string name)
		{
			this.name = name;
			tf = (Transform)Make(this, transformType);
		}

		internal static Component Make(GameObject g, Type t)
		{
			var c = (Component)Activator.CreateInstance(t, true);
			c.m_GameObject = g;
			g.comps.Add(c);
			c.m_Created();
			return c;
		}

		public Transform transform => tf;
		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => Active(false);
		internal bool IsPrefab => tf.root.m_GameObject.prefab;
		internal bool Active(bool ignorePrefab)
		{
			for (var g = this; ; g = g.tf.parentT.m_GameObject)
			{
				if (!g.self || g.m_Destroyed) return false;
				if (g.tf.parentT == null) return ignorePrefab || !g.prefab;
			}
		}

		public void SetActive(bool value)
		{
			// A destroyed object silently ignores SetActive here, where Unity throws a
			// MissingReferenceException.
			if (self == value || m_Destroyed) return;
			self = value;
			Engine.Refresh(this);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(RectTransform))
			{
				if (!(tf is RectTransform)) ToRect();
				return tf;
			}
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (var q in new[] { r.m_Type0, r.m_Type1, r.m_Type2 })
					if (q != null && GetComponent(q) == null) AddComponent(q);
			var c = Make(this, componentType);
			Serializer.Normalize(c, 0);
			if (live) Engine.Activate(c);
			return c;
		}

		void ToRect()
		{
			var r = new RectTransform { m_GameObject = this, parentT = tf.parentT, lp = tf.lp, lr = tf.lr, ls = tf.ls };
			r.children.AddRange(tf.children);
			foreach (var ch in r.children) ch.parentT = r;
			if (tf.parentT != null) tf.parentT.children[tf.parentT.children.IndexOf(tf)] = r;
			comps[comps.IndexOf(tf)] = r;
			tf.m_Destroyed = true;
			tf = r;
		}

		public T GetComponent<T>() { foreach (var c in comps) if (c is T t) return t; return default; }
		public Component GetComponent(Type type) { foreach (var c in comps) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { var l = new List<T>(); foreach (var c in comps) if (c is T t) l.Add(t); return l.ToArray(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { var a = GetComponentsInChildren<T>(includeInactive); return a.Length > 0 ? a[0] : default; }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { var l = new List<T>(); Collect(tf, l, includeInactive); return l.ToArray(); }
		static void Collect<T>(Transform t, List<T> l, bool all)
		{
			if (!all && !t.m_GameObject.Active(true)) return;
			foreach (var c in t.m_GameObject.comps) if (c is T x) l.Add(x);
			foreach (var ch in t.children) Collect(ch, l, all);
		}

		public void SendMessage(string methodName, object value = null)
		{
			if (!live) return;
			// Nothing is logged when no component has the method, unlike Unity's default
			// SendMessageOptions.RequireReceiver, which reports an error.
			foreach (var c in comps.ToArray()) if (c is MonoBehaviour b && !b.m_Destroyed) Engine.Send(b, methodName, value);
		}

		/// <summary>
		/// Only an exact name matches, while Unity's GameObject.Find also accepts a path through
		/// the hierarchy separated by '/'.
		/// </summary>
		public static GameObject Find(string name) { foreach (var g in Engine.Walk()) if (g.name == name) return g; return null; }
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject => m_GameObject;
		public Transform transform => m_GameObject.tf;
		public override string name { get => m_GameObject.name; set => m_GameObject.name = value; }
		public T GetComponent<T>() => m_GameObject.GetComponent<T>();
		public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
		public T GetComponentInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
		public void SendMessage(string methodName, object value = null) => m_GameObject.SendMessage(methodName, value);
		internal virtual void m_Created() { }
	}

	public class Behaviour : Component
	{
		internal bool m_Enabled = true;
		public bool enabled
		{
			get => m_Enabled;
			set { if (m_Enabled != value) { m_Enabled = value; Engine.EnabledChanged(this); } }
		}
		public bool isActiveAndEnabled => m_Enabled && m_GameObject.activeInHierarchy;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Sent, m_Started;
		internal List<Coroutine> m_Coroutines;
		internal Engine.Msg[] m_Hot;

		public Coroutine StartCoroutine(IEnumerator routine) => Engine.Start(this, routine);
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.done = true; }
		public void StopAllCoroutines() { if (m_Coroutines != null) { foreach (var c in m_Coroutines) c.done = true; m_Coroutines.Clear(); } }
		public void Invoke(string methodName, float time) => Engine.timers.Add(new Engine.Timer { owner = this, method = methodName, due = Engine.Now + time });
		public void CancelInvoke() => CancelInvoke(null);
		public void CancelInvoke(string methodName)
		{
			foreach (var t in Engine.timers)
				if (ReferenceEquals(t.owner, this) && t.method != null && (methodName == null || t.method == methodName)) t.dead = true;
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
		public static ScriptableObject CreateInstance(Type type)
		{
			var s = (ScriptableObject)Serializer.Create(type);
			Init(s);
			return s;
		}
		internal static void Init(ScriptableObject s)
		{
			Serializer.Normalize(s, 0);
			Engine.Send(s, "Awake");
			Engine.Send(s, "OnEnable");
		}
	}
}

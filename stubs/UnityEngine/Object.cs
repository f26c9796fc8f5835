// Stand-in for the Unity engine: Object (fake null, Instantiate, Destroy, Find).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		internal int m_InstanceID = ++lastId;
		internal bool m_Destroyed, m_Dying;
		string objName = "";

		public virtual string name { get => objName; set => objName = value; }

		public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;
		public static bool operator ==(Object a, Object b) { bool an = !a, bn = !b; return an || bn ? an && bn : ReferenceEquals(a, b); }
		public static bool operator !=(Object a, Object b) => !(a == b);
		public override bool Equals(object o) => ReferenceEquals(this, o);
		public override int GetHashCode() => m_InstanceID;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, default, default);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, position, rotation);

		static Object Clone(Object o, Transform parent, bool place, Vector3 pos, Quaternion rot)
		{
			var map = new Dictionary<Object, Object>();
			var src = o as GameObject ?? (o as Component)?.gameObject;
			if (src == null)
			{
				var c = o is ScriptableObject ? (Object)Serializer.Create(o.GetType()) : (Object)o.MemberwiseClone();
				c.m_InstanceID = ++lastId;
				c.name = o.name + "(Clone)";
				if (c is ScriptableObject so) { Serializer.CopyFields(o, c, map, false, 0); ScriptableObject.Init(so); }
				return c;
			}
			var root = CloneTree(src, map);
			foreach (var kv in map) if (kv.Key is Component) Serializer.CopyFields(kv.Key, kv.Value, map, src.IsPrefab, 0);
			root.name = src.name + "(Clone)";
			var t = root.tf;
			if (parent == null)
			{
				t.lp = place ? pos : src.tf.position;
				t.lr = place ? rot : src.tf.rotation;
				Engine.roots.Add(root);
			}
			else
			{
				t.parentT = parent;
				parent.children.Add(t);
				if (place) { t.position = pos; t.rotation = rot; }
			}
			Engine.Refresh(root);
			return o is Component ? map[o] : root;
		}

		static GameObject CloneTree(GameObject g, Dictionary<Object, Object> map)
		{
			var c = new GameObject(g.tf.GetType(), g.name) { layer = g.layer, self = g.self };
			map[g] = c;
			map[g.tf] = c.tf;
			foreach (var comp in g.comps)
				if (!(comp is Transform))
				{
					var n = GameObject.Make(c, comp.GetType());
					map[comp] = n;
					if (comp is Behaviour b) ((Behaviour)n).m_Enabled = b.m_Enabled;
				}
			foreach (var ch in g.tf.children)
			{
				var cc = CloneTree(ch.m_GameObject, map);
				cc.tf.parentT = c.tf;
				c.tf.children.Add(cc.tf);
			}
			return c;
		}

		public static void Destroy(Object obj) { if (obj) Engine.destroyQueue.Add(obj); }
		public static void DestroyImmediate(Object obj) => Engine.DestroyNow(obj);
		public static void DontDestroyOnLoad(Object target)
		{
			var g = target as GameObject ?? (target as Component)?.gameObject;
			// For a child object, this marks the root of its hierarchy as kept, whereas Unity's
			// DontDestroyOnLoad acts only on root objects and warns when given a child.
			if (g) g.tf.root.m_GameObject.kept = true;
		}
		public static T FindObjectOfType<T>() where T : Object { foreach (var c in Engine.All<T>()) return c; return null; }
	}
}

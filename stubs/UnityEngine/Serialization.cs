// Stand-in for the Unity engine: its serializer (field rules, defaults for new objects, copies on Instantiate, JSON assets).
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using UnityEngine.Events;

namespace UnityEngine
{
	static class Serializer
	{
		static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

		static bool IsEngine(Type t) => t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
		static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
		static bool IsClass(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && !typeof(Delegate).IsAssignableFrom(t)
			&& t.Assembly != typeof(object).Assembly && (t.Attributes & TypeAttributes.Serializable) != 0;
		static bool Allowed(Type t)
		{
			// Arrays and lists of arrays or lists pass this check, while Unity does not serialize
			// such nested collections.
			if (t.IsArray) return t.GetArrayRank() == 1 && Allowed(t.GetElementType());
			if (IsList(t)) return Allowed(t.GetGenericArguments()[0]);
			return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || IsClass(t)
				|| t.IsValueType && t.Assembly != typeof(object).Assembly && (t.Attributes & TypeAttributes.Serializable) != 0;
		}

		// Serialized fields: public or [SerializeField] (every field of the engine's own types), not static, readonly or [NonSerialized].
		internal static FieldInfo[] Fields(Type t)
		{
			if (fields.TryGetValue(t, out var a)) return a;
			var l = new List<FieldInfo>();
			for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType) && b != typeof(Object) && b != typeof(Component)
				&& b != typeof(Behaviour) && b != typeof(MonoBehaviour) && b != typeof(ScriptableObject); b = b.BaseType)
				foreach (var f in b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || IsEngine(b) || f.IsDefined(typeof(SerializeField))) && Allowed(f.FieldType))
						l.Add(f);
			return fields[t] = l.ToArray();
		}

		internal static object Create(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
		}

		// What the serializer gives a new object: empty strings, arrays and lists, created serializable classes.
		internal static void Normalize(object o, int depth)
		{
			// Recursion stops past depth 7 here, below the depth of 10 at which Unity's serializer
			// stops.
			if (depth > 7) return;
			foreach (var f in Fields(o.GetType()))
			{
				if (IsEngine(f.DeclaringType)) continue;
				var t = f.FieldType;
				var v = f.GetValue(o);
				if (v == null)
				{
					if (t == typeof(string)) v = "";
					else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
					else if (IsList(t) || IsClass(t) && !t.IsAbstract) v = Create(t);
					else continue;
					f.SetValue(o, v);
				}
				if (IsClass(t)) Normalize(v, depth + 1);
				else if (v is IList list && (t.IsArray || IsList(t)))
				{
					var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
					if (IsClass(et))
						for (int i = 0; i < list.Count; i++)
						{
							if (list[i] == null && !et.IsAbstract) list[i] = Create(et);
							if (list[i] != null) Normalize(list[i], depth + 1);
						}
				}
			}
		}

		// Copies serialized fields; references into the copied hierarchy (map) point into the copy.
		internal static void CopyFields(object s, object d, Dictionary<Object, Object> map, bool prefab, int depth)
		{
			foreach (var f in Fields(s.GetType()))
			{
				var v = f.GetValue(s);
				// A UnityEvent is not copied: the destination keeps whatever event it already has
				// or gets a new empty one, so persistent listeners are lost, whereas Unity's
				// Instantiate copies them.
				if (v is UnityEventBase e) f.SetValue(d, f.GetValue(d) ?? Create(e.GetType()));
				else f.SetValue(d, Copy(v, map, prefab, depth));
			}
		}

		static object Copy(object v, Dictionary<Object, Object> map, bool prefab, int depth)
		{
			switch (v)
			{
				case null: return null;
				case Object o: return map.TryGetValue(o, out var n) ? n : o;
				case string _: return v;
				case Array a:
					var r = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, prefab, depth), i);
					return r;
				case IList l:
					var nl = (IList)Create(v.GetType());
					foreach (var x in l) nl.Add(Copy(x, map, prefab, depth));
					return nl;
			}
			if (v.GetType().IsValueType) return v;
			if (depth > 7) return null;
			var c = Create(v.GetType());
			CopyFields(v, c, map, prefab, depth + 1);
			return c;
		}

		// Fills serialized fields by name from a JSON object.
		internal static void Fill(object o, JsonElement e)
		{
			if (e.ValueKind != JsonValueKind.Object) return;
			foreach (var f in Fields(o.GetType()))
				if (e.TryGetProperty(f.Name, out var p)) f.SetValue(o, FromJson(p, f.FieldType));
		}

		static object FromJson(JsonElement e, Type t)
		{
			if (e.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
			if (t == typeof(bool)) return e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.Number && e.GetDouble() != 0;
			if (t.IsEnum) return e.ValueKind == JsonValueKind.String ? Enum.Parse(t, e.GetString(), true) : Enum.ToObject(t, e.GetInt64());
			if (t.IsPrimitive) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
			if (typeof(Object).IsAssignableFrom(t)) return Resources.Load(e.GetString(), t);
			if (t.IsArray || IsList(t))
			{
				var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = new List<object>();
				foreach (var x in e.EnumerateArray()) items.Add(FromJson(x, et));
				var l = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Create(t);
				for (int i = 0; i < items.Count; i++)
					if (t.IsArray) l[i] = items[i];
					else l.Add(items[i]);
				return l;
			}
			if (t.IsAbstract) return null;
			var o = Create(t);
			Fill(o, e);
			return o;
		}
	}
}

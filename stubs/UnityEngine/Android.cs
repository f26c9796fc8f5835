// Stand-in for the Unity engine: AndroidJavaClass and AndroidJavaObject, dispatched to registered stand-in Java classes.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace UnityEngine
{
	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	public class AndroidJavaObject
	{
		const BindingFlags Members = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
		readonly object impl;
		readonly Type type;

		// impl: an object whose public members have the Java names, or a Type for static ones.
		internal AndroidJavaObject(object impl)
		{
			type = impl as Type ?? impl.GetType();
			this.impl = impl is Type ? null : impl;
		}

		public void CallStatic(string methodName, params object[] args) => Invoke(methodName, args);
		public T CallStatic<T>(string methodName, params object[] args) => Cast<T>(Invoke(methodName, args));
		public T GetStatic<T>(string fieldName)
		{
			var p = type.GetProperty(fieldName, Members);
			if (p != null) return Cast<T>(p.GetValue(p.GetMethod.IsStatic ? null : impl));
			var f = type.GetField(fieldName, Members);
			if (f != null) return Cast<T>(f.GetValue(f.IsStatic ? null : impl));
			throw new AndroidJavaException("java.lang.NoSuchFieldError: " + fieldName);
		}

		object Invoke(string name, object[] args)
		{
			args ??= new object[0];
			foreach (var m in type.GetMethods(Members))
			{
				var ps = m.GetParameters();
				// A method is chosen by name and argument count alone, and instance methods also
				// answer CallStatic, whereas Unity builds a JNI signature from the argument types
				// and CallStatic reaches only static methods.
				if (m.Name != name || ps.Length != args.Length) continue;
				var a = new object[args.Length];
				for (int i = 0; i < a.Length; i++) a[i] = args[i] is AndroidJavaObject j && !typeof(AndroidJavaObject).IsAssignableFrom(ps[i].ParameterType) ? j.impl : args[i];
				try { return m.Invoke(m.IsStatic ? null : impl, a); }
				catch (TargetInvocationException e) { ExceptionDispatchInfo.Throw(e.InnerException); }
			}
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + name);
		}

		static T Cast<T>(object r)
		{
			if (r == null) return default;
			if (r is T t) return t;
			if (typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject(r);
			return (T)Convert.ChangeType(r, typeof(T));
		}
	}

	public class AndroidJavaClass : AndroidJavaObject
	{
		static readonly Dictionary<string, object> classes = new Dictionary<string, object>();

		public AndroidJavaClass(string className)
			: base(classes.TryGetValue(className, out var c) ? c : throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className)) { }

		// Stand-in extra: the Java class className is played by implementation (an object, or a Type for static members).
		public static void Register(string className, object implementation) => classes[className] = implementation;
	}
}

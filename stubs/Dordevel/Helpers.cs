// Stand-in for the maker's SDK: small helpers (typed events, inspector attribute, shared yields, extensions).
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace Dordevel.Helpers {
	public static class WaitFor {
		public static readonly WaitForFixedUpdate FixedUpdate = new WaitForFixedUpdate();
		public static readonly WaitForSeconds Second = new WaitForSeconds(1f);
	}
}

namespace Dordevel.Helpers.Events {
	[Serializable] public class UnityEventConcrete<T0> : UnityEvent<T0> { }
	[Serializable] public class UnityEventConcrete<T0, T1> : UnityEvent<T0, T1> { }
	[Serializable] public class UnityEventConcrete<T0, T1, T2> : UnityEvent<T0, T1, T2> { }
	[Serializable] public class UnityEventBool : UnityEvent<bool> { }
	[Serializable] public class UnityEventFloat : UnityEvent<float> { }
	[Serializable] public class UnityEventString : UnityEvent<string> { }
}

namespace Dordevel.Helpers.Attributes {
	// Inspector marker (read-only unless a field has a value); no effect at run time.
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class ReadOnlyAttribute : Attribute {
		public ReadOnlyAttribute(string label, bool always, string field, int value, bool editableWhenEqual) { }
	}
}

namespace Dordevel.Helpers.Extensions {
	public static class HelperExtensions {
		// The T of child `index`; the first child is cloned under the same parent until there are enough.
		public static T GetChildOrClone<T>(this Transform parent, int index, ref List<T> cache) where T : Component {
			cache ??= new List<T>();
			if (cache.Count == 0)
				for (int i = 0; i < parent.childCount; i++) cache.Add(parent.GetChild(i).GetComponent<T>());
			while (cache.Count <= index) cache.Add(UnityEngine.Object.Instantiate(cache[0], parent));
			return cache[index];
		}

		public static void SetNamePostfix(this Component component, string postfix) {
			component.gameObject.name += "_" + postfix;
		}

		public static T GetRandom<T>(this IReadOnlyList<T> list) {
			return list[UnityEngine.Random.Range(0, list.Count)];
		}
	}
}

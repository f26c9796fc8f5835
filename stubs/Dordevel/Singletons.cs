// Stand-in for the maker's SDK: scene singletons and asset singletons.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Dordevel.Helpers.Singletons {
	public abstract class SingletonBehaviour<T> : MonoBehaviour where T : SingletonBehaviour<T> {
		private static T instance;

		// A singleton that belongs to its scene overrides this with true: it is never created on demand.
		protected virtual bool Destroyable => false;

		public static bool IsInstanced => Find() != null;

		public static T Instance {
			get {
				if (Find() == null && !((T)RuntimeHelpers.GetUninitializedObject(typeof(T))).Destroyable) {
					GameObject go = new GameObject(typeof(T).Name);
					DontDestroyOnLoad(go);
					instance = go.AddComponent<T>();
				}
				return instance;
			}
		}

		private static T Find() {
			if (instance == null) instance = FindObjectOfType<T>();
			return instance;
		}

		protected virtual void Awake() {
			if (instance == null) instance = (T)this;
			else if (instance != this) Destroy(this);
		}

		protected virtual void OnDestroy() {
			if (instance == this) instance = null;
		}
	}

	public abstract class SingletonScriptableObject<T> : ScriptableObject where T : SingletonScriptableObject<T> {
		public static T Instance => Resources.Load<T>(typeof(T).Name);
	}
}

using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Scenes
{
	/// <summary>
	/// Reloads scenes asynchronously and reports the loading. Made in the first scene and kept
	/// across loads; where there is none, Instance is null.
	/// </summary>
	public class ScenesController : SingletonBehaviour<ScenesController>
	{
		protected override bool Destroyable => true;

		/// <summary>
		/// Start and finish pass the build index of the scene being loaded.
		/// </summary>
		public readonly UnityEvent<int> OnLoadingStart = new UnityEventConcrete<int>();
		public readonly UnityEvent<float> OnLoadingProgress = new UnityEventFloat();
		public readonly UnityEvent<int> OnLoadingFinish = new UnityEventConcrete<int>();

		protected override void Awake()
		{
			base.Awake();
			DontDestroyOnLoad(gameObject);
		}

		public void Restart()
		{
			StartCoroutine(LoadRoutine(SceneManager.GetActiveScene().buildIndex));
		}

		private IEnumerator LoadRoutine(int buildIndex)
		{
			OnLoadingStart.Invoke(buildIndex);
			AsyncOperation loading = SceneManager.LoadSceneAsync(buildIndex);
			while (!loading.isDone)
			{
				OnLoadingProgress.Invoke(loading.progress);
				yield return null;
			}
			OnLoadingProgress.Invoke(1);
			OnLoadingFinish.Invoke(buildIndex);
		}
	}
}

/*
 * Shows a loading overlay with a progress bar while the scenes controller loads a scene, and hides
 * it otherwise.
 */
using Scenes;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dordevel.Helpers.Singletons;

namespace UI {
	public class Loading : SingletonBehaviour<Loading> {
		[SerializeField] private Slider progressBar = null;


		protected override void Awake() {
			base.Awake();

			ScenesController scenes = ScenesController.Instance;
			// Without a scenes controller nothing could show or hide the overlay, so it removes
			// itself.
			if (scenes == null) {
				Destroy(gameObject);
				return;
			}

			scenes.OnLoadingStart.AddListener(_ => gameObject.SetActive(true));
			scenes.OnLoadingFinish.AddListener(_ => gameObject.SetActive(false));
			scenes.OnLoadingProgress.AddListener(OnLoadingProgress);

			// The listeners live on the scenes controller, so they still reach this object while
			// it is inactive.
			gameObject.SetActive(false);
		}

		private void OnLoadingProgress(float progress) {
			progressBar.value = progress;
		}
	}
}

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

			ScenesController scen = ScenesController.Instance;
			// Without ScenesController nothing would ever show or hide this overlay, so it removes
			// itself.
			if (scen == null) {
				Destroy(gameObject);
				return;
			}

			scen.OnLoadingStart.AddListener(_ => gameObject.SetActive(true));
			scen.OnLoadingFinish.AddListener(_ => gameObject.SetActive(false));
			scen.OnLoadingProgress.AddListener(OnLoadingProgress);

			// Starts hidden. The listeners above bring it back when the first load starts.
			gameObject.SetActive(false);
		}

		private void OnLoadingProgress(float progress) {
			progressBar.value = progress;
		}
	}
}

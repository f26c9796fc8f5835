/*
 * Picks a random loading hint whenever the object wakes or is enabled, by setting the localization
 * ID.
 */
using UnityEngine;
using Dordevel;

namespace UI {
	[RequireComponent(typeof(LocalizeText))]
	public class LoadingNote : MonoBehaviour {
		[SerializeField] private int notesCount = 15;

		private void RefreshText() {
			LocalizeText localizeText = GetComponent<LocalizeText>();
			if (localizeText == null) {
				return;
			}

			// The upper bound is exclusive: with notesCount 15 the IDs run from loading_note_0 to
			// loading_note_14.
			localizeText.ID = "loading_note_" + Random.Range(0, notesCount);
		}


		private void OnEnable() {
			RefreshText();
		}
		private void Awake() {
			RefreshText();
		}
	}
}

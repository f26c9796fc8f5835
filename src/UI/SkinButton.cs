/*
 * Toggle cell in a skin grid. Init crops a shared texture to the cell for this button's sibling
 * index, shows the delivery condition's message when there is one, and calls back when the toggle
 * turns on.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Gameplay;

namespace UI {
	[RequireComponent(typeof(Toggle))]
	public class SkinButton : MonoBehaviour {
		public RawImage View { get { return view; } }
		[SerializeField] private RawImage view = null;
		[SerializeField] private Text infoText = null;
		private Toggle toggle;


		private void Awake() {
			toggle = GetComponent<Toggle>();
		}

		public void Init(Vector2Int gridSize, bool isOn, Action callback, ContentController.DeliveryCondition deliveryCondition) {
			if (View) {
				Vector2 cellSize = new Vector2(1f / gridSize.x, 1f / gridSize.y);

				int index = transform.GetSiblingIndex();
				// Rows are counted from the top, while UV y grows upward. In a 4x3 grid, index 5
				// gives column 1 and row 2 - 1 = 1, so uvRect is (0.25, 0.333, 0.25, 0.333).
				Vector2Int gridPosition = new Vector2Int(index % gridSize.x, (gridSize.y - 1) - (index / gridSize.x));

				View.uvRect = new Rect(gridPosition.x * cellSize.x, gridPosition.y * cellSize.y, cellSize.x, cellSize.y);
			}


			if (infoText) {
				// The info text is visible only when a delivery condition is given.
				infoText.gameObject.SetActive((deliveryCondition != null));
				infoText.text = LocalizeText.FirstLetterToUpper(deliveryCondition?.Message);
			}

			// Old listeners go before isOn is set, and the new one is added after. This way the
			// programmatic state change fires no callback.
			toggle.onValueChanged.RemoveAllListeners();
			toggle.isOn = isOn;
			toggle.onValueChanged.AddListener(on => {
				// Turning the toggle off does nothing; only selection calls back.
				if (on) {
					callback();
				}
			});
		}

		public void Deinit() {
			toggle.onValueChanged.RemoveAllListeners();
		}
	}
}

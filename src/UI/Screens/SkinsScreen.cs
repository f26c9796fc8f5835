/*
 * Skin selection screen. Show moves the gameplay camera closer, previews the user's current skin
 * on the local crowd, and builds one button and one camera place per skin. Picking a button sets
 * SelectedSkin, which repaints every local unit and shows unlock progress for unowned skins, and
 * ConfirmChanges stores the choice on the local user. Hide restores the saved camera values,
 * reverts the preview to the stored skin and deinitialises the buttons. Show and Hide must be
 * paired, because Show divides the zoom dimension and Hide multiplies it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Data;
using Data.Skins;
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Gameplay.Units;

namespace UI.Screens
{
	public class SkinsScreen : AbstractScreen
	{
		[SerializeField]
		private Transform skinButtonsPlace;

		[SerializeField]
		private Transform skinCameraPlace;

		[SerializeField]
		[Range(1f, 10)]
		private float cameraZoom = 2;
		[SerializeField]
		[Range(0.1f, 5f)]
		private float cameraDirectionHeight = 1;
		/// <summary>
		/// Camera values saved by Show and restored by Hide.
		/// </summary>
		private Vector3 cameraOffsetOld;
		private float cameraDirectionHeightOld;

		[SerializeField]
		private GameObject skinInfoRoot;
		[SerializeField]
		private Text skinInfoMessage;
		[SerializeField]
		private Slider skinInfoProgress;
		[SerializeField]
		private Text skinInfoCount;

		[SerializeField]
		private GridLayoutGroup skinsGrid;
		[SerializeField]
		private Button confirmButton;

		[SerializeField]
		private Vector3 cameraOffset;

		private Skin _selectedSkin;
		/// <summary>
		/// Only changes the preview, not the user's stored skin. The setter reads localUser, so
		/// Show assigns localUser before the first assignment.
		/// </summary>
		private Skin SelectedSkin
		{
			get { return _selectedSkin; }
			set
			{
				_selectedSkin = value;
				foreach (Unit unit in CrowdController.Instance.LocalPlayerCrowd.Units)
				{
					UnitView unitView = unit.GetComponentInChildren<UnitView>();
					if (unitView)
					{
						unitView.Skin = _selectedSkin;
					}
				}

				// Confirm is enabled only for owned skins. For an unowned skin the info panel is
				// filled from its delivery condition, for example 3/10 with the slider at 3 of 10.
				// With no condition, the panel keeps its previous contents.
				bool isOwned = localUser.IsOwned(_selectedSkin);
				if (confirmButton) { confirmButton.interactable = isOwned; }
				skinInfoRoot?.SetActive(isOwned == false);
				if (isOwned == false)
				{
					ContentController.DeliveryCondition condition = ContentController.Instance.GetCondition(_selectedSkin);
					if (condition != null)
					{
						if (skinInfoCount) { skinInfoCount.text = $"{condition.Progress}/{condition.ProgressMax}"; }
						if (skinInfoProgress)
						{
							skinInfoProgress.maxValue = condition.ProgressMax;
							skinInfoProgress.value = condition.Progress;
						}
						if (skinInfoMessage) { skinInfoMessage.text = LocalizeText.FirstLetterToUpper(condition.Message); }
					}
				}
			}
		}

		public void ConfirmChanges()
		{
			// Reloads the local user before storing the choice on it.
			localUser = Users.Instance.Local;
			localUser.Skin = SelectedSkin;

			Amplitude.Instance.logEvent("change_skin", new Dictionary<string, object>
				{
					{ "skin", localUser.Skin.name },
					{ "skin_kind", localUser.Skin.Kind.name },
					{ "skin_material", localUser.Skin.Material.name }
				});

			SoundManager.PlayClick();
			OnBackPressed();
		}

		public override void Show(params object[] args)
		{
			base.Show(args);
			

			GameplayCamera camera = GameplayCamera.Instance;
			cameraOffsetOld = camera.targetOffsetLocal;
			camera.targetOffsetLocal = cameraOffset;
			// Zoom divides InitialDimension, so 10 with zoom 2 becomes 5 and Hide multiplies back
			// to 10. cameraZoom must not change while the screen is shown.
			camera.InitialDimension /= cameraZoom;
			cameraDirectionHeightOld = camera.TargetHeight;
			camera.TargetHeight = cameraDirectionHeight;

			localUser = Users.Instance.Local;
			SelectedSkin = localUser.Skin;

			Rebuild();
		}

		public override void Hide(Action onHideCallback)
		{
			base.Hide(onHideCallback);

			GameplayCamera camera = GameplayCamera.Instance;
			camera.targetOffsetLocal = cameraOffsetOld;
			camera.InitialDimension = camera.InitialDimension * cameraZoom;
			camera.TargetHeight = cameraDirectionHeightOld;

			// Reverts the crowd preview to the stored skin, discarding an unconfirmed selection.
			SelectedSkin = Users.Instance.Local.Skin;
			foreach (var skinButton in skinButtons)
			{
				skinButton.Deinit();
			}
		}

		private List<SkinButton> skinButtons;
		private List<SkinPlace> skinPlaces;
		private Users.User localUser;

		private void Rebuild()
		{
			IReadOnlyList<Skin> allSkins = Skins.Instance.AllSkins;

			// Columns come from the grid constraint or from ceil(sqrt(n)). Rows round up, e.g. 10
			// skins with 4 columns gives 3 rows.
			int countX = skinsGrid ? skinsGrid.constraintCount : Mathf.CeilToInt(Mathf.Sqrt(allSkins.Count));
			Vector2Int countXY = new Vector2Int(countX, Mathf.CeilToInt((float)allSkins.Count / countX));
			skinButtonsPlace.GetChildOrClone(allSkins.Count - 1, ref skinButtons);
			

			for (int i = 0; i < allSkins.Count; i++)
			{
				Skin skin = allSkins[i];
				// Owned skins pass a null condition to their button.
				ContentController.DeliveryCondition condition = localUser.IsOwned(skin) ? null : ContentController.Instance.GetCondition(skin);
				
				skinButtonsPlace.GetChildOrClone(i, ref skinButtons)
					.Init(
						countXY,
						skin == SelectedSkin,
						() =>
						{
							// The lambda captures the skin declared inside the loop, so each
							// button selects its own skin.
							SelectedSkin = skin;
						},
						condition
					)
				;
				skinCameraPlace.GetChildOrClone(i, ref skinPlaces)
					.Init(
						countXY,
						skin
					)
				;
			}

			// Removes surplus buttons from the end when there are fewer skins than buttons.
			while (allSkins.Count < skinButtons.Count)
			{
				GameObject skinButtonRoot = skinButtons[skinButtons.Count - 1]?.gameObject;
				Destroy(skinButtonRoot);
				skinButtons.RemoveAt(skinButtons.Count - 1);
			}
		}
	}
}

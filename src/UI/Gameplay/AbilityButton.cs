/*
 * Drives the local player's ability button. It shows the current ability's icon and description,
 * fills a progress image toward the crowd's ability charge, and starts the ability on click. Awake
 * subscribes to the local crowd's ability-changed event and applies the current ability at once,
 * so the button is correct before any change arrives. Update keeps the fill and interactability in
 * step with the crowd every frame.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;

namespace UI.Gameplay
{
	[RequireComponent(typeof(Button))]
	public class AbilityButton : MonoBehaviour
	{
		[SerializeField]
		private Image progress;

		[SerializeField]
		private Image icon;
		[SerializeField]
		private LocalizeText description;

		[SerializeField]
		private UnityEvent OnAbilityChange = new UnityEvent();

		private Button button;
		
		private Graphic[] graphics;

		private CrowdController.Crowd crowd;

		/// <summary>
		/// Sets the button and the raycast target of every child Graphic together, so a disabled
		/// button also stops catching pointer input.
		/// </summary>
		private bool Interactable
		{
			get { return button.interactable; }
			set
			{
				button.interactable = value;
				for (int i = 0; i < graphics.Length; i++)
				{
					graphics[i].raycastTarget = value;
				}
			}
		}

		private void Awake()
		{
			button = GetComponent<Button>();
			button.onClick.AddListener(OnClick);
			graphics = GetComponentsInChildren<Graphic>();

			// Update needs a progress image, so without one the component is disabled and only the
			// event handlers run.
			if (progress == null) { enabled = false; }

			crowd = CrowdController.Instance.LocalPlayerCrowd;
			crowd.OnAbilityChanged.AddListener(OnAbilityChanged);
			OnAbilityChanged(crowd.Ability);

			Interactable = true;
		}

		private void OnAbilityChanged(Data.Perk ability)
		{
			// A null ability hides the whole button, and OnAbilityChange fires only when an
			// ability is present.
			gameObject.SetActive(ability != null);
			if (ability)
			{
				if (icon)
				{
					icon.sprite = ability.Icon;
				}
				if (description)
				{
					// The key is built from the ability's asset name, so an ability named Shield
					// gives perk_Shield_desc.
					description.ID = $"perk_{ability.name}_desc";
				}
				
				OnAbilityChange.Invoke();
			}

			Interactable = crowd.IsAbilityCanUse;
		}

		private void OnClick()
		{
			// Disabled at once so repeated clicks are ignored, and Update enables it again once
			// the crowd reports the ability usable.
			Interactable = false;
			Data.PlayerStatistics.Instance.Log(Data.PlayerStatistics.ParamType.AbilityUsed, 1, null);

			SoundManager.Play("ELECTRIC Power Up 01");
			crowd.IsAbilityInUse = true;
		}

		private void Update()
		{
			// speed is frame time measured in fixed steps. Below one, for example 0.01 / 0.02 =
			// 0.5, the fill moves half of the remaining gap toward the charge. At one or more it
			// snaps straight to the charge.
			float speed = Time.deltaTime / Time.fixedDeltaTime;
			if (speed < 1)
			{
				progress.fillAmount += (crowd.AbilityCharge - progress.fillAmount) * speed;
			}
			else
			{
				progress.fillAmount = crowd.AbilityCharge;
			}

			Interactable = crowd.IsAbilityCanUse;
		}
	}
}

/*
 * Shows a hint pointing at the ability button in two cases. The first is when the local crowd
 * reaches showWhenCrowdSize, checked only until the button has been clicked once, a flag kept in
 * SavePrefs. The second is after the ability has gone unused for showWhenNotUsedDuration seconds.
 * Both checks are coroutines polled every WaitFor.Second, and each shows the hint only if the
 * button is interactable at that moment. A click hides the hint, sets the flag and resets the idle
 * timer.
 */
using System.Collections;
using Gameplay;
using Dordevel;
using Dordevel.Helpers;
using Dordevel.Helpers.Singletons;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
	public class AbilityHint : MonoBehaviour
	{
		[SerializeField]
		private Button abilityButton;
		[SerializeField]
		private Animator animator;
		[SerializeField]
		private GameObject view;
		[SerializeField]
		[Range(2, 300)]
		private float showWhenCrowdSize = 10;
		[SerializeField]
		[Range(0, 300)]
		private float showWhenNotUsedDuration = 60;

		/// <summary>
		/// Starts at float.MaxValue so NotUseDuration stays hugely negative until OnEnable sets a
		/// real time.
		/// </summary>
		private float lastUseTime = float.MaxValue;
		private float NotUseDuration
		{
			get
			{
				return Time.timeSinceLevelLoad - lastUseTime;
			}
		}

		private const string keyNoticed = "AbilityHint_Noticed";
		private static bool IsNoticed
		{
			get { return SavePrefs.Get(keyNoticed, false); }
			set { SavePrefs.Set(keyNoticed, value); }
		}

		public void FlipX()
		{
			transform.localEulerAngles += new Vector3(0, 180, 0);
		}

		private bool Show
		{
			get { return view.activeInHierarchy; }
			set
			{
				// Returns early when already in the requested state, so the view and animator are
				// only toggled on a real change.
				if (Show == value) { return; }

				view?.SetActive(value);
				if (animator) { animator.enabled = value; }
			}
		}

		private void OnAbilityButtonClick()
		{
			IsNoticed = true;
			lastUseTime = Time.timeSinceLevelLoad;
			Show = false;
		}

		private void OnEnable()
		{
			Show = false;
			// Resets the idle timer so the not-used hint waits the full duration after each
			// enable.
			lastUseTime = Time.timeSinceLevelLoad;
			

			if (IsNoticed == false)
			{
				StartCoroutine(ShowWhenCrowdSizeRoutine());
			}

			
			abilityButton?.onClick.AddListener(OnAbilityButtonClick);

			// Runs once per enable. After showing the hint it ends, and a later click hides the
			// hint without restarting the routine.
			StartCoroutine(ShowWhenNotUsed());
		}

		private void OnDisable()
		{
			abilityButton?.onClick.RemoveListener(OnAbilityButtonClick);
		}

		private IEnumerator ShowWhenCrowdSizeRoutine()
		{
			while (CrowdController.Instance.LocalPlayerCrowd.Count < showWhenCrowdSize)
			{
				yield return WaitFor.Second;
			}

			// If the button is not interactable at this moment, the hint is skipped and the
			// routine ends without retrying.
			if (abilityButton.interactable == true)
			{
				Show = true;
			}
		}

		private IEnumerator ShowWhenNotUsed()
		{
			while (NotUseDuration < showWhenNotUsedDuration)
			{
				yield return WaitFor.Second;
			}

			if (abilityButton.interactable == true)
			{
				Show = true;
			}
		}
	}
}

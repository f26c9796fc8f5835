/*
 * Popup that announces a reward: a rank-up from a user score, a specific skin, or a skin of a
 * kind. The params Show dispatches by argument count and runtime types to a typed overload. Each
 * overload sets the localized title and switches between the rank and skin panels, and the skin
 * overloads also log an Amplitude event. When it is closed, either HUDController shows a further
 * reward or the scene restarts and an interstitial is shown.
 */
using System.Collections.Generic;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;
using Dordevel.Helpers.Extensions;
using Dordevel.UI;

namespace UI.Screens
{
	public class RewardPopup : AbstractPopup
	{
		[SerializeField] private LocalizeText title;

		[SerializeField] private GameObject rankReward;
		[SerializeField] private Text rank;

		[SerializeField] private GameObject skinReward;
		[SerializeField] private UnitView unitView;

		public override void Show(params object[] args)
		{
			base.Show(args);

			// Arguments that match neither pattern only run the base Show and leave the panels as
			// they were.
			if (args.Length == 2 &&
				args[0] is Data.Users.User user &&
				args[1] is Data.Users.Score score)
			{
				Show(user, score);
			}

			if (args.Length == 1)
			{
				if (args[0] is Data.Skins.Skin skin)
				{
					Show(skin);
				}
				else
				if (args[0] is Data.Skins.Kind kind)
				{
					Show(kind);
				}
			}
		}

		public void Show(Data.Users.User user, Data.Users.Score score)
		{
			if (title)
			{
				// The key is built from the enum member name, so Score.Experience gives "reward_Experience".
				title.ID = $"reward_{score}";
			}

			// Only Experience (a rank-up) switches to the rank panel with the new rank. Other scores
			// leave whichever panel was active before.
			switch (score)
			{
				case Data.Users.Score.Experience:
					if (rank)
					{
						rank.text = user.Rank.ToString();
					}
					SetActiveReward(rankReward);
					break;
			}

			SoundManager.Play("SUCCESS CHIME Bells Sparkle Tune 04");
		}

		public void Show(Data.Skins.Skin skin)
		{
			if (title)
			{
				title.ID = "reward_skin";
			}

			if (unitView)
			{
				unitView.Skin = skin;
				unitView.State = UnitView.Animation.Move;
			}

			SetActiveReward(skinReward);

			// The event carries the skin, kind and material asset names.
			Amplitude.Instance.logEvent("reward_skin", new Dictionary<string, object>
			{
				{ "skin", skin.name },
				{ "skin_kind", skin.Kind.name },
				{ "skin_material", skin.Material.name }
			});
		}

		public void Show(Data.Skins.Kind kind)
		{
			if (title)
			{
				title.ID = "reward_kind";
			}

			if (unitView)
			{
				// Previews one skin taken from the kind's list with GetRandom.
				IReadOnlyList<Data.Skins.Skin> skinsByKind = Data.Skins.Skins.Instance[kind];
				unitView.Skin = skinsByKind.GetRandom();
				unitView.State = UnitView.Animation.Move;
			}

			SetActiveReward(skinReward);
			
			Amplitude.Instance.logEvent("reward_kind", new Dictionary<string, object>
			{
				{ "name", kind.name }
			});
		}

		public void SetActiveReward(GameObject rewardObject)
		{
			// Activates only the panel equal to rewardObject and deactivates the other; passing
			// null hides both.
			rankReward?.SetActive(rankReward == rewardObject);
			skinReward?.SetActive(skinReward == rewardObject);
		}

		public override void OnBackPressed()
		{
			base.OnBackPressed();
			// When CheckReward returns false, the scene restarts and an interstitial is shown. The
			// click sound plays in either case.
			if (!HUDController.Instance.CheckReward())
			{
				Scenes.ScenesController.Instance.Restart();
				DordevelLocator.getPlugin().ShowInterstitial();
			}
			SoundManager.PlayClick();
		}
	}
}

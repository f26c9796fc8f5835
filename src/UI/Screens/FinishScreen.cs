/*
 * Fills the end-of-match screen from the game mode, crowd and units singletons. It sets a title
 * keyed by the outcome, a leaderboard holding only the local player's row, the experience reward,
 * and the win or lose visuals. Show caches the singletons that BuildLeaderboard reads, so Show has
 * to run first. On back press HUDController first shows any reward, and only when none is shown
 * does the scene restart with an interstitial.
 */
using System.Collections.Generic;
using Data;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Gameplay;
using Gameplay.Units;
using Scenes;
using UI.Gameplay;

namespace UI.Screens {
	public class FinishScreen : AbstractScreen {
		[SerializeField] private LocalizeText title = null;
		[SerializeField] private Transform leaderboardPlace = null;
		[SerializeField] private Text rewardExperience = null;
		[SerializeField] private GameObject loseVisible = null;
		[SerializeField] private GameObject winVisible = null;
		[SerializeField] private RectTransform[] layoutRoots = null;

		private GameModeController mode;
		private CrowdController crowd;
		private UnitsController units;

		public override void OnBackPressed() {
			if (!HUDController.Instance.CheckReward())
			{
				ScenesController.Instance.Restart();
				DordevelLocator.getPlugin().ShowInterstitial();
			}
			SoundManager.PlayClick();
		}

		public override void Show(object[] args = null) {
			base.Show(args);

			mode = GameModeController.Instance;
			crowd = CrowdController.Instance;
			units = UnitsController.Instance;

			if (title) {
				// The key is the outcome's enum name plus a suffix, for example Lose_title.
				title.ID = mode.GameResult + "_title";
			}

			// Win and any other outcome build no leaderboard.
			switch (mode.GameResult) {
				case GameModeController.Outcome.Lose:
				case GameModeController.Outcome.LoseWithZone:
					BuildLeaderboard(true);
					break;

				case GameModeController.Outcome.Coop:
				case GameModeController.Outcome.CoopWithZone:
					if (title) {
						CrowdController.Crowd opponent = units.LocalPlayerUnit.LastOpponentCrowd;
						if (opponent != null) {
							Users.User opponentUser = opponent.Player.User;
							// The title text is used as a format string, and its placeholder gets
							// the last opponent's name, coloured in rich text with that opponent's
							// skin colour.
							title.Text.text = string.Format(title.Text.text, "<color=#" + ColorUtility.ToHtmlStringRGB(opponentUser.Skin.Color) + ">" + opponentUser.Name + "</color>");
						}
					}
					BuildLeaderboard(true);
					break;
			}

			if (rewardExperience) {
				// The local crowd's place in the rating picks the reward, the same way
				// BuildLeaderboard does.
				int rewardedCrowdIndex = crowd.GetCrowdIndexInRating(crowd.LocalPlayerCrowd);
				int rewardedCrowdExperience = mode.GetRewardExperience(rewardedCrowdIndex);
				rewardExperience.text = rewardedCrowdExperience.ToString();
			}

			loseVisible?.SetActive(mode.GameResult == GameModeController.Outcome.Lose
				|| mode.GameResult == GameModeController.Outcome.LoseWithZone);
			winVisible?.SetActive(mode.GameResult == GameModeController.Outcome.Win);

			// Forces layout now so the new texts are sized in this frame.
			for (int i = 0; i < layoutRoots.Length; i++) {
				LayoutRebuilder.ForceRebuildLayoutImmediate(layoutRoots[i]);
			}
		}

		private void BuildLeaderboard(bool onlyLocal) {
			if (leaderboardPlace == null) {
				return;
			}

			List<LeaderboardRow> rowsCache = null;
			var leaderboardRows = crowd.RatedCrowds;

			// rowIndex counts only rows placed, while i stays the rating position that is passed
			// on and used for the reward. A local crowd rated third fills child 0 with the reward
			// for index 2.
			int rowIndex = 0;
			for (int i = 0; i < leaderboardRows.Count; i++) {
				CrowdController.Crowd crowd = leaderboardRows[i];
				if (onlyLocal && !crowd.Player.IsLocal) {
					continue;
				}

				leaderboardPlace.GetChildOrClone(rowIndex++, ref rowsCache).Init(leaderboardRows[i], mode.GetRewardExperience(i), i);
			}
		}
	}
}

/*
 * Routes gameplay lifecycle events to screens and turns changes in the local user's rank, skins,
 * statistics and zone into popups. Init must run once with the gameplay controller. It snapshots
 * the user's rank and the skin kinds already owned, so later events can be compared against them.
 * CheckReward, which FinishScreen calls, compares the current rank with that snapshot and
 * otherwise defers to content delivery.
 */
using Dordevel.Helpers.Singletons;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.UI;
using UI.Screens;
using Gameplay.Units;
using Gameplay;
using Gameplay.Apocalypses;
using Data;
using Data.Skins;

namespace UI {
	[RequireComponent(typeof(ScreenController))]
	public class HUDController : SingletonBehaviour<HUDController> {
		/// <summary>
		/// Skin kinds with at least one owned skin, filled at Init and on every new skin. It
		/// decides whether a skin popup shows the single skin or its whole kind.
		/// </summary>
		private readonly HashSet<Kind> ownedKindsOld = new HashSet<Kind>();

		private Users.User localUser;
		/// <summary>
		/// Rank at the last level-up popup, starting with the rank at Init.
		/// </summary>
		private int rankOld;


		public void Init(GameplayController gameplay) {
			gameplay.OnInitialized.AddListener(_ => ScreenController.Show<MainMenuScreen>());
			gameplay.OnStarted.AddListener(() => ScreenController.Show<GameplayScreen>());
			gameplay.OnFinished.AddListener(() => ScreenController.Show<FinishScreen>());

			localUser = Data.Users.Instance.Local;
			rankOld = localUser.Rank;
			localUser.OnSkinOwned.AddListener(OnLocalPlayerSkinOwned);

			foreach (Skin skin in Skins.Instance.AllSkins) {
				if (localUser.IsOwned(skin)) {
					ownedKindsOld.Add(skin.Kind);
				}
			}

			Data.PlayerStatistics.Instance.OnChanged.AddListener(OnStatisticChange);

			if (Zone.IsInstanced) {
				Zone.Instance.OnIteration.AddListener(OnZoneIteration);
			}

			// Shown on first launch only, since IntroPopup raises ShowCount after a full run;
			// false is logged as not forced.
			if (IntroPopup.ShowCount == 0) {
				ScreenController.Show<IntroPopup>(new object[] { false });
			}
		}

		public bool CheckReward() {
			// A jump of several ranks gives one popup: with rankOld 3 and rank 5, one popup shows
			// and rankOld becomes 5. Returning true tells FinishScreen not to restart yet.
			if (localUser.Rank > rankOld) {
				ScreenController.Show<RewardPopup>(new object[] { localUser, Users.Score.Experience });

				Amplitude.Instance.logEvent("levelup", new Dictionary<string, object> {
					{ "rank", localUser.Rank }
				});

				rankOld = localUser.Rank;
				return true;
			} else {
				// With no new rank, the result comes from the content controller's own check.
				return ContentController.Instance.CheckAndDeliver();
			}
		} 

		private void OnLocalPlayerSkinOwned(Skin skin) {
			// The first skin of a kind shows the kind; a later skin of an owned kind shows the
			// skin itself. The Add below makes a second skin of the same kind take the first
			// branch.
			if (ownedKindsOld.Contains(skin.Kind)) {
				ScreenController.Show<RewardPopup>(new object[] { skin });
			} else {
				ScreenController.Show<RewardPopup>(new object[] { skin.Kind });
			}

			ownedKindsOld.Add(skin.Kind);
		}

		private void OnStatisticChange(PlayerStatistics.ParamType type, int value, object info) {
			// Only kill changes that carry the dead Unit as info produce a popup.
			if (type == PlayerStatistics.ParamType.Kill && info is Unit deadUnit) {
				ScreenController.Show<KillPopup>(new object[] { deadUnit.Player });
			}
		}

		protected override void OnDestroy() {
			base.OnDestroy();
			// The local user and the statistics outlive the scene, so a restarted HUD leaves no
			// listeners on them.
			localUser?.OnSkinOwned.RemoveListener(OnLocalPlayerSkinOwned);
			if (PlayerStatistics.IsInstanced) {
				PlayerStatistics.Instance.OnChanged.RemoveListener(OnStatisticChange);
			}
		}

		private void OnZoneIteration(float progress) {
			ScreenController.Show<ZonePopup>();
		}
	}
}

/*
 * Main menu: Init fills the nickname field and the user stats. Each button opens the skins screen
 * or the options popup, or starts the game by setting the gameplay flag, with a click sound and,
 * for the popups, an analytics event.
 */
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Gameplay;
using Scenes;
using Data;

namespace UI.Screens {
	public class MainMenuScreen : AbstractScreen {
		[SerializeField] private InputField nicknameField = null;
		[SerializeField] private UserStats userStats = null;


		public override void Init() {
			base.Init();

			if (nicknameField) {
				nicknameField.text = Data.Users.Instance.Local.Name;
				nicknameField.onEndEdit.AddListener(OnNicknameChanged);
			}

			userStats?.Init();
		}

		public void ShowSkins() {
			ScreenController.Show<SkinsScreen>();
			Amplitude.Instance.logEvent("click_skins");
			SoundManager.PlayClick();
		}

		public void StartGame() {
			GameplayController.Instance.IsStarted = true;
			SoundManager.PlayClick();
		}

		public void ShowOptions() {
			ScreenController.Show<OptionsPopup>();
			Amplitude.Instance.logEvent("click_options");
			SoundManager.PlayClick();
		}

		/// <summary>
		/// The field is read back from the user after the assignment, so whatever name the user
		/// object keeps is what the field shows.
		/// </summary>
		private void OnNicknameChanged(string newNickname) {
			if (nicknameField) {
				Users.User local = Data.Users.Instance.Local;
				local.Name = newNickname;
				nicknameField.text = local.Name;
			}

			Amplitude.Instance.logEvent("change_nickname");
			Amplitude.Instance.addUserProperty("nickname_change_count", 1);
		}
	}
}

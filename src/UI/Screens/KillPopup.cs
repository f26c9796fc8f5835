/*
 * Briefly announces a kill with the victim's name coloured by their skin, then closes itself after
 * showDuration seconds through OnBackPressed.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.UI;

namespace UI.Screens {
	public class KillPopup : AbstractPopup {
		[SerializeField, Range(0f, 5f)] private float showDuration = 2f;
		[SerializeField] private Text message = null;

		public override void Show(object[] args = null) {
			base.Show(args);

			// Only a single Player argument fills the message; the timer below closes the popup
			// either way.
			if (args.Length == 1 && args[0] is PlayersController.Player player) {
				Show(player);
			}

			Invoke(nameof(OnBackPressed), showDuration);
		}

		private void Show(PlayersController.Player player) {
			if (message) {
				message.text = LocalizeText.FirstLetterToUpper(Localizator.s("message_kill") + " " + "<color=#" + ColorUtility.ToHtmlStringRGB(player.User.Skin.Color) + ">" + player.User.Name + "</color>");
			}
		}
	}
}

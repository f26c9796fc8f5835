/*
 * In-match HUD screen: Init hands each assigned widget the singleton it reads from. RestartLevel
 * reloads the scene through the scenes controller, and back presses are ignored during play.
 */
using Gameplay.Bonuses;
using Gameplay.Units;
using Dordevel;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Dordevel.UI;
using Scenes;
using UnityEngine;
using UnityEngine.UI;
using Gameplay;
using UI.Gameplay;

namespace UI.Screens {
	public class GameplayScreen : AbstractScreen {
		[SerializeField] private ScoresBar scoresBar = null;
		[SerializeField] private HUDMarks marks = null;
		[SerializeField] private UI.Gameplay.Timer timer = null;
		[SerializeField] private KillsCount killsCount = null;
		[SerializeField] private AliveCount aliveCount = null;
		[SerializeField] private Vignette vignette = null;


		public override void Init() {
			base.Init();

			UnitsController units = UnitsController.Instance;
			CrowdController crowd = CrowdController.Instance;
			BonusesController bonuses = BonusesController.Instance;
			GameModeController mode = GameModeController.Instance;

			scoresBar?.Init(crowd);
			marks?.Init(units, bonuses);
			timer?.Init(mode);
			// The kills counter is the only widget given no source.
			killsCount?.Init();
			aliveCount?.Init(crowd);
			vignette?.Init(units);
		}

		public void RestartLevel() {
			 ScenesController.Instance.Restart();
		}

		public override void OnBackPressed() {
			// nop
		}
	}
}

/*
 * Writes the game mode's match time into the label every frame. Init must supply the mode before
 * the first Update.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
	public class Timer : MonoBehaviour
	{
		[SerializeField]
		private Text time;

		private GameModeController mode;

		public void Init(GameModeController gameMode)
		{
			mode = gameMode;
		}

		private void Update()
		{
			// The match time as m:ss.
			int seconds = (int)mode.MatchTime;
			// For example, 125.7 seconds truncates to 125 and shows as 2:05.
			time.text = $"{seconds / 60}:{seconds % 60:00}";
		}
	}
}

/*
 * Fills one leaderboard row from a crowd: place, name, kills, crowd size as the score, experience,
 * skin-coloured graphics, a highlight for the local player, and a winner or dead badge.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.UI;
using Dordevel.Helpers.Singletons;
using Data;

namespace UI.Gameplay
{
	public class LeaderboardRow : MonoBehaviour
	{
		[SerializeField]
		private Image badge;

		[SerializeField]
		private Text place;
		[SerializeField]
		private Text nickname;
		[SerializeField]
		private Text kills;
		[SerializeField]
		private Text score;
		[SerializeField]
		private Text experience;

		[SerializeField]
		private GameObject aliveVisible;
		[SerializeField]
		private GameObject deadVisible;

		[SerializeField]
		private Sprite badgeWiner;
		[SerializeField]
		private Color badgeWinerColor;
		[SerializeField]
		private Sprite badgeDead;
		[SerializeField]
		private Color badgeDeadColor;

		[SerializeField]
		private Graphic[] graphics;

		[SerializeField]
		private Color colorCommon;
		[SerializeField]
		private Color colorLocalPlayer;

		[SerializeField]
		private Graphic panel;

		public void Init(CrowdController.Crowd crowd, int exp, int placeIndex = -1)
		{
			// A negative placeIndex, the default, falls back to the row's sibling index, so rows
			// must be ordered by rank in the hierarchy. The text is one-based, so index 0 shows 1.
			if (placeIndex < 0) {
				placeIndex = transform.GetSiblingIndex();
			}

			if (place) { place.text = (placeIndex + 1).ToString(); }
			if (nickname) { nickname.text = crowd.Player.User.Name; }
			if (kills) { kills.text = PlayerStatistics.Instance.GetChange(PlayerStatistics.ParamType.Kill).ToString(); }
			if (score) { score.text = crowd.Count.ToString(); }
			if (experience) { experience.text = exp.ToString(); }

			// A crowd with zero units counts as dead. aliveVisible and deadVisible are used
			// without null checks, so both must be assigned.
			bool isAlive = crowd.Count > 0;
			aliveVisible.SetActive(isAlive);
			deadVisible.SetActive(!isAlive);

			for (int i = 0; i < graphics.Length; i++)
			{
				graphics[i].color = crowd.Player.User.Skin.Color;
			}

			if (panel)
			{
				panel.color = crowd.Player.IsLocal ? colorLocalPlayer : colorCommon;
			}

			if (badge)
			{
				badge.enabled = true;
				// First place takes priority over dead, so a first-place row gets the winner badge
				// even with an empty crowd. Alive rows below first hide the badge.
				if (placeIndex == 0) {
					badge.sprite = badgeWiner;
					badge.color = badgeWinerColor;
				} else if (isAlive == false) {
					badge.sprite = badgeDead;
					badge.color = badgeDeadColor;
				} else {
					badge.enabled = false;
				}
			}
		}
	}
}

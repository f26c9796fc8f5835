/*
 * Shows the local user's rank and progress toward the next rank. Init subscribes to score changes,
 * then calls UpdateScore for every Score value, though only Experience changes anything.
 */
using Data;
using System;
using UnityEngine;
using UnityEngine.UI;
using Dordevel;
using Dordevel.Helpers.Singletons;

namespace UI {
	public class UserStats : MonoBehaviour {
		[SerializeField] private Text rank = null;
		[SerializeField] private Text vacantExperience = null;
		[SerializeField] private Slider rankProgress = null;

		private Users.User localUser;

		public void Init() {
			localUser = Data.Users.Instance.Local;
			localUser.OnScoreChanged.AddListener(UpdateScore);
			foreach (Users.Score score in Enum.GetValues(typeof(Users.Score))) {
				UpdateScore(score, localUser[score]);
			}
		}

		private void UpdateScore(Users.Score score, int value) {
			if (score == Users.Score.Experience) {
				int experience = localUser.VacantExperience;
				int experienceNextRank = localUser.NextRankExperienceDelta;

				if (rank) {
					rank.text = localUser.Rank.ToString();
				}

				if (vacantExperience) {
					// A delta of zero or less shows the uppercased "full" text; otherwise it shows
					// vacant/needed, for example 30/100.
					vacantExperience.text = experienceNextRank <= 0 ? Localizator.s("full").ToUpper() : $"{experience}/{experienceNextRank}";
				}

				if (rankProgress) {
					// With 30 of 100 the bar is set to max 100 and value 30, which reads as 0.3
					// full.
					if (experienceNextRank > 0) {
						rankProgress.maxValue = experienceNextRank;
						rankProgress.value = experience;
					} else {
						// The chained assignment sets maxValue to 1 first, so value 1 fits inside
						// the range and the bar shows full.
						rankProgress.value = rankProgress.maxValue = 1;
					}
				}
			}
		}
	}
}

/*
 * Shows the best score: Start subscribes to statistic changes, then feeds the current maximum
 * through the same handler, so the label is filled at once.
 */
using Data;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Dordevel.Helpers.Singletons;

namespace UI {
	public class TopScore : MonoBehaviour {
		[SerializeField] private Text scoreLabel = null;


		private void Start() {
			PlayerStatistics stat = PlayerStatistics.Instance;
			stat.OnChanged.AddListener(OnStatisticChanged);

			OnStatisticChanged(PlayerStatistics.ParamType.ScoreMax, stat.Get(PlayerStatistics.ParamType.ScoreMax), null);
		}

		private void OnStatisticChanged(PlayerStatistics.ParamType type, int value, object info) {
			// Every other statistic type is ignored.
			if (type == PlayerStatistics.ParamType.ScoreMax) {
				if (scoreLabel) {
					scoreLabel.text = value.ToString();
				}
			}
		}
	}
}

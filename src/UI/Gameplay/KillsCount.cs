/*
 * Shows the kill count from PlayerStatistics in a text field and refreshes it on each statistics
 * change. Init must be called to subscribe, and it also runs one refresh immediately.
 */
using Dordevel.Helpers.Singletons;
using Data;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
	public class KillsCount : MonoBehaviour
	{
		[SerializeField]
		private Text count;

		private PlayerStatistics stat;

		public void Init()
		{
			stat = PlayerStatistics.Instance;
			stat.OnChanged.AddListener(OnStatisticChanged);
			OnStatisticChanged(PlayerStatistics.ParamType.Kill, 0, null);
		}

		private void OnStatisticChanged(PlayerStatistics.ParamType type, int value, object info)
		{
			// Other statistic types are ignored. The text shows GetChange for kills, not the value
			// passed with the event.
			if (type == PlayerStatistics.ParamType.Kill && count)
			{
				count.text = stat.GetChange(type).ToString();
			}
		}
	}
}

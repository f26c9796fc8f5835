/*
 * Writes the crowd's alive count into the label every frame. Init must run first, because crowd
 * starts null.
 */
using Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
	public class AliveCount : MonoBehaviour
	{
		[SerializeField]
		private Text count;

		private CrowdController crowd;

		public void Init(CrowdController crowdController)
		{
			crowd = crowdController;
		}

		private void Update()
		{
			// Crowds that still have units.
			count.text = crowd.AliveCount.ToString();
		}
	}
}

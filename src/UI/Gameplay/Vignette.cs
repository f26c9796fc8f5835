using Gameplay.Units;
using UnityEngine;

namespace UI.Gameplay
{
	public class Vignette : MonoBehaviour
	{
		[SerializeField]
		private GameObject overlay;

		private UnitsController units;

		public void Init(UnitsController unitsController)
		{
			units = unitsController;
		}

		private void Update()
		{
			// Shown while the local leader is in contact with another crowd.
			overlay.SetActive(units.LocalPlayerUnit.LastOpponentCrowd != null);
		}
	}
}

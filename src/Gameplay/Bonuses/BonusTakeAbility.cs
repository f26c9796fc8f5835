using Data;
using UnityEngine;

namespace Gameplay.Bonuses
{
	/// <summary>
	/// Gives its perk to the crowd that takes it.
	/// </summary>
	public class BonusTakeAbility : BonusesController.BonusBehaviour
	{
		[SerializeField] private Perk ability;
		public Perk Ability => ability;

		protected override void Take(CrowdController.Crowd crowd)
		{
			crowd.Ability = ability;
		}
	}
}

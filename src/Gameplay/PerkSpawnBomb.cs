using Data;
using UnityEngine;

namespace Gameplay
{
	/// <summary>
	/// A bomb carried by the crowd master: when the perk's duration ends it pushes the units
	/// around it away and is gone.
	/// </summary>
	public class PerkSpawnBomb : PerkSpawnBehaviour
	{
		[SerializeField, Range(0.1f, 50)] private float radius = 8;
		[SerializeField, Range(0, 100)] private float power = 20;

		public override void Init(Perk perk, CrowdController.Crowd crowd)
		{
			Invoke(nameof(Explode), perk.Duration);
		}

		private void Explode()
		{
			FXController fx = FXController.Instance;
			fx.ExplodePhysical(transform.position, radius, power);
			fx.Explode(transform.position);
			Destroy(gameObject);
		}
	}
}

/*
 * Base for objects a perk spawns; CrowdController initialises each with its perk and crowd.
 */
using Data;
using UnityEngine;

namespace Gameplay
{
	public abstract class PerkSpawnBehaviour : MonoBehaviour
	{
		public abstract void Init(Perk perk, CrowdController.Crowd crowd);
	}
}

using System.Collections.Generic;
using Gameplay.Paths;
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Bonuses
{
	/// <summary>
	/// Holds the bonuses placed under this object.
	/// </summary>
	public class BonusesController : SingletonBehaviour<BonusesController>
	{
		//====================================================================
		//
		//====================================================================
		/// <summary>
		/// A pickup that a crowd's leader takes by touching it; it reappears at another path point
		/// after a while.
		/// </summary>
		public abstract class BonusBehaviour : MonoBehaviour
		{
			[SerializeField] private GameObject view;
			[SerializeField, Range(0, 120)] private float reappearDelay = 15;

			protected abstract void Take(CrowdController.Crowd crowd);

			private void OnTriggerEnter2D(Collider2D other)
			{
				Unit unit = other.GetComponent<Unit>();
				// A hidden bonus waits to reappear and cannot be taken.
				if (view.activeSelf && unit && unit.IsMaster)
				{
					Take(unit.Crowd);
					view.SetActive(false);
					Invoke(nameof(Reappear), reappearDelay);
				}
			}

			private void Reappear()
			{
				transform.position = PathsController.Instance.Points.GetRandom().transform.position;
				view.SetActive(true);
			}
		}

		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		private BonusBehaviour[] bonuses;
		public IReadOnlyList<BonusBehaviour> Bonuses => bonuses;

		//====================================================================
		//
		//====================================================================
		protected override void Awake()
		{
			base.Awake();
			bonuses = GetComponentsInChildren<BonusBehaviour>();
		}
	}
}

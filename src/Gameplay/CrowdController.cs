/*
 * Keeps one crowd of units per player, regenerates each crowd's ability charge in fixed steps,
 * runs perk effects as coroutines and ranks crowds by size. Init creates the local player's crowd.
 * The other crowds are added when the players controller reports joined players, and
 * OnCrowdsJoined then carries the full list. A perk starts when a crowd's IsAbilityInUse is set
 * true. The routine applies the perk's multipliers, layers and extra units, drains the charge over
 * the perk's duration, undoes those changes and trims the crowd back to its limit. The rating
 * order is re-sorted lazily, at most once per physics step.
 */
using System.Collections;
using System.Collections.Generic;
using Data;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;
using Utils;

namespace Gameplay
{
	public class CrowdController : SingletonBehaviour<CrowdController>
	{
		#region Classes

		/// <summary>
		/// Membership is kept on both sides, in the crowd's set and in the unit's Crowd reference,
		/// and Add and Remove update the two together.
		/// </summary>
		public class Crowd
		{
			#region Content

			//====================================================================
			//
			//====================================================================
			public readonly PlayersController.Player Player;

			//====================================================================
			//
			//====================================================================
			private readonly HashSet<Unit> units = new HashSet<Unit>();

			//--------------------------------------------------------------------
			private Unit _master;
			/// <summary>
			/// Setting the master also adds it as a member through Add, under the normal size
			/// limit.
			/// </summary>
			public Unit Master { get => _master; set => Add(_master = value); }

			//--------------------------------------------------------------------
			public ICollection<Unit> Units => units;

			//--------------------------------------------------------------------
			public int Count => units.Count;

			//--------------------------------------------------------------------
			public int CountMax { get; private set; }

			//--------------------------------------------------------------------
			public bool IsFull => Count >= CountMax;

			#endregion

			#region Ability

			//====================================================================
			//
			//====================================================================
			private Perk _ability;
			public Perk Ability
			{
				get => _ability;
				// Every assignment raises OnAbilityChanged with the new value, null included.
				set => OnAbilityChanged.Invoke(_ability = value);
			}
			public readonly UnityEvent<Perk> OnAbilityChanged = new UnityEventConcrete<Perk>();
			
			//--------------------------------------------------------------------
			private float _abilityChargeReserve;
			public float AbilityChargeReserve
			{
				get => _abilityChargeReserve;
				// Both charge values are clamped to 0..1. The reserve is extra charge held beside
				// the main charge and is folded into it whenever IsAbilityInUse is set.
				set => _abilityChargeReserve = Mathf.Clamp01(value);
			}
			
			//--------------------------------------------------------------------
			private float _abilityCharge;
			public float AbilityCharge
			{
				get => _abilityCharge;
				// IsAbilityCanUse needs an ability and charge plus reserve of at least 1, within
				// 1e-6, so 0.7 + 0.3 qualifies even if rounding gives 0.9999999.
				set => _abilityCharge = Mathf.Clamp01(value);
			}

			//--------------------------------------------------------------------
			public bool IsAbilityCanUse => Ability && AbilityCharge + AbilityChargeReserve > 1 - 1e-6f;

			//--------------------------------------------------------------------
			private Coroutine abilityRoutine;
			public bool IsAbilityInUse
			{
				get => abilityRoutine != null;
				set
				{
					// Either way the reserve is first folded into the charge and clamped at 1, so
					// 0.6 charge plus 0.5 reserve becomes a charge of 1 and the reserve drops to
					// 0.
					AbilityCharge += AbilityChargeReserve;
					AbilityChargeReserve = 0;
					if (value)
					{
						// Setting true while a routine runs, or with no ability, starts nothing.
						// The routine runs on the controller singleton because Crowd is a plain
						// class that cannot host coroutines.
						if (abilityRoutine == null && Ability)
						{
							abilityRoutine = CrowdController.Instance.StartCoroutine(CrowdController.Instance.PerkRoutine(Ability, this));
						}
					}
					else if (abilityRoutine != null)
					{
						CrowdController.Instance.StopCoroutine(abilityRoutine);
						abilityRoutine = null;
					}
				}
			}

			#endregion

			#region Conversion

			//====================================================================
			//
			//====================================================================
			public Crowd(PlayersController.Player player, bool abilityCharged, int countMax)
			{
				Player = player;
				// A crowd starts either fully charged or empty, depending on the controller's
				// abilityInitialCharged setting.
				AbilityCharge = abilityCharged ? 1 : 0;
				CountMax = countMax;
			}

			#endregion
			
			#region Logic
			
			//====================================================================
			//
			//====================================================================
			public bool Add(Unit unit, bool ignoreLimit = false)
			{
				// ignoreLimit lets perks grow a crowd past CountMax; the perk routine trims it
				// back afterwards.
				if (IsFull && !ignoreLimit)
				{
					return false;
				}
				
				// A unit moves between crowds by first leaving its old crowd's set. The limit is
				// checked before this, so re-adding a unit already in a full crowd returns false.
				unit.Crowd?.units.Remove(unit);
				
				units.Add(unit);
				unit.Crowd = this;
				return true;
			}
			
			//--------------------------------------------------------------------
			public void Remove(Unit unit)
			{
				units.Remove(unit);
				unit.Crowd = null;
			}
			
			#endregion

			#region Comparing

			//====================================================================
			//
			//====================================================================
			public class ComparerBySize : IComparer<Crowd>
			{
				public int Compare(Crowd x, Crowd y)
				{
					// Larger crowds sort first. For sizes 3 and 7, Compare(the 3-crowd, the
					// 7-crowd) = 4, which places the 7-crowd ahead.
					return y.Count - x.Count;
				}
			}

			#endregion
		}

		#endregion
		
		#region Depends

		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		#endregion

		#region Fields

		//====================================================================
		//
		//====================================================================
		[SerializeField, Range(0.01f, 1)] private float abilityChargeRegeneration = 0.1f;
		[SerializeField, Range(0.1f, 15)] private float abilityDuration = 5;
		/// <summary>
		/// Passed to every crowd as its CountMax.
		/// </summary>
		[SerializeField, Range(10, 100)] private int crowdSizeMax = 25;
		[SerializeField] private bool abilityInitialCharged;

		//====================================================================
		//
		//====================================================================
		private readonly List<Crowd> crowds = new List<Crowd>();
		/// <summary>
		/// Returns the same list instance as RatedCrowds, so after any rating read it is in size
		/// order too.
		/// </summary>
		public IReadOnlyList<Crowd> Crowds => crowds;
		
		//--------------------------------------------------------------------
		private bool isSortDirty = true;
		public IReadOnlyList<Crowd> RatedCrowds
		{
			get
			{
				if (isSortDirty)
				{
					// Sorts the shared list in place. FixedUpdate sets the flag again, so the
					// order is refreshed at most once per physics step.
					crowds.Sort(RatingComparer);
					isSortDirty = false;
				}
				return crowds;
			}
		}

		#endregion

		#region Conversion

		//====================================================================
		//
		//====================================================================
		public int AliveCount
		{
			get
			{
				int counter = 0;
				foreach (Crowd c in crowds)
				{
					// Only crowds with at least one unit count as alive.
					if (c.Count > 0)
					{
						counter++;
					}
				}
				return counter;
			}
		}

		//--------------------------------------------------------------------
		public Crowd LocalPlayerCrowd { get; private set; }

		#endregion

		#region Events

		//====================================================================
		//
		//====================================================================
		public readonly UnityEvent<IReadOnlyList<Crowd>> OnCrowdsJoined = new UnityEventConcrete<IReadOnlyList<Crowd>>();

		#endregion

		#region Logic

		//====================================================================
		//
		//====================================================================
		public void Init(PlayersController players)
		{
			players.OnPlayersJoined.AddListener(AddNonLocalCrowds);
			// The local crowd is first in the list until a rating sort reorders it.
			LocalPlayerCrowd = new Crowd(players.LocalPlayer, abilityInitialCharged, crowdSizeMax);
			crowds.Add(LocalPlayerCrowd);
		}
			
		//--------------------------------------------------------------------
		private void AddNonLocalCrowds(IReadOnlyList<PlayersController.Player> players)
		{
			for (int i = 0; i < players.Count; i++)
			{
				// The local player already has a crowd from Init, so only the other players get
				// crowds here.
				if (!players[i].IsLocal)
				{
					var crowd = new Crowd(players[i], abilityInitialCharged, crowdSizeMax);
					crowds.Add(crowd);
				}
			}
			// Listeners receive the whole list, local crowd included, not only the new crowds.
			OnCrowdsJoined.Invoke(crowds);
		}
		private IEnumerator PerkRoutine(Perk perk, Crowd crowd)
		{
			if (perk == null)
			{
				// No perk means nothing to apply, so the crowd is released at once.
				crowd.IsAbilityInUse = false;
				yield break;
			}
			
			PlayerStatistics.Instance.AddPerkUsed(perk);
			FXController fx = FXController.Instance;
			UnitsController units = UnitsController.Instance;

			TrailRenderer speedUpTrail = null;
			// A trail appears only when the perk changes speed; the 1e-6 tolerance treats ratios
			// such as 1.0000001 as unchanged.
			if (Mathf.Abs(perk.SpeedRatio - 1) > 1e-6f)
			{
				speedUpTrail = fx.SpawnSpeedTrail(crowd.Master.transform);
			}
			// Multiplied now and divided by the same ratio at the end, so a ratio of 1.5 turns
			// speed 4 into 6 and later back to 4.
			crowd.Master.MoveSpeed *= perk.SpeedRatio;

			if (perk.NoclipMode)
			{
				foreach (Unit u in crowd.Units)
				{
					if (u)
					{
						u.gameObject.layer = Layers.UnitNoclip;
					}
				}
			}
			// This is applied after noclip, so a perk with both modes leaves units on the
			// invisible layer until the end of the routine.
			if (perk.InvisibleMode)
			{
				foreach (Unit u in crowd.Units)
				{
					if (u)
					{
						u.gameObject.layer = Layers.UnitInvisible;
					}
				}
			}

			// The perk maps the current size to a target size, and a flash marks any change.
			int countAfterPerkActivate = perk.ChangeCrowdSize(crowd.Count);
			if (countAfterPerkActivate != crowd.Count)
			{
				fx.Flash(crowd.Master.Position);
			}

			//----------------------------------------------------------------
			while (countAfterPerkActivate > crowd.Count)
			{
				// Fills up to the target with free pooled units, ignoring CountMax and placing
				// each within one unit of the master. Once the pool runs dry, the remaining gap is
				// spawned as creeps at the master in one call.
				Unit freeUnit = units.Get(onlyFree: true);
				if (!freeUnit)
				{
					units.SpawnCreeps(countAfterPerkActivate - crowd.Count, crowd.Master.Position);
					break;
				}
				
				crowd.Add(freeUnit, true);
				freeUnit.Position = crowd.Master.Position + Random.insideUnitCircle;
			}
			
			//----------------------------------------------------------------
			if (perk.ObjectToSpawn)
			{
				// The spawned object is parented to the master and receives the perk and crowd
				// through PerkSpawnBehaviour.
				Instantiate(perk.ObjectToSpawn, crowd.Master.transform).GetComponent<PerkSpawnBehaviour>().Init(perk, crowd);
			}
			if (Mathf.Abs(perk.HitRateRatio - 1) > 1e-6f)
			{
				fx.SpawnDamageUp(crowd.Master.transform, perk.Duration);
			}
			// Dividing the hit period by the ratio raises the hit rate, so ratio 2 turns a period
			// of 0.5 into 0.25. The end of the routine multiplies it back.
			crowd.Master.HitPeriod /= perk.HitRateRatio;
			if (crowd.Master.HasArea)
			{
				crowd.Master.Area.radius *= perk.RadiusRatio;
			}
			
			//----------------------------------------------------------------
			while (crowd.AbilityCharge > 1e-6f)
			{
				// Each fixed step removes one duration's share of the charge, so a full charge
				// with Duration 5 lasts about 5 seconds, or 250 steps at a 0.02 step. FixedUpdate
				// adds no charge while the routine runs.
				crowd.AbilityCharge -= Time.fixedDeltaTime / perk.Duration;
				yield return WaitFor.FixedUpdate;
			}

			//----------------------------------------------------------------
			if (speedUpTrail)
			{
				Destroy(speedUpTrail.gameObject);
			}
			crowd.Master.MoveSpeed /= perk.SpeedRatio;

			// Both modes are undone by returning every current member to the normal unit layer.
			if (perk.NoclipMode || perk.InvisibleMode)
			{
				foreach (Unit u in crowd.Units)
				{
					if (u)
					{
						u.gameObject.layer = Layers.Unit;
					}
				}
			}
			
			crowd.Master.HitPeriod *= perk.HitRateRatio;
			if (crowd.Master.HasArea)
			{
				crowd.Master.Area.radius /= perk.RadiusRatio;
			}

			//----------------------------------------------------------------
			while (crowd.Count > crowd.CountMax)
			{
				// Kills non-master units one at a time until the size is back at CountMax. The
				// break restarts the enumeration after each kill because the set has changed. The
				// loop ends only once Kill has taken units out of the crowd.
				foreach (Unit unit in crowd.Units)
				{
					if (!unit.IsMaster)
					{
						fx.Explode(unit.Position);
						units.Kill(unit);
						break;
					}
				}
			}

			//----------------------------------------------------------------
			crowd.Ability = null;
			crowd.IsAbilityInUse = false;
		}
		
		//--------------------------------------------------------------------
		public int GetCrowdIndexInRating(Crowd crowd)
		{
			if (isSortDirty)
			{
				crowds.Sort(RatingComparer);
				isSortDirty = false;
			}
			if (crowd == null)
			{
				// A null crowd is ranked last.
				return crowds.Count - 1;
			}
			// Its own place first: crowds of the same size tie in a search.
			int index = crowds.IndexOf(crowd);
			if (index < 0)
			{
				// For a crowd not in the list, the search finds where a crowd of its size would
				// go, and the complement of a miss is that insertion index. For sizes 9, 5 and 2,
				// a crowd of 4 gives 2.
				index = crowds.BinarySearch(crowd, RatingComparer);
			}
			if (index >= 0)
			{
				return index;
			}
			return ~index;
		}

		//--------------------------------------------------------------------
		public IComparer<Crowd> RatingComparer = new Crowd.ComparerBySize();

		//--------------------------------------------------------------------
		private void FixedUpdate()
		{
			foreach (Crowd crowd in crowds)
			{
				if (!crowd.IsAbilityInUse)
				{
					// Only crowds not running a perk regenerate. Inside FixedUpdate, Unity's
					// Time.deltaTime equals the fixed step, so regeneration 0.1 refills an empty
					// charge in 10 seconds.
					crowd.AbilityCharge += Time.deltaTime * abilityChargeRegeneration;
				}
			}
			// Sizes may have changed during this step, so the next rating read re-sorts.
			isSortDirty = true;
		}

		#endregion
	}
}

using System.Collections.Generic;
using System.Linq;
using Data;
using Gameplay.Paths;
using UnityEngine;
using Dordevel.Helpers.Extensions;
using Dordevel.Helpers.Singletons;
using Utils;

namespace Gameplay.Units
{
	/// <summary>
	/// Spawns and kills the units: the crowds' leaders and the neutral creeps kept on the map.
	/// </summary>
	public class UnitsController : SingletonBehaviour<UnitsController>
	{
		#region Fields

		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		[SerializeField] private Unit unitPrefab;
		[SerializeField, Range(0, 1000)] private int unitsCountLimit = 80;

		private readonly List<Unit> units = new List<Unit>();
		private readonly List<Unit> playerUnits = new List<Unit>();
		private ShuffleList<PathPoint> leaderPoints;

		#endregion

		#region Conversion

		//====================================================================
		//
		//====================================================================
		public IReadOnlyList<Unit> Units => units;

		//--------------------------------------------------------------------
		/// <summary>
		/// The neutral units kept on the map; creeps spawn at path points up to it.
		/// </summary>
		public int UnitsCountLimit { get => unitsCountLimit; set => unitsCountLimit = value; }

		//--------------------------------------------------------------------
		public IReadOnlyList<Unit> PlayerUnits => playerUnits;

		//--------------------------------------------------------------------
		/// <summary>
		/// Kept after the leader's death, so its last opponent can still be read.
		/// </summary>
		public Unit LocalPlayerUnit { get; private set; }

		#endregion

		#region Logic

		//====================================================================
		//
		//====================================================================
		public void Init(CrowdController crowd)
		{
			crowd.OnCrowdsJoined.AddListener(OnCrowdsJoined);
			LocalPlayerUnit = SpawnLeader(crowd.LocalPlayerCrowd);
			// The local leader moves only by the player's input.
			Destroy(LocalPlayerUnit.GetComponent<UnitControllerAICreep>());
			LocalPlayerUnit.Pursuit(null, false);
		}

		//--------------------------------------------------------------------
		private void OnCrowdsJoined(IReadOnlyList<CrowdController.Crowd> crowds)
		{
			foreach (CrowdController.Crowd crowd in crowds)
			{
				if (!crowd.Master)
				{
					SpawnLeader(crowd);
				}
				// Each crowd starts the match with its skin kind's perk.
				crowd.Ability = crowd.Player.User.Skin.Kind.Ability;
			}
		}

		//--------------------------------------------------------------------
		public void SpawnCreeps(int count, Vector2 position)
		{
			for (int i = 0; i < count; i++)
			{
				Spawn(position);
			}
		}

		//--------------------------------------------------------------------
		public Unit Get(bool onlyFree)
		{
			foreach (Unit unit in units)
			{
				if (!onlyFree || unit.Crowd == null)
				{
					return unit;
				}
			}
			return null;
		}

		//--------------------------------------------------------------------
		public void Kill(Unit unit)
		{
			if (unit == LocalPlayerUnit)
			{
				PlayerStatistics.Instance.Log(PlayerStatistics.ParamType.Death);
			}
			CrowdController.Crowd crowd = unit.Crowd;
			crowd?.Remove(unit);
			units.Remove(unit);
			Destroy(unit.gameObject);
			// A crowd ends with its leader.
			if (crowd != null && crowd.Master == unit)
			{
				foreach (Unit follower in crowd.Units.ToArray())
				{
					Kill(follower);
				}
			}
		}

		//--------------------------------------------------------------------
		//
		//--------------------------------------------------------------------
		private Unit SpawnLeader(CrowdController.Crowd crowd)
		{
			if (leaderPoints == null)
			{
				leaderPoints = new ShuffleList<PathPoint>(PathsController.Instance.Points.ToArray());
			}
			// Leaders start at distinct path points while there are enough of them.
			Unit unit = SpawnAtPathPoint(leaderPoints[playerUnits.Count % leaderPoints.Count]);
			crowd.Master = unit;
			playerUnits.Add(unit);
			return unit;
		}

		//--------------------------------------------------------------------
		private Unit SpawnAtPathPoint(PathPoint point)
		{
			Unit unit = Spawn(point.transform.position);
			unit.GetComponent<UnitControllerAICreep>().Init(point);
			return unit;
		}

		//--------------------------------------------------------------------
		private Unit Spawn(Vector2 position)
		{
			Unit unit = Instantiate(unitPrefab, position, Quaternion.identity, transform);
			UnitView view = unit.GetComponentInChildren<UnitView>();
			view.State = UnitView.Animation.Move;
			// A unit shows the skin of the crowd it joins.
			unit.OnCrowdChanged.AddListener(crowd =>
			{
				if (crowd != null)
				{
					view.Skin = crowd.Player.User.Skin;
				}
			});
			units.Add(unit);
			return unit;
		}

		//--------------------------------------------------------------------
		private void FixedUpdate()
		{
			// Units in no crowd are the neutral ones.
			int freeCount = units.Count;
			foreach (CrowdController.Crowd crowd in CrowdController.Instance.Crowds)
			{
				freeCount -= crowd.Count;
			}
			for (; freeCount < unitsCountLimit; freeCount++)
			{
				SpawnAtPathPoint(PathsController.Instance.Points.GetRandom());
			}
		}

		#endregion
	}
}

/*
 * Spawns HUD marks: for each player unit, one instance of every prefab in the local or remote
 * list, and one bonusMarkPrefab instance per bonus. CreateMark instantiates under this transform,
 * binds Target to the target's transform, appends the target's name to the mark's name and calls
 * the typed Init. Player marks also listen for crowd changes and follow the unit's IsMaster flag.
 */
using Gameplay;
using Gameplay.Bonuses;
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Extensions;

namespace UI.Gameplay
{
	public class HUDMarks : MonoBehaviour
	{
		public abstract class PlayerMarkBehaviour : UIPositionFrom3D, IInitializable<Unit>
		{
			public abstract void Init(Unit playerUnit);
		}

		public abstract class BonusMarkBehaviour : UIPositionFrom3D, IInitializable<BonusesController.BonusBehaviour>
		{
			public abstract void Init(BonusesController.BonusBehaviour bonus);
		}

		/// <summary>
		/// Lets the generic CreateMark call Init on either mark family with the matching target
		/// type.
		/// </summary>
		private interface IInitializable<T>
		{
			void Init(T target);
		}

		[SerializeField]
		private PlayerMarkBehaviour[] playerInfoPrefabs;
		[SerializeField]
		private PlayerMarkBehaviour[] localPlayerInfoPrefabs;
		[SerializeField]
		private BonusMarkBehaviour bonusMarkPrefab;

		public void Init(UnitsController units, BonusesController bonuses)
		{
			foreach (Unit playerUnit in units.PlayerUnits)
			{
				if (playerUnit.Player.IsLocal == true)
				{
					CreateMarks(localPlayerInfoPrefabs, playerUnit);
				} else
				{
					CreateMarks(playerInfoPrefabs, playerUnit);
				}
			}

			for (int i = 0; i < bonuses.Bonuses.Count; i++)
			{
				// Without a bonus prefab the loop still runs but spawns nothing.
				if (bonusMarkPrefab)
				{
					CreateMark(bonusMarkPrefab, bonuses.Bonuses[i]);
				}
			}
		}

		private void CreateMarks(PlayerMarkBehaviour[] marks, Unit playerUnit)
		{
			for (int i = 0; i < marks.Length; i++)
			{
				PlayerMarkBehaviour mark = CreateMark(marks[i], playerUnit);

				// The lambda captures each mark, and the if guard skips marks that have been
				// destroyed by the time the crowd changes. Until the first change, every mark
				// stays active whatever IsMaster is.
				playerUnit.OnCrowdChanged.AddListener((crowd) => {
					if (mark)
					{
						mark.gameObject.SetActive(playerUnit.IsMaster);
					}
				});
			}
		}

		private M CreateMark<M, T>(M prefab, T target) where M : UIPositionFrom3D, IInitializable<T> where T : Component
		{
			M mark = Instantiate(prefab, transform);
			mark.Target = target.transform;
			mark.SetNamePostfix(target.name);
			mark.Init(target);
			return mark;
		}
	}
}

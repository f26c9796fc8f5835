using Data;
using Gameplay.Apocalypses;
using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	/// Runs the match from its start to its outcome and grants the experience by place.
	/// </summary>
	public class GameModeController : SingletonBehaviour<GameModeController>
	{
		//====================================================================
		//
		//====================================================================
		public enum Outcome { Win, Lose, LoseWithZone, Coop, CoopWithZone }

		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		/// <summary>
		/// Experience by place index; places past the table get its last entry.
		/// </summary>
		[SerializeField] private int[] rewardExperience = { 100, 80, 60, 50, 40, 30 };

		private int scoreMax;

		//--------------------------------------------------------------------
		public Outcome GameResult { get; private set; }

		//--------------------------------------------------------------------
		/// <summary>
		/// Seconds of the match so far; it stops at the finish.
		/// </summary>
		public float MatchTime { get; private set; }

		//====================================================================
		//
		//====================================================================
		public int GetRewardExperience(int placeIndex)
		{
			return rewardExperience[Mathf.Clamp(placeIndex, 0, rewardExperience.Length - 1)];
		}

		//--------------------------------------------------------------------
		private void Start()
		{
			// Nothing is checked until the match starts and enables the component.
			enabled = false;
			GameplayController.Instance.OnStarted.AddListener(OnGameplayStarted);
		}

		//--------------------------------------------------------------------
		private void OnGameplayStarted()
		{
			PlayerStatistics stat = PlayerStatistics.Instance;
			stat.Log(PlayerStatistics.ParamType.GameStart);
			stat.AddSkinKindUsed(Users.Instance.Local.Skin.Kind);
			// Baseline for the kills of this match.
			stat.CaptureChange(PlayerStatistics.ParamType.Kill);
			enabled = true;
		}

		//--------------------------------------------------------------------
		private void FixedUpdate()
		{
			MatchTime += Time.fixedDeltaTime;
			CrowdController crowd = CrowdController.Instance;
			int count = crowd.LocalPlayerCrowd.Count;
			scoreMax = Mathf.Max(scoreMax, count);
			if (count == 0)
			{
				// Killed in a fight names the opponent (Coop); otherwise it is a plain loss.
				bool byOpponent = UnitsController.Instance.LocalPlayerUnit.LastOpponentCrowd != null;
				if (Zone.IsInstanced)
				{
					Finish(byOpponent ? Outcome.CoopWithZone : Outcome.LoseWithZone);
				}
				else
				{
					Finish(byOpponent ? Outcome.Coop : Outcome.Lose);
				}
			}
			else if (crowd.AliveCount == 1)
			{
				Finish(Outcome.Win);
			}
		}

		//--------------------------------------------------------------------
		private void Finish(Outcome outcome)
		{
			enabled = false;
			GameResult = outcome;

			CrowdController crowd = CrowdController.Instance;
			int place = crowd.GetCrowdIndexInRating(crowd.LocalPlayerCrowd);
			Users.Instance.Local[Users.Score.Experience] += GetRewardExperience(place);

			PlayerStatistics stat = PlayerStatistics.Instance;
			stat.Log(PlayerStatistics.ParamType.GameOver);
			if (outcome == Outcome.Win)
			{
				stat.Log(PlayerStatistics.ParamType.GameWon);
			}
			stat.Log(PlayerStatistics.ParamType.PlaceSumm, place + 1);
			stat.Log(PlayerStatistics.ParamType.ScoreMax, scoreMax);
			stat.SetProperties();

			GameplayController.Instance.OnFinished.Invoke();
		}
	}
}

using Data;
using Gameplay.Units;
using UI;
using UnityEngine.Events;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	/// Initialises the gameplay scene's parts in order and raises the match's start and finish.
	/// </summary>
	public class GameplayController : SingletonBehaviour<GameplayController>
	{
		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		//====================================================================
		//
		//====================================================================
		public readonly UnityEvent<GameplayController> OnInitialized = new UnityEventConcrete<GameplayController>();
		public readonly UnityEvent OnStarted = new UnityEvent();
		public readonly UnityEvent OnFinished = new UnityEvent();

		//--------------------------------------------------------------------
		private bool isStarted;
		/// <summary>
		/// Setting true starts the match once; later assignments change nothing.
		/// </summary>
		public bool IsStarted
		{
			get => isStarted;
			set
			{
				if (!value || isStarted)
				{
					return;
				}
				isStarted = true;
				OnStarted.Invoke();
			}
		}

		//====================================================================
		//
		//====================================================================
		private void Start()
		{
			PlayerStatistics.Instance.Init();
			// Players first: their start listener joins the bots before the HUD shows the match.
			PlayersController players = PlayersController.Instance;
			players.Init(this);
			CrowdController crowd = CrowdController.Instance;
			crowd.Init(players);
			UnitsController.Instance.Init(crowd);
			ContentController.Instance.Init(this);
			HUDController.Instance.Init(this);
			OnInitialized.Invoke(this);
		}
	}
}

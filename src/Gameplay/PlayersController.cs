/*
 * The player list is built in two steps: Init adds the local player and subscribes to the
 * gameplay's start, and the bots are appended only from that start listener. Init must therefore
 * run before OnStarted fires, or no bots join. Listeners of OnPlayersJoined receive the
 * controller's own list behind a read-only view, not a copy.
 */
using System.Collections.Generic;
using Data;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	/// The match's players: the local user from init, the bots when the match starts.
	/// </summary>
	public class PlayersController : SingletonBehaviour<PlayersController>
	{
		//====================================================================
		//
		//====================================================================
		public class Player
		{
			public Users.User User { get; }
			public bool IsLocal { get; }

			public Player(Users.User user, bool isLocal)
			{
				User = user;
				IsLocal = isLocal;
			}
		}

		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		/// <summary>
		/// Range only limits the Inspector value to 0 to 10. With the default of 4, a started match
		/// holds five players.
		/// </summary>
		[SerializeField, Range(0, 10)] private int botsCount = 4;

		private readonly List<Player> players = new List<Player>();

		//--------------------------------------------------------------------
		public Player LocalPlayer { get; private set; }

		//--------------------------------------------------------------------
		public readonly UnityEvent<IReadOnlyList<Player>> OnPlayersJoined = new UnityEventConcrete<IReadOnlyList<Player>>();

		//====================================================================
		//
		//====================================================================
		public void Init(GameplayController gameplay)
		{
			// LocalPlayer stays null until Init runs.
			LocalPlayer = new Player(Users.Instance.Local, true);
			players.Add(LocalPlayer);
			gameplay.OnStarted.AddListener(OnGameplayStarted);
		}

		//--------------------------------------------------------------------
		private void OnGameplayStarted()
		{
			for (int i = 0; i < botsCount; i++)
			{
				// Each bot takes the next user from Users.Instance.NextRandom, so the bots are
				// whatever that sequence yields.
				players.Add(new Player(Users.Instance.NextRandom, false));
			}
			// Passes every player, the local one included.
			OnPlayersJoined.Invoke(players);
		}
	}
}

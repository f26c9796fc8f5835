/*
 * Holds user data for the game: names, skins, scores and rank thresholds. The local player reads
 * and writes every property through SavePrefs and saves after each change, while generated
 * opponents keep the same data in memory only. Both kinds clamp and default their scores through
 * the per-score settings that OnEnable caches, and both derive rank from the experience score
 * through the shared threshold list. Each change raises the matching event on the user.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections.Generic;
using Dordevel;
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;
using Data.Skins;

namespace Data
{
	public class Users : SingletonScriptableObject<Users>
	{
		[SerializeField] string[] predefinedNicknames = null;
		private Utils.ShuffleList<string> shuffleNicknames;
		private int shuffleIndex = 0;
		/// <summary>
		/// Random.Range with ints excludes the upper bound, so the value lies in 4096..65535 and
		/// formats as exactly four hex digits, from 1000 to FFFF.
		/// </summary>
		public static string GeneratedNickname { get { return "Player#" + UnityEngine.Random.Range( 4096, 65536 ).ToString( "X" ); } }
		public string RandomNickname
		{
			get
			{
				// The shuffled copy is built on first use; the index then walks through it and
				// wraps to the start once every name has been handed out.
				if ( shuffleNicknames == null )
				{
					shuffleNicknames = new Utils.ShuffleList<string>( predefinedNicknames );
					shuffleIndex = 0;
				}
				if ( shuffleIndex >= shuffleNicknames.Count )
					shuffleIndex = 0;
				return shuffleNicknames[ shuffleIndex++ ];
			}
		}
		public string RandomNicknameWithPlayer
		{
			get
			{
				// The chance of a generated name falls as more games are started: 0 starts gives
				// 0.3 + 0.6 / 1 = 0.9, 2 starts gives 0.3 + 0.2 = 0.5, and it tends toward 0.3.
				float chance = 0.3f + 0.6f / ( PlayerStatistics.Instance.Get( PlayerStatistics.ParamType.GameStart ) + 1 );
				return UnityEngine.Random.value < chance ? GeneratedNickname : RandomNickname;
			}
		}

		/// <summary>
		/// Each read builds a new in-memory user, so repeated reads give separate opponents.
		/// </summary>
		public User NextRandom { get { return new UserSimple( RandomNicknameWithPlayer, Skins.Skins.Instance.GetNextRandom() ); } }

		[Serializable] public class ScoreInfo
		{
			[SerializeField] Score score = default;
			/// <summary>
			/// Clamp keeps values within these limits, with both ends included.
			/// </summary>
			[SerializeField] Vector2Int limits = new Vector2Int( 0, 999999999 );
			[SerializeField] int initial = default;

			public Score Score { get { return score; } }
			public Vector2Int Limits { get { return limits; } }
			public int Initial { get { return initial; } }

			public int Clamp( int value ) { return Mathf.Clamp( value, limits.x, limits.y ); }
		}
		/// <summary>
		/// Used for any score missing from the serialized settings, giving a range of 0 to
		/// 999999999 and an initial value of 0.
		/// </summary>
		private static readonly ScoreInfo DefaultScoreInfo = new ScoreInfo();
		private readonly Dictionary<Score, ScoreInfo> scoreInfosCached = new Dictionary<Score, ScoreInfo>();
		public ScoreInfo GetScoreInfo( Score score ) { return scoreInfosCached.TryGetValue( score, out var scoreInfo ) ? scoreInfo : DefaultScoreInfo; }
		[SerializeField] ScoreInfo[] scoreInfos = null;

		public abstract class User
		{
			public abstract string Name { get; set; }

			public abstract Skins.Skin Skin { get; set; }

			public abstract bool IsOwned( Skins.Skin skin );

			public abstract void Own( Skins.Skin skin );

			public abstract int this[ Score score ] { get; set; }

			public int Rank { get { return Instance.ExperienceToRank( this[ Score.Experience ] ); } }

			/// <summary>
			/// Experience earned beyond the threshold of the current rank; with thresholds 0, 100,
			/// 300 and 150 experience, this is 150 - 100 = 50.
			/// </summary>
			public int VacantExperience { get { return this[ Score.Experience ] - Instance.RankToExperience( Rank ); } }
			public int NextRankExperienceDelta { get { return Instance.RankToExperienceDelta( Rank + 1 ); } }

			public readonly UnityEvent<string> OnNameChanged = new UnityEventString();
			public readonly UnityEngine.Events.UnityEvent<Skins.Skin> OnSkinChanged = new UnityEventConcrete<Skins.Skin>();
			public readonly UnityEngine.Events.UnityEvent<Skins.Skin> OnSkinOwned = new UnityEventConcrete<Skins.Skin>();
			public readonly UnityEvent<Score, int> OnScoreChanged = new UnityEventConcrete<Score, int>();
		}

		/// <summary>
		/// Keeps its name, skin, owned skins and scores only in this object, so nothing is saved.
		/// </summary>
		[Serializable] class UserSimple : User
		{
			private readonly HashSet<Skins.Skin> ownedSkins = new HashSet<Data.Skins.Skin>();
			private readonly Dictionary<Score, int> scores = new Dictionary<Users.Score, int>();

			private string _name;
			public override string Name { get { return _name; } set { OnNameChanged.Invoke( _name = value ); } }

			private Skins.Skin _skin;
			public override Data.Skins.Skin Skin { get { return _skin; } set { OnSkinChanged.Invoke( _skin = value ); } }

			public override bool IsOwned( Skins.Skin skin ) { return ownedSkins.Contains( skin ); }
			/// <summary>
			/// HashSet.Add returns false for a skin already owned, so the event fires only once per
			/// skin.
			/// </summary>
			public override void Own( Skins.Skin skin ) { if ( ownedSkins.Add( skin ) ) OnSkinOwned.Invoke( skin ); }

			public override int this[ Score score ]
			{
				// An unset score reads as the configured initial value, without being stored.
				get { return scores.TryGetValue( score, out var v ) ? v : Instance.GetScoreInfo( score ).Initial; }
				set
				{
					// The value is clamped before it is stored, so the event reports the stored
					// value rather than the requested one.
					value = Instance.GetScoreInfo( score ).Clamp( value );
					scores[ score ] = value;
					OnScoreChanged.Invoke( score, value );
				}
			}

			public UserSimple( string name, Skins.Skin skin ) { Name = name; Skin = skin; }
		}

		public readonly User Local = new UserLocal();
		private class UserLocal : User
		{
			private const string KeyLocalPrefix = "Users_Local_";

			private const string KeyLocalName = "Users_Local_Name";
			public override string Name
			{
				get
				{
					// With no stored name a generated nickname is stored, so every later read keeps it.
					if ( !SavePrefs.HasKey( KeyLocalName ) )
					{
						SavePrefs.Set( KeyLocalName, GeneratedNickname );
						SavePrefs.Save();
					}
					return SavePrefs.Get( KeyLocalName, string.Empty );
				}
				set
				{
					// A blank name deletes the key so the getter falls back to a freshly generated
					// nickname, which it then keeps.
					if ( string.IsNullOrWhiteSpace( value ) )
						SavePrefs.DeleteKey( KeyLocalName );
					else
						SavePrefs.Set( KeyLocalName, value );
					SavePrefs.Save();
					OnNameChanged.Invoke( value );
				}
			}

			private const string KeyLocalSkin = "Users_Local_Skin";
			public override Skins.Skin Skin
			{
				// The skin is stored by asset name and looked up again on each read; when nothing
				// is stored, the default skin's name is used.
				get { return Skins.Skins.Instance[ SavePrefs.Get( KeyLocalSkin, Skins.Skins.Instance.DefaultSkin.name ) ]; }
				set
				{
					SavePrefs.Set( KeyLocalSkin, value.name );
					SavePrefs.Save();
					OnSkinChanged.Invoke( value );
				}
			}

			private const string KeyLocalOwnedSkins = "Users_Local_OwnedSkins";
			public override bool IsOwned( Skins.Skin skin )
			{
				// Owned skins are kept as one comma-separated string of names; with no key, the
				// empty string splits into a single empty entry, which matches no skin with a
				// non-empty name.
				string[] ownedIds = SavePrefs.Get( KeyLocalOwnedSkins, string.Empty ).Split( ',' );
				foreach ( string id in ownedIds )
					if ( id == skin.name ) return true;
				return false;
			}
			public override void Own( Skins.Skin skin )
			{
				if ( SavePrefs.HasKey( KeyLocalOwnedSkins ) )
				{
					string ownedSkinIds = SavePrefs.Get( KeyLocalOwnedSkins, string.Empty );
					// IndexOf can hit a name inside a longer one, so a hit counts only when it is
					// bounded by commas or the string ends; owning ab with xab,abc stored finds no
					// exact match and appends it.
					int idIndex = ownedSkinIds.IndexOf( skin.name );
					while ( idIndex >= 0 )
					{
						int separateIndex1 = idIndex - 1;
						int separateIndex2 = idIndex + skin.name.Length;
						if (
							( separateIndex1 < 0 || ownedSkinIds[ separateIndex1 ] == ',' ) &&
							( separateIndex2 >= ownedSkinIds.Length || ownedSkinIds[ separateIndex2 ] == ',' )
						)
							return;
						idIndex = ownedSkinIds.IndexOf( skin.name, idIndex + 1 );
					}
					// The event is raised only on this path or the first-skin path, never when the
					// name was already present.
					SavePrefs.Set( KeyLocalOwnedSkins, ownedSkinIds + "," + skin.name );
				}
				else
					SavePrefs.Set( KeyLocalOwnedSkins, skin.name );
				SavePrefs.Save();
				OnSkinOwned.Invoke( skin );
			}

			public override int this[ Score score ]
			{
				// Each score has its own key, made of the prefix plus the enum name, such as
				// Users_Local_Experience.
				get { return SavePrefs.Get( KeyLocalPrefix + score.ToString(), Instance.GetScoreInfo( score ).Initial, true ); }
				set
				{
					value = Instance.GetScoreInfo( score ).Clamp( value );
					SavePrefs.Set( KeyLocalPrefix + score.ToString(), value, true );
					SavePrefs.Save();
					OnScoreChanged.Invoke( score, value );
				}
			}
		}

		public enum Score
		{
			Experience
		}

		/// <summary>
		/// Must be sorted ascending for the binary search; entry i is the experience needed for
		/// rank i + 1.
		/// </summary>
		[SerializeField] List<int> experienceForRanks = null;
		/// <summary>
		/// Ranks out of range clamp to the first or last threshold, so RankToExperienceDelta gives
		/// 0 for rank 1 and for any rank past the last entry.
		/// </summary>
		private int RankToExperience( int rank ) { return experienceForRanks[ Mathf.Clamp( rank - 1, 0, experienceForRanks.Count - 1 ) ]; }
		private int RankToExperienceDelta( int rank ) { return RankToExperience( rank ) - RankToExperience( rank - 1 ); }
		private int ExperienceToRank( int experience )
		{
			// An exact hit at index i means that threshold is reached, giving rank i + 1; a miss
			// returns the complement of the insertion point, which equals the number of thresholds
			// below the value. With 0, 100, 300: 100 gives rank 2, 150 gives rank 2, and 400 gives
			// rank 3.
			int index = experienceForRanks.BinarySearch( experience );
			if ( index < 0 )
				return ~index;
			return index + 1;
		}

		void OnEnable()
		{
			SavePrefs.Init();
			// A later entry for the same score replaces an earlier one in the cache.
			for ( int i = 0; i < scoreInfos.Length; ++i ) scoreInfosCached[ scoreInfos[ i ].Score ] = scoreInfos[ i ];
		}
	}
}

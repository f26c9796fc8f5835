/*
 * Holds the full skin list and the default skin as one shared asset. It indexes the skins by kind
 * when the asset is enabled and finds a skin by its asset name. GetNextRandom walks a list built
 * once from the skins on its first call, and goes back to that list's first entry after the last.
 */
using System.Collections.Generic;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Data.Skins
{
	public class Skins : SingletonScriptableObject<Skins>
	{
		[SerializeField] Skin[] skins = null;
		[SerializeField] Skin defaultSkin = null;
		private readonly Dictionary<Kind, List<Skin>> skinsByKind = new Dictionary<Kind, List<Skin>>();
		private Utils.ShuffleList<Skin> shuffleSkins;
		private int shuffleIndex = 0;

		public IReadOnlyList<Skin> AllSkins { get { return skins; } }
		public Skin DefaultSkin { get { return defaultSkin; } }

		/// <summary>
		/// Array.Find gives null when no skin has that name.
		/// </summary>
		public Skin this[ string name ] { get { return System.Array.Find( skins, s => s.name == name ); } }
		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for a kind that has no skins.
		/// </summary>
		public IReadOnlyList<Skin> this[ Kind kind ] { get { return skinsByKind[ kind ]; } }

		/// <summary>
		/// Walks all skins in one shuffled order, wrapping round like Users.RandomNickname.
		/// </summary>
		public Skin GetNextRandom()
		{
			if ( shuffleSkins == null )
				shuffleSkins = new Utils.ShuffleList<Skin>( skins );
			if ( shuffleIndex >= shuffleSkins.Count )
				shuffleIndex = 0;
			return shuffleSkins[ shuffleIndex++ ];
		}

		void OnEnable()
		{
			foreach ( Skin skin in skins )
			{
				if ( !skinsByKind.ContainsKey( skin.Kind ) )
					skinsByKind[ skin.Kind ] = new List<Skin>();
				skinsByKind[ skin.Kind ].Add( skin );
			}
		}
	}
}

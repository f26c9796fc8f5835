/*
 * Editor-created asset that holds one perk and exposes it read-only.
 */
using UnityEngine;

namespace Data.Skins
{
	[CreateAssetMenu( fileName = "NewKind", menuName = "Data/Kind" )]
	public class Kind : ScriptableObject
	{
		[SerializeField] Perk _ability = null;
		public Perk Ability { get { return _ability; } }
	}
}

/*
 * A ScriptableObject skin, made from the Data/Skin asset menu, that holds a Kind, a tint colour
 * (white by default) and a material, all read-only.
 */
using UnityEngine;

namespace Data.Skins
{
	[CreateAssetMenu( fileName = "NewSkin", menuName = "Data/Skin" )]
	public class Skin : ScriptableObject
	{
		[SerializeField] Kind kind = null;
		[SerializeField] Color color = Color.white;
		[SerializeField] Material material = null;

		public Kind Kind { get { return kind; } }
		public Color Color { get { return color; } }
		public Material Material { get { return material; } }
	}
}

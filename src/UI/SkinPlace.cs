/*
 * Lays out a skin preview in a grid centred on its parent, by sibling index, with columns going
 * right and rows going down.
 */
using Data.Skins;
using Gameplay.Units;
using UnityEngine;

namespace UI {
	public class SkinPlace : MonoBehaviour {
		public UnitView View { get { return view; } }
		public Vector2 Size { get { return size; } }
		[SerializeField] private UnitView view = null;

		[SerializeField] private Vector2 size = default;

		public void Init(Vector2Int gridSize, Skin skin) {
			if (View) {
				View.Skin = skin;
			}

			int index = transform.GetSiblingIndex();
			// Example: grid (3,2), Size (2,2), index 4 gives cell (1,-1). The offset is (2,1)
			// times (2,2) halved, which is (2,1), and after negating x it is (-2,1). The position
			// is (2,-2) + (-2,1) = (0,-1).
			Vector2Int cellPosition = new Vector2Int(index % gridSize.x, -(index / gridSize.x));
			Vector2 offset = ((gridSize - Vector2Int.one) * Size) * 0.5f;
			offset.x = -offset.x;

			transform.localPosition = (Vector2)cellPosition * Size + offset;
		}

		private void OnDrawGizmosSelected() {
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(transform.position, Size);
		}
	}
}

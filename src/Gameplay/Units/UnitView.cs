using Data.Skins;
using UnityEngine;

namespace Gameplay.Units {
	/// <summary>
	/// A unit's look: its skin's material on the renderer and the animation it plays.
	/// </summary>
	public class UnitView : MonoBehaviour {
		public enum Animation { Idle, Move }

		[SerializeField] Renderer view = null;
		[SerializeField] Animator animator = null;

		static readonly int paramMove = Animator.StringToHash("Move");

		Skin skin;
		public Skin Skin {
			get => skin;
			set {
				skin = value;
				if (view) {
					view.material = value.Material;
				}
			}
		}

		Animation state;
		public Animation State {
			get => state;
			set {
				state = value;
				if (animator) {
					animator.SetBool(paramMove, value == Animation.Move);
				}
			}
		}
	}
}

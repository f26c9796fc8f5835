/*
 * A player-coloured HUD arrow that turns from the screen centre toward its anchor and is culled
 * while the player is in view.
 */
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{

	public class PlayerOutOfViewMark : HUDMarks.PlayerMarkBehaviour
	{

		[SerializeField]
		private CanvasRenderer canvasRenderer;

		[SerializeField]
		private Graphic graphic;

		public override void Init(Unit playerUnit)
		{
			graphic.color = playerUnit.Player.User.Skin.Color;
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			// An anchor at (1, 0.5) gives direction (0.5, 0) and an angle of 0 degrees, pointing
			// right.
			Vector2 direction = RectTransform.anchorMin - new Vector2(0.5f, 0.5f);
			RectTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		}

		protected override void OnInView(bool inView)
		{
			canvasRenderer.cull = inView;
		}
	}

}

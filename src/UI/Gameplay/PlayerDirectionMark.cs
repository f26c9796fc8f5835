/*
 * A HUD mark tinted with the player's skin colour that turns to show the unit's move direction as
 * seen from the main camera.
 */
using Gameplay.Units;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{
	public class PlayerDirectionMark : HUDMarks.PlayerMarkBehaviour
	{
		[SerializeField]
		private Graphic graphic;

		private Unit unit;

		public override void Init(Unit playerUnit)
		{
			unit = playerUnit;

			graphic.color = playerUnit.Player.User.Skin.Color;
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			Camera cam = Camera.main;
			if (cam)
			{
				// Converting into camera space makes x and y the screen-aligned axes, so Atan2
				// gives the on-screen angle; moving along the camera's right gives 0 degrees.
				// Without a main camera the rotation is left unchanged.
				var direction = cam.transform.InverseTransformDirection(unit.MoveDirection);
				RectTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			}
		}
	}
}

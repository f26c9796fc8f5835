/*
 * A HUD mark for a bonus that is out of view. It takes its icon from ability bonuses, turns an
 * arrow from the screen centre toward its anchor, and shrinks as ClampDistance grows.
 */
using Gameplay.Bonuses;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Gameplay
{

	public class BonusOutOfViewMark : HUDMarks.BonusMarkBehaviour
	{
		[SerializeField]
		private RectTransform rotateTransform;
		[SerializeField]
		private GameObject[] visibleObjects;
		[SerializeField]
		private Image icon;

		public override void Init(BonusesController.BonusBehaviour bonus)
		{
			// Only ability bonuses set an icon, and other bonus types keep the prefab's sprite.
			if (bonus is BonusTakeAbility bonusAbility)
			{
				if (icon)
				{
					icon.sprite = bonusAbility.Ability.Icon;
				}
			}
		}

		protected override void OnInView(bool inView)
		{
			for (int i = 0; i < visibleObjects.Length; i++)
			{
				// These objects are shown only while the bonus is out of view.
				visibleObjects[i].SetActive(inView == false);
			}
		}

		protected override void LateUpdate()
		{
			base.LateUpdate();
			if (rotateTransform)
			{
				Vector2 direction = RectTransform.anchorMin - Vector2.one * 0.5f;
				rotateTransform.rotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
			}
			// Scale is 1 at ClampDistance 0 and 0.75 at 1, and it approaches 0.5 as the distance
			// grows.
			float scale = (0.5f / (ClampDistance + 1)) + 0.5f;
			RectTransform.localScale = new Vector3(scale, scale, scale);
		}
	}

}

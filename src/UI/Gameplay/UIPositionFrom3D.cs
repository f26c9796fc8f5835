using UnityEngine;

namespace UI.Gameplay
{
	/// <summary>
	/// Anchors this UI element at its target's place on the screen, clamped to the screen's edges.
	/// </summary>
	public class UIPositionFrom3D : MonoBehaviour
	{
		public Transform Target { get; set; }

		private RectTransform rectTransform;
		public RectTransform RectTransform => rectTransform ? rectTransform : (rectTransform = (RectTransform)transform);

		/// <summary>
		/// How far, in viewport units, the target lies outside the screen; 0 while in view.
		/// </summary>
		public float ClampDistance { get; private set; }

		private bool? inView;

		protected virtual void LateUpdate()
		{
			if (!Target)
			{
				return;
			}
			Vector2 point = Camera.main.WorldToViewportPoint(Target.position);
			Vector2 clamped = new Vector2(Mathf.Clamp01(point.x), Mathf.Clamp01(point.y));
			ClampDistance = (point - clamped).magnitude;
			RectTransform.anchorMin = RectTransform.anchorMax = clamped;

			bool isInView = ClampDistance < 1e-6f;
			if (inView != isInView)
			{
				inView = isInView;
				OnInView(isInView);
			}
		}

		protected virtual void OnInView(bool inView)
		{
		}
	}
}

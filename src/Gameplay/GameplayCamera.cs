using Gameplay.Units;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
	/// <summary>
	/// Keeps the main camera on the local crowd's leader.
	/// </summary>
	[RequireComponent(typeof(Camera))]
	public class GameplayCamera : SingletonBehaviour<GameplayCamera>
	{
		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		/// <summary>
		/// Camera position relative to the followed point; negative z keeps the world in front.
		/// </summary>
		public Vector3 targetOffsetLocal = new Vector3(0, 0, -10);

		[SerializeField] private float initialDimension = 10;
		[SerializeField] private float targetHeight = 1;

		private Camera view;

		//--------------------------------------------------------------------
		/// <summary>
		/// The camera's orthographic size.
		/// </summary>
		public float InitialDimension
		{
			get => initialDimension;
			set => view.orthographicSize = initialDimension = value;
		}

		//--------------------------------------------------------------------
		/// <summary>
		/// Height of the followed point above the leader (toward the camera).
		/// </summary>
		public float TargetHeight { get => targetHeight; set => targetHeight = value; }

		//====================================================================
		//
		//====================================================================
		protected override void Awake()
		{
			base.Awake();
			view = GetComponent<Camera>();
			view.orthographicSize = initialDimension;
		}

		//--------------------------------------------------------------------
		private void LateUpdate()
		{
			Unit leader = UnitsController.Instance.LocalPlayerUnit;
			// After the leader's death the camera stays where it was.
			if (leader)
			{
				transform.position = leader.transform.position + new Vector3(0, 0, -targetHeight) + targetOffsetLocal;
			}
		}
	}
}

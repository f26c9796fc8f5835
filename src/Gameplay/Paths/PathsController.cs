/*
 * Collects the PathPoint components under this object once, in Awake, and answers nearest-point
 * queries by scanning all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Paths
{
	/// <summary>
	/// The path points under this object, which creeps and bot leaders walk.
	/// </summary>
	public class PathsController : SingletonBehaviour<PathsController>
	{
		//====================================================================
		//
		//====================================================================
		protected override bool Destroyable => true;

		private PathPoint[] points;
		public IReadOnlyList<PathPoint> Points => points;

		//====================================================================
		//
		//====================================================================
		protected override void Awake()
		{
			base.Awake();
			// By default GetComponentsInChildren skips inactive children and also checks this
			// object itself. Points added after Awake are never picked up.
			points = GetComponentsInChildren<PathPoint>();
		}

		//--------------------------------------------------------------------
		/// <summary>
		/// The point nearest to the position.
		/// </summary>
		public PathPoint GetPathPoint(Vector3 position)
		{
			PathPoint nearest = null;
			// Squared distances rank points the same way as distances but need no square root. The
			// strict comparison keeps the first of two equally near points, and an empty point
			// list gives null.
			float nearestSqrDistance = float.MaxValue;
			foreach (PathPoint point in points)
			{
				float sqrDistance = (point.transform.position - position).sqrMagnitude;
				if (sqrDistance < nearestSqrDistance)
				{
					nearest = point;
					nearestSqrDistance = sqrDistance;
				}
			}
			return nearest;
		}
	}
}

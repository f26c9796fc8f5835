using UnityEngine;
using Dordevel.Helpers.Extensions;

namespace Gameplay.Paths
{
	/// <summary>
	/// A point of the paths, linked to the points a walker may go to next.
	/// </summary>
	public class PathPoint : MonoBehaviour
	{
		[SerializeField] private PathPoint[] links;

		/// <summary>
		/// A random linked point, else the one most ahead along forward; null when none is linked.
		/// </summary>
		public PathPoint GetNext(Vector3 forward, bool random)
		{
			if (links.Length == 0)
			{
				return null;
			}
			if (random)
			{
				return links.GetRandom();
			}
			PathPoint next = null;
			float nextDot = float.MinValue;
			foreach (PathPoint link in links)
			{
				float dot = Vector3.Dot(forward, (link.transform.position - transform.position).normalized);
				if (dot > nextDot)
				{
					next = link;
					nextDot = dot;
				}
			}
			return next;
		}
	}
}

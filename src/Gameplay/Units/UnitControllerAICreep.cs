/*
 * Steers a creep along a chain of path points, checking once per second whether it is near the
 * current point before taking the next. When the chain ends, it steers in a circle forever.
 * Joining a crowd disables it through UnitController.
 */
using System.Collections;
using UnityEngine;
using Dordevel.Helpers;
using Dordevel.Helpers.Singletons;
using Gameplay.Paths;

namespace Gameplay.Units {
	public class UnitControllerAICreep : UnitController {
		UnitView view;
		float lastVisibleTime;

		PathPoint pathPoint;

		bool IsAsleep => lastVisibleTime + 5 < Time.timeSinceLevelLoad;

		public void Init(PathPoint startPoint) {
			Unit.Body.rotation = Random.Range(-180, 180);
			Unit.Position = startPoint.transform.position;
			pathPoint = startPoint;
		}

		void OnEnable() {
			view = GetComponentInChildren<UnitView>();
			StartCoroutine(MoveByPathRoutine());
		}

		IEnumerator MoveByPathRoutine() {
			// Without an Init start point, a point is requested from PathsController for the
			// current position.
			if (pathPoint == null && PathsController.IsInstanced) {
				pathPoint = PathsController.Instance.GetPathPoint(transform.position);
			}
			while (pathPoint) {
				Unit.Pursuit(pathPoint.transform, false);

				yield return WaitFor.Second;
				if (pathPoint) {
					// 100 * 0.5 is a squared distance of 50, so the creep advances within about
					// 7.07 units of the point.
					if ((pathPoint.transform.position - transform.position).sqrMagnitude < 100 * 0.5f) {
						// Random.value exceeds 0.618034 about 38% of the time, which sets the
						// second argument for choosing the next point.
						pathPoint = pathPoint.GetNext(Unit.Forward, Random.value > 0.618034f);
						yield return null;
					}
				}
			}

			yield return StartCoroutine(MoveByCircleRoutine());
		}

		IEnumerator MoveByCircleRoutine() {
			float phase = Random.Range(-Mathf.PI, Mathf.PI);
			while (true) {
				// The heading rotates at one radian per second of game time, starting from a
				// random phase so creeps are not synchronized.
				float angle = phase + Time.time;
				Unit.MoveDirection = new UnityEngine.Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
				yield return WaitFor.FixedUpdate;
			}
		}
	}
}

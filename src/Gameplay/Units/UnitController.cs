/*
 * Base for unit controllers: it caches the Unit, and once a non-master unit joins a crowd that has
 * a master, it pursues that master with speed-up and disables itself and its coroutines.
 */
using UnityEngine;

namespace Gameplay.Units {
	[RequireComponent(typeof(Unit))]
	public class UnitController : MonoBehaviour {
		protected CrowdController.Crowd UnitCrowdInitial { get; private set; }
		protected Unit Unit { get; private set; }

		protected virtual void Awake() {
			Unit = GetComponent<Unit>();
			Unit.OnCrowdChanged.AddListener(OnCrowdChanged);
		}

		void OnCrowdChanged(CrowdController.Crowd crowd) {
			if (!Unit.IsMaster) {
				if (crowd?.Master) {
					Unit.Pursuit(crowd.Master.transform, true);
					this.StopAllCoroutines();
					this.enabled = false;
				}
			}
		}
	}
}

/*
 * Moves a 2D physics body toward a heading or a pursued transform, and resolves trigger contacts
 * between units of different crowds. FixedUpdate eases the body's velocity toward MoveDirection
 * times MoveSpeed, adds impulses queued by Move, and turns the body toward its travel direction.
 * Trigger contacts go through Interact. A unit with no crowd is recruited into a crowd that is not
 * full. An enemy contact picks the closest non-master pair, shows a projectile and schedules a
 * delayed kill, limited by hitPeriod. Crowd changes and enable state are broadcast through
 * OnCrowdChanged and OnEnabled.
 */
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gameplay.Paths;

namespace Gameplay.Units {
	[RequireComponent(typeof(Rigidbody2D))]
	public class Unit : MonoBehaviour {
		

		#region Properties

		[SerializeField, Range(1, 30)]
		 float dampRatio = 10;
		[SerializeField, Range(1, 20)]
		 float _moveSpeed = 5;
		[SerializeField, Range(0.01f, 5)]
		 float hitPeriod = 0.5f;

		public readonly UnityEngine.Events.UnityEvent<CrowdController.Crowd> OnCrowdChanged =
			new UnityEventConcrete<CrowdController.Crowd>();
		public readonly UnityEngine.Events.UnityEvent<bool> OnEnabled = new UnityEventBool();

		/// <summary>
		/// Crowd members read the master's stored speed, so a whole crowd moves at one pace; the
		/// setter only changes this unit's own value.
		/// </summary>
		public float MoveSpeed {
			get {
				if (Crowd != null) {
					return Crowd.Master._moveSpeed;
				}

				return _moveSpeed;
			}
			set { _moveSpeed = value; }
		}
		public float HitPeriod { get => hitPeriod; set => hitPeriod = value; }
		public UnityEngine.Vector3 Forward => transform.right;
		public UnityEngine.Vector2 MoveDirection {
			get => moveDirection;
			set {
				// Near-zero vectors are ignored, so the previous heading is kept instead of
				// normalizing to a zero or NaN direction.
				if (value.sqrMagnitude > 1e-6f) {
					moveDirection = value.normalized;
				}
			}
		}
		public UnityEngine.Transform MoveTarget { get; private set; }
		public UnityEngine.Rigidbody2D Body { get; private set; }
		public UnityEngine.CircleCollider2D Area => colliders[triggerIndex];
		public CrowdController.Crowd Crowd {
			get => _crowd; 
			// The event fires on every assignment, including a null or unchanged crowd.
			set => OnCrowdChanged.Invoke(_crowd = value);
		}
		public int CrowdSize => Crowd != null ? Crowd.Count : 0;
		public bool IsMaster => Crowd?.Master == this;
		public PlayersController.Player Player => _crowd?.Player;
		public bool HasArea => triggerIndex >= 0;

		public CrowdController.Crowd LastOpponentCrowd {
			get {
				// Yields the crowd recorded by Interact for one second of fixed time, then null
				// until the next enemy contact.
				if (lastOpponentCrowdSetTime + 1 > Time.fixedTime) {
					return lastOpponentCrowd;
				}

				return null;
			}
			private set {
				lastOpponentCrowd = value;
				lastOpponentCrowdSetTime = Time.fixedTime;
			}
		}

		public UnityEngine.Vector2 Position {
			get => Body.position;
			set => transform.position = value;
		}

		UnityEngine.Vector2 accumulatedVelocity;
		UnityEngine.Vector2 moveDirection;
		CrowdController.Crowd _crowd;
		bool pursuitSpeedUp;
		CrowdController.Crowd lastOpponentCrowd;
		float lastOpponentCrowdSetTime;

		#endregion
		#region Public methods

		/// <summary>
		/// Impulses sum until the next FixedUpdate, which adds them to the velocity once and clears
		/// them.
		/// </summary>
		public void Move(UnityEngine.Vector2 velocity) {
			accumulatedVelocity += velocity;
		}

		public void Pursuit(UnityEngine.Transform target, bool speedUp) {
			MoveTarget = target;
			pursuitSpeedUp = speedUp;
		}

		#endregion
		#region Unity events

		UnityEngine.CircleCollider2D[] colliders;
		int triggerIndex = -1;

		protected void Awake() {
			Body = GetComponent<Rigidbody2D>();
			colliders = GetComponents<UnityEngine.CircleCollider2D>();
			// Area is the first trigger collider found; with none, triggerIndex stays -1 and
			// HasArea is false, so Area is read only after checking HasArea.
			for (int i = 0; i < colliders.Length; i++) {
				if (colliders[i].isTrigger) {
					triggerIndex = i;
					break;
				}
			}
		}

		void OnEnable() {
			for (int i = 0; i < colliders.Length; i++) {
				colliders[i].enabled = true;
			}
			OnEnabled.Invoke(true);
		}

		void OnDisable() {
			for (int i = 0; i < colliders.Length; i++) {
				colliders[i].enabled = false;
			}
			OnEnabled.Invoke(false);
		}
		
		void OnDestroy() {
			Crowd?.Remove(this);
		}

		void FixedUpdate() {
			UnityEngine.Vector2 velocity = Body.velocity;
			float targetSpeed = MoveSpeed;
			// Pursuit overrides MoveDirection each step; with speed-up the target speed is twice
			// the distance, e.g. 3 units away gives 6.
			if (MoveTarget) {
				var delta = (UnityEngine.Vector2)MoveTarget.position - Body.position;
				if (pursuitSpeedUp) {
					targetSpeed = delta.magnitude * 2;
				}
				MoveDirection = delta;
			}

			var targetVelocity = MoveDirection * targetSpeed;
			// Closes a fraction of the gap each step: with dampRatio 10 and deltaTime 0.02, a
			// velocity of 0 toward a target of 5 becomes 1.
			velocity += (targetVelocity - velocity) * Time.deltaTime * dampRatio + accumulatedVelocity;
			accumulatedVelocity.x = accumulatedVelocity.y = 0;
			var angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg;
			Body.velocity = velocity;
			// Turn rate scales with the signed angle gap: 30 degrees off with dampRatio 10 gives
			// 300 degrees per second.
			Body.angularVelocity = Mathf.DeltaAngle(Body.rotation, angle) * dampRatio;
		}

		void OnTriggerEnter2D(UnityEngine.Collider2D collider) {
			Interact(collider.GetComponent<Unit>());
		}

		void OnTriggerStay2D(UnityEngine.Collider2D collider) {
			Interact(collider.GetComponent<Unit>());
		}

		#endregion
		#region Interaction

		float nextHitTime = -1;

		void Interact(Unit other) {
			if (other == null) {
				return;
			}

			if (Crowd == null || Crowd == other.Crowd) {
				return;
			}

			// A neutral unit joins only while the crowd has room; the score effect and vibration
			// happen only for the local player.
			if (other.Crowd == null) {
				if (!Crowd.IsFull) {
					if (Crowd.Player.IsLocal) {
						FXController.Instance.ShowScore(other.Position);
						Dordevel.SoundManager.Vibrate(Time.fixedDeltaTime);
					}
					Crowd.Add(other, false);
				}
				return;
			}

			// Recorded before the hit cooldown check, so LastOpponentCrowd stays fresh on every
			// contact.
			LastOpponentCrowd = other.Crowd;

			if (nextHitTime > Time.fixedTime) {
				return;
			}

			// A unit without a trigger never hits; one with a smaller trigger than the other's
			// hits only when the other's center lies inside its own radius.
			if (HasArea) {
				if (other.HasArea && Area.radius + 1e-6f < other.Area.radius) {
					if ((other.Position - Position).magnitude > Area.radius) {
						return;
					}
				}
			} else {
				return;
			}

			var ourMaster = Crowd.Master;
			var opponentMaster = other.Crowd.Master;
			var opponentCenter = opponentMaster.Position;
			var center = ourMaster.Position;
			Unit closestKiller = null;
			Unit closestVictim = null;
			float closestSquareDistance = float.MaxValue;
			// The killer is our non-master unit nearest the enemy master, and the victim is their
			// non-master unit nearest our master; masters are used only when a crowd has no other
			// members.
			foreach (var unit in Crowd.Units) {
				if (unit == ourMaster) {
					continue;
				}
				var delta = unit.Position - opponentCenter;
				var sqDistance = delta.sqrMagnitude;
				if (sqDistance < closestSquareDistance) {
					closestKiller = unit;
					closestSquareDistance = sqDistance;
				}
			}

			closestSquareDistance = float.MaxValue;
			foreach (var unit in other.Crowd.Units) {
				if (unit == opponentMaster) {
					continue;
				}
				var delta = unit.Position - center;
				var sqDistance = delta.sqrMagnitude;
				if (sqDistance < closestSquareDistance) {
					closestVictim = unit;
					closestSquareDistance = sqDistance;
				}
			}
			
			if (closestKiller == null) {
				closestKiller = ourMaster;
			}
			if (closestVictim == null) {
				closestVictim = opponentMaster;
			}
			FXController.Instance.Projectile(closestKiller.Position, closestVictim.transform);

			StartCoroutine(KillDelayedRoutine(closestVictim));
			// Blocks further hits from this unit until hitPeriod has passed, roughly when the
			// scheduled kill lands.
			nextHitTime = Time.fixedTime + hitPeriod;
		}

		IEnumerator KillDelayedRoutine(Unit victim) {
			// Waits about hitPeriod less one fixed step, then aligns with FixedUpdate so the kill
			// happens in a physics step; the victim may have been destroyed or left its crowd
			// meanwhile.
			if ((hitPeriod - Time.fixedDeltaTime) > 0) {
				yield return new WaitForSeconds(hitPeriod - Time.fixedDeltaTime);
			}
			yield return WaitFor.FixedUpdate;
			if (victim==null || victim.Crowd == null) {
				yield break;
			}
			if (Crowd != null && Crowd.Player.IsLocal) {
				// Killing a master is logged as a kill and gives a full one-second vibration;
				// other victims vibrate for hitPeriod.
				if (victim.IsMaster) {
					Data.PlayerStatistics.Instance.Log(Data.PlayerStatistics.ParamType.Kill, 1, victim);
					Dordevel.SoundManager.Vibrate(1);
				} else {
					Dordevel.SoundManager.Vibrate(hitPeriod);
				}
			}
			FXController.Instance.Explode(victim.Position, float.NaN);
			UnitsController.Instance.Kill(victim);
		}

		#endregion
	}
}

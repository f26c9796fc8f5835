/*
 * A singleton circular zone that closes in after gameplay starts. Over a fixed number of
 * iterations it shrinks from the initial to the final radius, drifts its centre toward a random
 * point, and lowers the units controller's unit limit. Alongside this, a second coroutine kills
 * units outside the radius every fixed step. Both coroutines live only while the component is
 * enabled. The Radius setter keeps the view scale and the particle shape in step with the logical
 * radius.
 */
using System.Collections;
using System.Collections.Generic;
using Gameplay.Units;
using UnityEngine;
using UnityEngine.Events;
using Dordevel.Helpers;
using Dordevel.Helpers.Events;
using Dordevel.Helpers.Singletons;

namespace Gameplay.Apocalypses
{
    public class Zone : SingletonBehaviour<Zone>
    {
        [SerializeField] private Transform view;
        [SerializeField] private ParticleSystem particles;
        [SerializeField, Range(0f, 250f)] private float radiusInitial = 200f;
        [SerializeField, Range(0f, 250f)] private float radiusFinal = 50f;
        [SerializeField, Range(0f, 1f)] private float creepsDensityFinal = 0.618034f;
        [SerializeField, Range(0f, 1f)] private float particlesRadiusThicknessInitial = 0.381966f;
        [SerializeField, Range(0f, 1f)] private float particlesRadiusThicknessFinal = 0.618034f;
        [SerializeField, Range(0.2f, 50f)] private float killsPerSecond = 10f;
        [SerializeField, Range(10f, 300f)] private float duration = 90f;
        [SerializeField, Range(1, 100)] private int iterationsCount = 10;
        /// <summary>
        /// This is the share of each iteration spent still. With the defaults, 90 s over 10
        /// iterations gives 9 s each: about 5.56 s idle, then about 3.44 s of shrinking and moving.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float idleRatio = 0.618034f;
        public UnityEvent<float> OnIteration = new UnityEventFloat();
        private float _radius;
        protected override bool Destroyable => true;
        private float IterationDuration => duration / iterationsCount;
        private float IterationIdleDuration => IterationDuration * idleRatio;
        private float IterationChangeDuration => IterationDuration * (1 - idleRatio);

        public float Radius
        {
            get => _radius;
            private set
            {
                _radius = value;
                if (view)
                {
                    var scale = view.localScale;
                    scale.x = scale.z = value;
                    view.localScale = scale;
                }

                if (particles)
                {
                    var shape = particles.shape;
                    // The ratio is 0 at the initial radius and 1 at the final one, so the shell
                    // thickness follows the shrink. Dividing by (1 - thickness) puts the inner
                    // edge of the emitting shell at the logical radius. For example, radius 200
                    // with thickness 0.382 gives a shape radius of about 323.6, whose inner edge
                    // is 200.
                    var ratio = (value - radiusInitial) / (radiusFinal - radiusInitial);
                    shape.radiusThickness =
                        Mathf.LerpUnclamped(particlesRadiusThicknessInitial, particlesRadiusThicknessFinal, ratio);
                    shape.radius = value / (1 - shape.radiusThickness);
                }
            }
        }

        private float RadiusSqr => _radius * _radius;

        private void OnValidate() => Radius = radiusInitial;

        private void Start()
        {
            // OnEnable has already started both coroutines by this point. Disabling here triggers
            // OnDisable, which stops them until OnStarted re-enables the component.
            enabled = false;
            Radius = radiusInitial;
            GameplayController.Instance.OnStarted.AddListener(() => { enabled = true; });
        }

        private void OnEnable()
        {
            StartCoroutine(KillRoutine());
            StartCoroutine(PositionRoutine());
        }

        private void OnDisable() => StopAllCoroutines();

        private bool CheckAndKill() => true;

        /// <summary>
        /// Walks the unit list cyclically, checking one slice per fixed step. Units inside the
        /// radius and masters of crowds larger than one are spared. killsLimit counts elapsed
        /// 1/killsPerSecond slots. When it advances, the impacted set is cleared, so each crowd
        /// loses at most one unit per slot (at 10 per second, one per 0.1 s). Units without a crowd
        /// are not throttled.
        /// </summary>
        private IEnumerator KillRoutine()
        {
            var fx = FXController.Instance;
            var units = UnitsController.Instance;
            var impactedCrowds = new HashSet<CrowdController.Crowd>();
            var wait = new WaitForSeconds(1f / killsPerSecond);
            var killCheckIndex = 0;
            var killsLimit = 0;
            var startTime = Time.fixedTime;
            while (true)
            {
                var impactedCrowdsResetIndex = killsLimit;
                killsLimit = (int) ((Time.fixedTime - startTime) * killsPerSecond);
                if (impactedCrowdsResetIndex != killsLimit) impactedCrowds.Clear();
                // At a fixed step of 0.02 s, 1000 units give 100 checks per step, a full sweep
                // every 10 steps. With no units the count is 0 and the modulo below never runs.
                var checkCount = Mathf.RoundToInt(units.Units.Count * Time.fixedDeltaTime * 5);
                for (var i = 0; i < checkCount; i++)
                {
                    killCheckIndex = (killCheckIndex + 1) % units.Units.Count;
                    var unit = units.Units[killCheckIndex];
                    if ((unit.Position - (Vector2) transform.position).sqrMagnitude < RadiusSqr)
                        continue;
                    if (unit.IsMaster && unit.CrowdSize > 1) continue;
                    if (impactedCrowds.Contains(unit.Crowd)) continue;
                    if (unit.Crowd != null) impactedCrowds.Add(unit.Crowd);
                    fx.Explode(unit.Position);
                    units.Kill(unit);
                }

                yield return WaitFor.FixedUpdate;
            }
        }

        private IEnumerator PositionRoutine()
        {
            yield return WaitFor.FixedUpdate;
            var units = UnitsController.Instance;
            var waitForIdle =
                IterationIdleDuration > 1e-6 ? (YieldInstruction) new WaitForSeconds(IterationIdleDuration) : WaitFor.FixedUpdate;
            var unitsCountInitial = units.UnitsCountLimit;
            // For example, a limit of 400 with density 0.618 and radii 200 to 50 gives (int)(400 *
            // 0.618 * 0.25) = 61. The final centre lies within Radius - radiusFinal of the start,
            // keeping the final circle inside the initial one.
            var unitsCountFinal = (int) (unitsCountInitial * creepsDensityFinal * radiusFinal / radiusInitial);
            var positionInitial = transform.position;
            var positionFinal = transform.position + (Vector3) Random.insideUnitCircle * (Radius - radiusFinal);
            for (var i = 0; i < iterationsCount; i++)
            {
                // Progress runs from 1/n to exactly 1, so the first iteration already shrinks and
                // the last ends on the final radius, position and unit limit.
                var t = (i + 1f) / iterationsCount;
                OnIteration.Invoke(t);
                var radiusPrev = Radius;
                var radiusNext = Mathf.Lerp(radiusInitial, radiusFinal, t);
                var positionPrev = transform.position;
                var positionNext = Vector3.Lerp(positionInitial, positionFinal, t) +
                                   (Vector3) Random.insideUnitCircle * (radiusNext - radiusPrev) * 0.2f;
                units.UnitsCountLimit = (int) Mathf.Lerp(unitsCountInitial, unitsCountFinal, t);
                if (IterationChangeDuration > 1e-6)
                {
                    var timeRatio = 1 / IterationChangeDuration;
                    // t1 advances by the fraction of the change time that one fixed step covers,
                    // and SmoothStep eases the start and end of each move. The assignments after
                    // the loop snap to the exact targets. When the change time is near zero the
                    // zone jumps straight to them.
                    for (var t1 = 0f; t1 < 1f; t1 += Time.fixedDeltaTime * timeRatio)
                    {
                        var st = Mathf.SmoothStep(0f, 1f, t1);
                        Radius = Mathf.Lerp(radiusPrev, radiusNext, st);
                        transform.position = Vector3.Lerp(positionPrev, positionNext, st);
                        yield return WaitFor.FixedUpdate;
                    }
                }

                Radius = radiusNext;
                transform.position = positionNext;

                yield return waitForIdle;
            }
        }
    }
}

/*
 * Plays the gameplay's visual effects from particle systems and prefabs: score pops, explosions
 * with an optional physics push, homing projectiles, flashes, damage-up particles and speed
 * trails. Explode, Projectile and Flash first check that the point lies within the main camera's
 * view plus a 10% margin, and skip off-screen events. OnEnable prepares the explosion systems and
 * the projectile buffer. Update then steers live projectiles each frame toward the transforms they
 * were fired at, matched through an id stored in each particle's custom data.
 */
using System.Collections.Generic;
using PathCreation;
using UnityEngine;
using Dordevel;
using Dordevel.Helpers.Singletons;

namespace Gameplay
{
    public class FXController : SingletonBehaviour<FXController>
    {
	    //====================================================================
	    //
	    //====================================================================
	    private Camera _camera;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("Score")]
	    [SerializeField] private ParticleSystem scoreParticles;
	    [SerializeField] private float scoreParticleZ;
	    /// <summary>
	    /// Reused emit settings; each call changes only the position.
	    /// </summary>
	    private ParticleSystem.EmitParams scoreParticleParams;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("Explosion")]
	    [SerializeField] private ParticleSystem explosionParticlesRoot;
	    /// <summary>
	    /// Every particle system under the explosion root, the root included, collected in
	    /// OnEnable.
	    /// </summary>
	    private ParticleSystem[] explosionParticlesAll;
	    private ParticleSystem.EmitParams explosionParams;
	    [SerializeField] private float explosionZ;
	    /// <summary>
	    /// A fixed 16-slot buffer for the non-allocating overlap query, so colliders beyond the
	    /// sixteenth are not pushed.
	    /// </summary>
	    private readonly Collider2D[] explosionBuffer = new Collider2D[16];
	    private int explosionBufferSize;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("Projectile")]
	    [SerializeField] private ParticleSystem projectiles;
	    [SerializeField] private float projectileParticleZ;
	    private ParticleSystem.EmitParams projectileParams;
	    /// <summary>
	    /// Custom1 data of the live particles. Its x holds the id that maps to a target in
	    /// projectileTargets, and 0 means not yet tagged.
	    /// </summary>
	    private readonly List<Vector4> projectileCustomData = new List<Vector4>();
	    private int projectilesCount;
	    private ParticleSystem.Particle[] projectileParticles = null;
	    private readonly Dictionary<int, Transform> projectileTargets = new Dictionary<int, Transform>();
	    /// <summary>
	    /// Ids start at 1 so that 0 can mean untagged.
	    /// </summary>
	    private int projectileId = 1;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("Flash")]
	    [SerializeField] private ParticleSystem flashParticles;
	    private ParticleSystem.EmitParams flashParams;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("DamageUp")]
	    [SerializeField] private ParticleSystem damageUpParticlesPrefab;

	    //====================================================================
	    //
	    //====================================================================
	    [Header("SpeedTrail")]
	    [SerializeField] private TrailRenderer speedTrailPrefab;
	    
	    //====================================================================
	    //
	    //====================================================================
	    private const float visibleViewportOffset = 0.1f;
	    private const float visibleViewportMin = -visibleViewportOffset;
	    /// <summary>
	    /// With the 0.1 offset, viewport coordinates from -0.1 to 1.1 count as visible, a band just
	    /// beyond the screen edges.
	    /// </summary>
	    private const float visibleViewportMax = 1 + visibleViewportOffset;
	    
	    //====================================================================
	    //
	    //====================================================================
	    protected override bool Destroyable => true;

	    /// <summary>
	    /// Looks up the main camera on first use and caches it.
	    /// </summary>
	    private Camera Camera => _camera ?? (_camera = Camera.main);
	    
	    //====================================================================
	    //
	    //====================================================================
	    public void ShowScore(Vector2 position)
	    {
		    SoundManager.Play("POP_Brust_02");
		    // Places the particle at the configured depth in front of or behind the 2D scene.
		    scoreParticleParams.position = new Vector3(position.x, position.y, scoreParticleZ);
		    scoreParticles.Emit(scoreParticleParams, 1);
	    }

	    //--------------------------------------------------------------------
	    private void InitExplosion()
	    {
		    // Emission modules are switched off so these systems produce particles only through
		    // the Emit calls in Explode.
		    explosionParticlesAll = explosionParticlesRoot?.GetComponentsInChildren<ParticleSystem>();
		    for (int i = 0; i < explosionParticlesAll.Length; i++)
		    {
			    ParticleSystem.EmissionModule emission = explosionParticlesAll[i].emission;
			    emission.enabled = false;
		    }
	    }

	    //--------------------------------------------------------------------
	    public void Explode(Vector2 position2D, float positionZ = float.NaN)
	    {
		    if (!IsVisible(position2D))
		    {
			    return;
		    }
		    // NaN is the default for "no depth given" and selects explosionZ.
		    explosionParticlesRoot.transform.position = new Vector3(position2D.x, position2D.y, float.IsNaN(positionZ) ? explosionZ : positionZ);
		    for (int i = 0; i < explosionParticlesAll.Length; i++)
		    {
			    // Each system in the hierarchy emits 10 particles at the moved root.
			    explosionParticlesAll[i].Emit(10);
		    }
	    }

	    //--------------------------------------------------------------------
	    public void ExplodePhysical(Vector2 position, float radius, float power)
	    {
		    // Only colliders in the unit and unit-noclip masks are found.
		    explosionBufferSize = Physics2D.OverlapCircleNonAlloc(position, radius, explosionBuffer, Layers.UnitMask | Layers.UnitNoclipMask);
		    for (int i = 0; i < explosionBufferSize; i++)
		    {
			    Rigidbody2D body = explosionBuffer[i].attachedRigidbody;
			    if (body == null)
			    {
				    continue;
			    }
			    Vector2 difference = body.position - position;
			    float distance = difference.magnitude;
			    // A body exactly at the centre has no direction to be pushed along, so it is
			    // skipped instead of dividing by zero.
			    if (distance < 1e-6f)
			    {
				    continue;
			    }
			    // The impulse falls linearly from full power at the centre to zero at the radius;
			    // radius 2 and distance 0.5 give 0.75 of the power along the outward direction. A
			    // body with several overlapping colliders is pushed once per collider.
			    float multiplier = Mathf.Max(0, 1 - distance / radius);
			    body.AddForce(power * multiplier * difference / distance, ForceMode2D.Impulse);
		    }
	    }
	
	    //--------------------------------------------------------------------
	    private void InitProjectiles()
	    {
		    // Sized to the system's particle limit so GetParticles can return every live particle.
		    projectileParticles = new ParticleSystem.Particle[projectiles.main.maxParticles];
	    }

	    //--------------------------------------------------------------------
	    public void Projectile(Vector2 from, Transform to)
	    {
		    if (!IsVisible(from))
		    {
			    return;
		    }
		    
		    SoundManager.Play("Shoot");
		    
		    projectileParams.position = new Vector3(from.x, from.y, projectileParticleZ);
		    // The speed is chosen so the particle reaches the target's current position just as
		    // its constant start lifetime ends; 3 units with a 0.5 s lifetime gives 6 units per
		    // second.
		    projectileParams.velocity = (to.position - projectileParams.position) / projectiles.main.startLifetime.constant;
		    projectiles.Emit(projectileParams, 1);

		    projectiles.GetCustomParticleData(projectileCustomData, ParticleSystemCustomData.Custom1);
		    for (int i = 0; i < projectileCustomData.Count; i++)
		    {
			    // A zero id marks a particle that has no tag yet, normally the one just emitted.
			    // It gets the next id, and that id is mapped to the target.
			    if (projectileCustomData[i].x == 0)
			    {
				    projectileCustomData[i] = new Vector4(projectileId, 0, 0, 0);
				    projectileTargets[projectileId] = to;
				    projectileId++;
			    }
		    }
		    projectiles.SetCustomParticleData(projectileCustomData, ParticleSystemCustomData.Custom1);
	    }

	    //--------------------------------------------------------------------
	    public void UpdateProjectiles()
	    {
		    // Reads the live particles and their ids, adjusts their velocities and writes them
		    // back below.
		    projectilesCount = projectiles.GetParticles(projectileParticles);
		    projectiles.GetCustomParticleData(projectileCustomData, ParticleSystemCustomData.Custom1);
		    for (int i = 0; i < projectilesCount && i < projectileCustomData.Count; i++)
		    {
			    ParticleSystem.Particle particle = projectileParticles[i];
			    int customId = (int) projectileCustomData[i].x;
			    if (projectileTargets.TryGetValue(customId, out Transform target))
			    {
				    if (target == null)
				    {
					    // When the target has been destroyed, its mapping is dropped and the
					    // particle keeps its last velocity.
					    projectileTargets.Remove(customId);
				    }
				    else if (particle.remainingLifetime > 1e-6f)
				    {
					    // Re-aims the particle at the target's current position over its remaining
					    // life, so a moving target is still met as the particle expires; 2 units
					    // left with 0.25 s remaining gives 8 units per second. Particles with
					    // almost no life left are not touched, which avoids dividing by zero.
					    particle.velocity = (target.position - particle.position) / particle.remainingLifetime;
					    projectileParticles[i] = particle;
				    }
			    }
		    }
		    projectiles.SetParticles(projectileParticles, projectilesCount);
	    }

	    //--------------------------------------------------------------------
	    public void Flash(Vector2 position)
	    {
		    if (!IsVisible(position))
		    {
			    return;
		    }
		    flashParams.position = position;
		    flashParams.applyShapeToPosition = true;
		    // Emits, in one burst, as many particles as the system's constant rate over time,
		    // spread around the point by its shape module.
		    flashParticles.Emit(flashParams, (int)flashParticles.emission.rateOverTime.constant);
	    }
	    
	    //--------------------------------------------------------------------
	    public ParticleSystem SpawnDamageUp(Transform place, float duration)
	    {
		    ParticleSystem damageUpParticles = Instantiate(damageUpParticlesPrefab, place);
		    foreach (ParticleSystem part in damageUpParticles.GetComponentsInChildren<ParticleSystem>())
		    {
			    ParticleSystem.MainModule main = part.main;
			    // Every child system gets the given duration; CrowdController passes the perk's
			    // duration here.
			    main.duration = duration;
		    }
		    damageUpParticles.Play();
		    return damageUpParticles;
	    }

	    //--------------------------------------------------------------------
	    public TrailRenderer SpawnSpeedTrail(Transform place)
	    {
		    return Instantiate(speedTrailPrefab, place);
	    }
	    
	    //--------------------------------------------------------------------
	    public bool IsVisible(Vector3 position)
	    {
		    Vector3 viewport = Camera.WorldToViewportPoint(position);
		    // A point is visible when its viewport x and y lie strictly between -0.1 and 1.1 and z
		    // is positive, meaning in front of the camera; viewport (1.05, 0.5) still counts.
		    return visibleViewportMin < viewport.x && viewport.x < visibleViewportMax 
			    && visibleViewportMin < viewport.y && viewport.y < visibleViewportMax
			    && viewport.z > 0;
	    }

	    //--------------------------------------------------------------------
	    private void OnEnable()
	    {
		    // Runs on every enable and rebuilds the explosion list and the projectile buffer.
		    InitExplosion();
		    InitProjectiles();
	    }
	    
	    //--------------------------------------------------------------------
	    private void Update()
	    {
		    // Steers the projectiles every rendered frame.
		    UpdateProjectiles();
	    }
    }
}

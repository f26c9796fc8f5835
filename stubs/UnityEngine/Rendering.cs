// Stand-in for the Unity engine: Camera, Screen, renderers, assets, particles and Animator as plain headless stand-ins.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Camera : Behaviour
	{
		static readonly List<Camera> all = new List<Camera>();
		public float orthographicSize = 5;
		/// <summary>
		/// The aspect is fixed at 9:16 whatever the viewport, unlike Unity, which derives it from
		/// the screen or render target size.
		/// </summary>
		public float aspect => 9f / 16;
		public static Camera main
		{
			get
			{
				// The first active and enabled camera in creation order is returned, and the
				// MainCamera tag that Unity requires is not checked.
				all.RemoveAll(c => c.m_Destroyed);
				foreach (var c in all) if (c.isActiveAndEnabled) return c;
				return null;
			}
		}
		// Orthographic, looking along the camera's forward (+z unrotated): x, y in 0..1 across the view, z the distance in front.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			var l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float h = orthographicSize * 2;
			return new Vector3(l.x / (h * aspect) + 0.5f, l.y / h + 0.5f, l.z);
		}
		internal override void m_Created() => all.Add(this);
	}

	public static class Screen
	{
		public static int width => 1080;
		public static int height => 1920;
	}

	public sealed class Sprite : Object { }
	public class Material : Object { }

	public class Renderer : Component
	{
		public bool enabled = true;
		public Material material;
	}
	public sealed class TrailRenderer : Renderer { }
	public sealed class CanvasRenderer : Component { public bool cull; }

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireCube(Vector3 center, Vector3 size) { }
	}

	public enum ParticleSystemCustomData { Custom1, Custom2 }

	public sealed class ParticleSystem : Component
	{
		static readonly List<ParticleSystem> all = new List<ParticleSystem>();
		readonly List<Particle> parts = new List<Particle>();
		readonly List<Vector4>[] custom = { new List<Vector4>(), new List<Vector4>() };
		public MainModule main = new MainModule();
		public EmissionModule emission = new EmissionModule();
		public ShapeModule shape = new ShapeModule();
		/// <summary>
		/// Play does nothing and emission over time never runs, so particles appear only through
		/// Emit, whereas Unity's Play starts the system emitting at its rate.
		/// </summary>
		public void Play() { }
		public void Emit(int count) => Emit(new EmitParams(), count);
		public void Emit(EmitParams emitParams, int count)
		{
			for (int i = 0; i < count && parts.Count < main.maxParticles; i++)
			{
				float life = main.startLifetime.constant;
				// New particles start at the given or transform position with the given velocity,
				// zero by default. Start speed and the shape module are not applied, unlike Unity,
				// which uses them when the parameters don't override them.
				parts.Add(new Particle { position = emitParams.positionSet ? emitParams.position : transform.position, velocity = emitParams.velocity, startLifetime = life, remainingLifetime = life });
				custom[0].Add(default);
				custom[1].Add(default);
			}
		}
		public int GetParticles(Particle[] particles)
		{
			int n = Math.Min(particles.Length, parts.Count);
			parts.CopyTo(0, particles, 0, n);
			return n;
		}
		public void SetParticles(Particle[] particles, int size)
		{
			for (int i = 0; i < size && i < parts.Count; i++) parts[i] = particles[i];
		}
		public int GetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
		{
			customData.Clear();
			customData.AddRange(custom[(int)streamIndex]);
			return customData.Count;
		}
		public void SetCustomParticleData(List<Vector4> customData, ParticleSystemCustomData streamIndex)
		{
			var c = custom[(int)streamIndex];
			for (int i = 0; i < c.Count && i < customData.Count; i++) c[i] = customData[i];
		}

		// Particles age and move each frame and die at the end of their lifetime.
		internal static void Simulate()
		{
			all.RemoveAll(s => s.m_Destroyed);
			foreach (var s in all)
				if (s.parts.Count > 0 && s.m_GameObject.live)
					for (int i = s.parts.Count - 1; i >= 0; i--)
					{
						var p = s.parts[i];
						p.remainingLifetime -= Time.deltaTime;
						p.position += p.velocity * Time.deltaTime;
						if (p.remainingLifetime > 0) s.parts[i] = p;
						else { s.parts.RemoveAt(i); s.custom[0].RemoveAt(i); s.custom[1].RemoveAt(i); }
					}
		}
		internal override void m_Created() => all.Add(this);

		[Serializable] public class MainModule { public float duration = 5; public int maxParticles = 1000; public MinMaxCurve startLifetime = 5; }
		[Serializable] public class EmissionModule { public bool enabled = true; public MinMaxCurve rateOverTime = 10; }
		[Serializable] public class ShapeModule { public float radius = 1, radiusThickness = 1; }
		[Serializable]
		public struct MinMaxCurve
		{
			public float constant;
			public MinMaxCurve(float constant) => this.constant = constant;
			public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
		}
		public struct EmitParams
		{
			Vector3 pos;
			internal bool positionSet;
			public Vector3 position { get => pos; set { pos = value; positionSet = true; } }
			public Vector3 velocity { get; set; }
			public bool applyShapeToPosition { get; set; }
		}
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float remainingLifetime { get; set; }
			public float startLifetime { get; set; }
		}
	}

	public sealed class Animator : Behaviour
	{
		[Serializable] class Clip { public int hash; public float time; public string method; }
		List<Clip> clips = new List<Clip>();
		internal readonly Dictionary<int, float> values = new Dictionary<int, float>();

		public static int StringToHash(string name)
		{
			unchecked
			{
				int h = (int)2166136261;
				foreach (var ch in name) h = (h ^ ch) * 16777619;
				return h;
			}
		}
		public bool GetBool(int id) => values.TryGetValue(id, out var v) && v != 0;
		public void SetBool(int id, bool value)
		{
			bool was = GetBool(id);
			values[id] = value ? 1 : 0;
			if (!value || was || !isActiveAndEnabled) return;
			foreach (var c in clips)
				if (c.hash == id)
				{
					var m = c.method;
					Engine.timers.Add(new Engine.Timer { owner = this, due = Engine.Now + c.time, act = () => { if (isActiveAndEnabled && GetBool(id)) gameObject.SendMessage(m); } });
				}
		}

		// Stand-in extra: a clip event; when the bool turns true, methodName is sent to this object after time seconds.
		public void AddEvent(string boolParameter, float time, string methodName) => clips.Add(new Clip { hash = StringToHash(boolParameter), time = time, method = methodName });
	}
}

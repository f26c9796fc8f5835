// Stand-in for the Unity engine: 2D physics without collision response (bodies, circle triggers, overlap queries).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode2D { Force, Impulse }

	public sealed class Rigidbody2D : Component
	{
		internal static readonly List<Rigidbody2D> all = new List<Rigidbody2D>();
		public Vector2 velocity;
		public float angularVelocity;
		float rot;
		public Vector2 position
		{
			get => transform.position;
			set => transform.position = new Vector3(value.x, value.y, transform.position.z);
		}
		public float rotation
		{
			get => rot;
			set { rot = value; transform.rotation = Quaternion.Euler(0, 0, value); }
		}
		/// <summary>
		/// Mass is ignored here. Unity divides the force by the body's mass in both modes, while
		/// this stub adds the impulse, or the force times the fixed step, straight to the velocity.
		/// </summary>
		public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force) => velocity += mode == ForceMode2D.Impulse ? force : force * Time.fixedDeltaTime;
		internal override void m_Created() => all.Add(this);
	}

	public class Collider2D : Behaviour
	{
		internal static readonly List<Collider2D> all = new List<Collider2D>();
		public bool isTrigger;
		public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
		internal override void m_Created() => all.Add(this);
		internal bool Usable => m_Enabled && !m_Destroyed && m_GameObject.live;
	}

	public sealed class CircleCollider2D : Collider2D
	{
		public float radius = 0.5f;
		internal float WorldRadius => radius * Math.Abs(transform.lossyScale.x);
	}

	public static class Physics2D
	{
		struct Shape { public Collider2D c; public Rigidbody2D body; public float x, y, r; }
		static readonly int[] ignored = new int[32];
		static Dictionary<long, (Collider2D, Collider2D)> prev = new Dictionary<long, (Collider2D, Collider2D)>(), cur = new Dictionary<long, (Collider2D, Collider2D)>();
		static readonly List<Shape> shapes = new List<Shape>();

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			ignored[layer1] |= 1 << layer2;
			ignored[layer2] |= 1 << layer1;
		}

		/// <summary>
		/// The default mask here is -1, every layer, while Unity's default is its standard raycast
		/// layers, which leave out Ignore Raycast. Only circle colliders are tested.
		/// </summary>
		public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = -1)
		{
			int n = 0;
			foreach (var c in Collider2D.all)
				if (n < results.Length && c is CircleCollider2D cc && c.Usable && (layerMask & 1 << c.m_GameObject.layer) != 0)
				{
					var r = cc.WorldRadius + radius;
					if (((Vector2)c.transform.position - point).sqrMagnitude < r * r) results[n++] = c;
				}
			return n;
		}

		internal static void Clear() { prev.Clear(); cur.Clear(); }

		// One fixed step: move the bodies, then find circle overlaps on a uniform grid and send the trigger messages.
		internal static void Step()
		{
			float dt = Time.fixedDeltaTime;
			Rigidbody2D.all.RemoveAll(b => b.m_Destroyed);
			foreach (var b in Rigidbody2D.all)
				if (b.m_GameObject.live)
				{
					// Bodies move only by their own velocity, with no gravity or drag applied,
					// unlike Unity's dynamic bodies.
					if (b.velocity.x != 0 || b.velocity.y != 0) b.position += b.velocity * dt;
					if (b.angularVelocity != 0) b.rotation += b.angularVelocity * dt;
				}

			Collider2D.all.RemoveAll(c => c.m_Destroyed);
			shapes.Clear();
			float sum = 0;
			foreach (var c in Collider2D.all)
				if (c is CircleCollider2D cc && c.Usable)
				{
					var p = c.transform.position;
					var s = new Shape { c = c, body = c.attachedRigidbody, x = p.x, y = p.y, r = cc.WorldRadius };
					shapes.Add(s);
					sum += s.r;
				}
			cur.Clear();
			if (shapes.Count > 1)
			{
				float cell = Math.Max(0.01f, 4 * sum / shapes.Count);
				var grid = new Dictionary<long, List<int>>();
				var big = new List<int>();
				for (int i = 0; i < shapes.Count; i++)
				{
					var a = shapes[i];
					if (a.r > cell) { big.Add(i); continue; }
					for (long x = Cell(a.x - a.r, cell); x <= Cell(a.x + a.r, cell); x++)
						for (long y = Cell(a.y - a.r, cell); y <= Cell(a.y + a.r, cell); y++)
						{
							var k = x << 32 ^ (uint)y;
							if (!grid.TryGetValue(k, out var l)) grid[k] = l = new List<int>();
							l.Add(i);
						}
				}
				foreach (var kv in grid)
				{
					var l = kv.Value;
					for (int i = 0; i < l.Count; i++)
						for (int j = i + 1; j < l.Count; j++)
						{
							Shape a = shapes[l[i]], b = shapes[l[j]];
							// A pair is tested only in the cell holding the low corner of the boxes' overlap.
							if ((Cell(Math.Max(a.x - a.r, b.x - b.r), cell) << 32 ^ (uint)Cell(Math.Max(a.y - a.r, b.y - b.r), cell)) == kv.Key) Test(a, b);
						}
				}
				foreach (var i in big)
					for (int j = 0; j < shapes.Count; j++)
						if (j != i && (shapes[j].r <= cell || j > i)) Test(shapes[i], shapes[j]);
			}
			// Only pairs overlapping in this step get messages, so a pair that stops touching gets
			// nothing, where Unity would send a trigger exit message.
			foreach (var kv in cur)
			{
				var m = prev.ContainsKey(kv.Key) ? 4 : 3;
				Send(kv.Value.Item1, kv.Value.Item2, m);
				Send(kv.Value.Item2, kv.Value.Item1, m);
			}
			(prev, cur) = (cur, prev);
		}

		static long Cell(float v, float cell) => (long)Math.Floor(v / cell);

		static void Test(Shape a, Shape b)
		{
			// Pairs where neither collider is a trigger are dropped, so solid contacts never
			// produce the collision messages Unity would send.
			if (!a.c.isTrigger && !b.c.isTrigger || ReferenceEquals(a.c.m_GameObject, b.c.m_GameObject)) return;
			if (a.body is null && b.body is null || ReferenceEquals(a.body, b.body)) return;
			if ((ignored[a.c.m_GameObject.layer] & 1 << b.c.m_GameObject.layer) != 0) return;
			float dx = a.x - b.x, dy = a.y - b.y, r = a.r + b.r;
			if (dx * dx + dy * dy >= r * r) return;
			var (p, q) = a.c.m_InstanceID < b.c.m_InstanceID ? (a.c, b.c) : (b.c, a.c);
			// The key is mixed by an odd multiplier, so its hash spreads.
			cur[unchecked(((long)p.m_InstanceID << 32 | (uint)q.m_InstanceID) * -7046029254386353131L)] = (p, q);
		}

		static void Send(Collider2D to, Collider2D other, int message)
		{
			if (!to.m_GameObject.live || to.m_Destroyed) return;
			var comps = to.m_GameObject.comps;
			for (int i = 0; i < comps.Count; i++)
				if (comps[i] is MonoBehaviour b) Engine.Call(b, Engine.Hot(b)[message], other);
		}
	}
}

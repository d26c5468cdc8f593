// Stand-in for the Unity engine's Physics, Rigidbody, RaycastHit and ForceMode, with the per-frame step (no contact solving).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force, Impulse, VelocityChange }

	public struct RaycastHit
	{
		public Vector3 point, normal;
		public float distance;
		public Collider collider;
	}

	public class Rigidbody : Component
	{
		internal static readonly List<Rigidbody> All = new List<Rigidbody>();

		public Vector3 velocity;
		public bool useGravity = true, isKinematic, detectCollisions = true;
		Vector3 _acceleration;

		public Rigidbody() { All.Add(this); }

		public Vector3 position { get { return transform.position; } set { transform.position = value; } }

		// The mass is Unity's default of 1, so a force is an acceleration and an impulse a change of velocity
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (mode == ForceMode.Force) _acceleration += force;
			else velocity += force;
		}

		// Pushes away from the position, fading to nothing at the radius (full force for a radius of 0)
		public void AddExplosionForce(float force, Vector3 position, float radius)
		{
			Vector3 d = transform.position - position;
			float dist = d.magnitude;
			if (radius > 0f && dist > radius) return;
			float scale = radius > 0f ? 1f - dist / radius : 1f;
			AddForce((dist > 0f ? d / dist : Vector3.up) * force * scale);
		}

		internal void Step(float dt)
		{
			if (!isKinematic)
			{
				if (useGravity) velocity += Physics.gravity * dt;
				velocity += _acceleration * dt;
				transform.position += velocity * dt;
			}
			else velocity = Vector3.zero; // a kinematic body keeps no velocity of its own
			_acceleration = Vector3.zero;
		}
	}

	public static class Physics
	{
		public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

		static bool Hits(Collider c, int mask) { return c.Live && (mask & (1 << c.gameObject.layer)) != 0; }

		// The layer collision matrix (the project's physics settings): pairs of layers that send no trigger messages
		static readonly HashSet<int> _ignored = new HashSet<int>();
		static int Pair(int layer1, int layer2) { return System.Math.Min(layer1, layer2) * 32 + System.Math.Max(layer1, layer2); }
		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
		{
			if (ignore) _ignored.Add(Pair(layer1, layer2)); else _ignored.Remove(Pair(layer1, layer2));
		}
		internal static bool Ignored(int layer1, int layer2) { return _ignored.Contains(Pair(layer1, layer2)); }

		public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
		{
			RaycastHit hit;
			return Raycast(origin, direction, out hit, distance, layerMask);
		}

		// The nearest hit among enabled colliders of the mask's layers, triggers included as in Unity 4
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance, int layerMask)
		{
			direction = direction.normalized;
			hitInfo = new RaycastHit();
			bool found = false;
			foreach (Collider c in Collider.All)
			{
				if (!Hits(c, layerMask)) continue;
				Vector3 n;
				float d = c.Cast(origin, direction, out n);
				if (d < 0f || d > distance || (found && d >= hitInfo.distance)) continue;
				hitInfo = new RaycastHit { point = origin + direction * d, normal = n, distance = d, collider = c };
				found = true;
			}
			return found;
		}

		// Colliders whose world bounds come within the radius of the position
		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask)
		{
			List<Collider> found = new List<Collider>();
			foreach (Collider c in Collider.All)
			{
				if (!Hits(c, layerMask)) continue;
				Bounds b = c.bounds;
				if ((Vector3.Max(b.min, Vector3.Min(position, b.max)) - position).sqrMagnitude <= radius * radius) found.Add(c);
			}
			return found.ToArray();
		}
	}

	internal static class PhysicsWorld
	{
		static HashSet<(Collider, Collider)> _touching = new HashSet<(Collider, Collider)>();

		internal static void Step(float dt)
		{
			Rigidbody.All.RemoveAll(r => r == null);
			foreach (Rigidbody r in Rigidbody.All) if (r.gameObject.activeInHierarchy) r.Step(dt);

			Collider.All.RemoveAll(c => c == null);
			List<Collider> live = new List<Collider>();
			List<Rigidbody> bodies = new List<Rigidbody>();
			foreach (Collider c in Collider.All)
			{
				if (!c.Live) continue;
				Rigidbody r = c.attachedRigidbody;
				if (r != null && !r.detectCollisions) continue;
				live.Add(c);
				bodies.Add(r);
			}

			HashSet<(Collider, Collider)> now = new HashSet<(Collider, Collider)>();
			if (bodies.Exists(r => r != null))
			{
				Bounds[] bounds = live.ConvertAll(c => c.bounds).ToArray();
				for (int i = 0; i < live.Count; i++)
				{
					if (bodies[i] == null) continue;
					for (int j = 0; j < live.Count; j++)
					{
						if (j == i || (bodies[j] != null && j < i) || bodies[j] == bodies[i]) continue;
						if ((live[i].isTrigger || live[j].isTrigger) && !Physics.Ignored(live[i].gameObject.layer, live[j].gameObject.layer) && bounds[i].Intersects(bounds[j])) now.Add((live[i], live[j]));
					}
				}
			}

			List<(Collider, Collider)> entered = new List<(Collider, Collider)>(), exited = new List<(Collider, Collider)>();
			foreach (var p in now) if (!Has(_touching, p)) entered.Add(p);
			foreach (var p in _touching) if (!Has(now, p) && p.Item1.Live && p.Item2.Live) exited.Add(p);
			_touching = now;
			foreach (var p in entered) Send("OnTriggerEnter", p);
			foreach (var p in exited) Send("OnTriggerExit", p);
		}

		static bool Has(HashSet<(Collider, Collider)> set, (Collider, Collider) p) { return set.Contains(p) || set.Contains((p.Item2, p.Item1)); }

		static void Send(string message, (Collider, Collider) pair)
		{
			Tell(pair.Item1, message, pair.Item2);
			Tell(pair.Item2, message, pair.Item1);
		}

		// To the collider's object and, when it sits elsewhere, to its rigidbody's object, as Unity does
		static void Tell(Collider c, string message, Collider other)
		{
			if (c == null || other == null) return;
			GameObject go = c.gameObject;
			Rigidbody r = c.attachedRigidbody;
			go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
			if (r != null && r.gameObject != go) r.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
		}
	}
}

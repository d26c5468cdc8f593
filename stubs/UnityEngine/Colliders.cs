// Stand-in for the Unity engine's Collider, BoxCollider, SphereCollider, MeshCollider, Mesh and MeshFilter.
using System.Collections.Generic;

namespace UnityEngine
{
	public abstract class Collider : Component
	{
		internal static readonly List<Collider> All = new List<Collider>();

		public bool enabled = true;
		public bool isTrigger;

		protected Collider() { All.Add(this); }

		internal bool Live { get { return this != null && enabled && gameObject.activeInHierarchy; } }

		public Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent)
				{
					Rigidbody r = t.GetComponent<Rigidbody>();
					if (r != null) return r;
				}
				return null;
			}
		}

		public abstract Bounds bounds { get; }

		// Distance along the unit direction to the first surface the ray enters, or -1
		internal abstract float Cast(Vector3 origin, Vector3 dir, out Vector3 normal);

		// World bounds of the local box with centre c and half size e
		internal Bounds BoundsOf(Vector3 c, Vector3 e)
		{
			Bounds b = new Bounds();
			for (int i = 0; i < 8; i++)
			{
				Vector3 w = transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
				if (i == 0) b = new Bounds(w, Vector3.zero); else b.Encapsulate(w);
			}
			return b;
		}

		// The ray in the transform's local space; its distances stay those of the world ray
		internal void ToLocal(Vector3 origin, Vector3 dir, out Vector3 o, out Vector3 d)
		{
			o = transform.InverseTransformPoint(origin);
			d = transform.InverseTransformPoint(origin + dir) - o;
		}

		internal Vector3 NormalToWorld(Vector3 n)
		{
			Vector3 s = transform.lossyScale;
			return transform.TransformDirection(new Vector3(n.x / s.x, n.y / s.y, n.z / s.z)).normalized;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;

		public override Bounds bounds { get { return BoundsOf(center, size * 0.5f); } }

		internal override float Cast(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			Vector3 o, d, lo = center - size * 0.5f, hi = center + size * 0.5f;
			ToLocal(origin, dir, out o, out d);
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			normal = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-12f)
				{
					if (o[i] < lo[i] || o[i] > hi[i]) return -1f;
					continue;
				}
				float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
				if (t1 > t2) { float s = t1; t1 = t2; t2 = s; }
				if (t1 > tmin) { tmin = t1; axis = i; }
				if (t2 < tmax) tmax = t2;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f) return -1f;
			Vector3 n = Vector3.zero;
			n[axis] = d[axis] > 0f ? -1f : 1f;
			normal = NormalToWorld(n);
			return tmin;
		}
	}

	public class SphereCollider : Collider
	{
		public float radius = 0.5f;

		float WorldRadius { get { Vector3 s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z))); } }

		/// <summary>
		/// The box is centred on the object's position because this stub's sphere has no centre
		/// offset, unlike Unity's SphereCollider, whose center property shifts it.
		/// </summary>
		public override Bounds bounds { get { return new Bounds(transform.position, Vector3.one * (2f * WorldRadius)); } }

		internal override float Cast(Vector3 o, Vector3 d, out Vector3 normal)
		{
			float r = WorldRadius;
			Vector3 c = transform.position, m = o - c;
			float b = Vector3.Dot(m, d), cc = m.sqrMagnitude - r * r, a = d.sqrMagnitude;
			float disc = b * b - a * cc;
			normal = Vector3.zero;
			if (cc <= 0f || b > 0f || disc < 0f) return -1f;
			float t = (-b - Mathf.Sqrt(disc)) / a;
			normal = (o + d * t - c).normalized;
			return t;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;

		public override Bounds bounds
		{
			get
			{
				if (sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				Bounds b = sharedMesh.LocalBounds();
				return BoundsOf(b.center, b.extents);
			}
		}

		// Front faces only, as Unity 4: a triangle faces the side its vertices run clockwise from
		internal override float Cast(Vector3 origin, Vector3 dir, out Vector3 normal)
		{
			normal = Vector3.zero;
			if (sharedMesh == null) return -1f;
			Vector3[] v = sharedMesh.vertices;
			int[] tri = sharedMesh.triangles;
			Vector3 o, d;
			ToLocal(origin, dir, out o, out d);
			float best = -1f;
			for (int i = 0; i + 2 < tri.Length; i += 3)
			{
				Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
				Vector3 n = Vector3.Cross(e1, e2);
				if (Vector3.Dot(n, d) >= 0f) continue;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-12f) continue;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) / det;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float vv = Vector3.Dot(d, q) / det, t = Vector3.Dot(e2, q) / det;
				if (vv < 0f || u + vv > 1f || t < 0f) continue;
				if (best < 0f || t < best) { best = t; normal = n; }
			}
			if (best >= 0f) normal = NormalToWorld(normal);
			return best;
		}
	}

	public class Mesh : Object
	{
		Vector3[] _vertices = new Vector3[0];
		int[] _triangles = new int[0];
		public Vector2[] uv = new Vector2[0];

		// As Unity: an array that doesn't fit the other one is refused with an error, and the mesh keeps what it had
		public Vector3[] vertices
		{
			// The getter hands out the mesh's own array, and the triangles getter does the same,
			// so editing it in place changes the mesh at once. Unity's getters return copies that
			// must be assigned back.
			get { return _vertices; }
			set { if (Fits(_triangles, value.Length, "Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.")) _vertices = value; }
		}

		public int[] triangles
		{
			get { return _triangles; }
			set { if (Fits(value, _vertices.Length, "Failed setting triangles. Some indices are referencing out of bounds vertices.")) _triangles = value; }
		}

		static bool Fits(int[] tris, int count, string error)
		{
			foreach (int i in tris) if (i >= count) { Debug.LogError(error); return false; }
			return true;
		}

		public void Clear() { _vertices = new Vector3[0]; uv = new Vector2[0]; _triangles = new int[0]; }

		// Nothing is drawn, and the bounds follow the vertices when asked for (LocalBounds)
		public void Optimize() { }
		public void RecalculateBounds() { }
		public void RecalculateNormals() { }

		Vector3[] _boundsOf;
		Bounds _localBounds;

		internal Bounds LocalBounds()
		{
			if (_boundsOf == vertices) return _localBounds;
			_boundsOf = vertices;
			_localBounds = new Bounds(vertices.Length > 0 ? vertices[0] : Vector3.zero, Vector3.zero);
			foreach (Vector3 p in vertices) _localBounds.Encapsulate(p);
			return _localBounds;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		public Mesh mesh
		{
			// The shared mesh itself comes back, and a new one is made only when none is set. In
			// Unity the first read of mesh duplicates the shared mesh and gives that copy to this
			// filter alone.
			get { if (sharedMesh == null) sharedMesh = new Mesh(); return sharedMesh; }
			set { sharedMesh = value; }
		}
	}
}

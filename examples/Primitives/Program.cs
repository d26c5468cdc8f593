// Builds each PrimitiveEngine mesh on the engine stand-in and prints its vertex and triangle counts.
using System;
using UnityEngine;

public static class Program
{
	/// <summary>
	/// Attaches an empty mesh before adding T and lets setup set its segment counts, then runs one
	/// Engine.Frame before reading the mesh back.
	/// </summary>
	static void Show<T>(Action<T> setup) where T : MonoBehaviour
	{
		var go = new GameObject(typeof(T).Name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		T shape = go.AddComponent<T>();
		setup(shape);
		Engine.Frame();
		Mesh mesh = go.GetComponent<MeshFilter>().sharedMesh;
		// The triangle array holds three indices per triangle, so its length divided by 3 is the
		// triangle count; for example, 48 indices make 16 triangles.
		System.Console.WriteLine(typeof(T).Name + ": " + mesh.vertices.Length + " vertices, " + mesh.triangles.Length / 3 + " triangles");
	}

	public static void Main()
	{
		Engine.Reset();
		Show<PrimitiveEngine.Cube>(c => { c.WidthSegments = 2; c.HeightSegments = 2; c.DepthSegments = 2; });
		Show<PrimitiveEngine.Cylinder>(c => { c.HeightSegments = 2; c.RingSegments = 16; });
		Show<PrimitiveEngine.Plane>(p => { p.WidthSegments = 4; p.LengthSegments = 3; });
		Show<PrimitiveEngine.Sphere>(s => { s.LatitudeSegments = 8; s.LongitudeSegments = 16; });
		Show<PrimitiveEngine.Torus>(t => { t.NumSegments = 24; t.NumRings = 8; });
	}
}

/*
 * Builds a torus lying in the XZ plane into the MeshFilter's existing shared mesh: NumSegments
 * rings placed around a circle of Radius, each ring being NumRings points on a circle of
 * TubeRadius around the tube. Stitching wraps in both directions by modulo, so there are no seam
 * vertices or caps; the result has NumSegments*NumRings vertices and twice that many triangles,
 * which is 360 and 720 with the defaults. Update rebuilds when any field changed, provided both
 * counts exceed 2, both radii are positive and Radius is more than twice TubeRadius.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine{
	[ExecuteInEditMode()]
	public sealed class Torus : MonoBehaviour {
		public float TubeRadius = 0.1f;
		public float Radius = 0.9f;
		public int NumSegments = 30;
		public int NumRings = 12;
		
		/// <summary>
		/// curSegCount starts at 0, which never passes the NumSegments &gt; 2 check, so any valid
		/// NumSegments differs from it and the first Update builds.
		/// </summary>
		private int curSegCount = 0;
		private int curRingCount = 12;
		
		private float curTubeRadius = 0.1f;
		private float curRadius = 0.9f;
		
		public void Generate(){
			var segStep = 2*Mathf.PI/NumSegments;
			
			var rngStep = 2*Mathf.PI/NumRings;
			
			Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
			
			//each mesh is a list of vertices, uvs and indices
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var inds = new List<int>();
			
			var grid = new List<List<int>>();
			var ring = new List<int>();
			
			var count = 0;
			
			for(var i = 0; i < NumSegments; ++i){
				ring = new List<int>();
				for(var j = 0; j < NumRings; ++j){
					var pos = Vector3.zero;
					// Distance from the y axis is Radius plus the tube circle's cosine term, swept
					// around the y axis by the segment angle; y is the tube circle's sine term.
					pos.x = (Radius + TubeRadius*Mathf.Cos(j*rngStep))*Mathf.Cos(i*segStep);
					pos.y = TubeRadius*Mathf.Sin(j*rngStep);
					pos.z = (Radius + TubeRadius*Mathf.Cos(j*rngStep))*Mathf.Sin(i*segStep);
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/NumSegments, 1.0f*j/NumRings);
					uvs.Add(uv);
				}
				grid.Add(ring);
			}
			
			for(var i = 0; i < grid.Count; ++i){
				// nextI wraps the last segment ring back to ring 0 to close the main circle; nextJ
				// does the same around the tube.
				var nextI = (i+1)%grid.Count;
				var iring = grid[i];
				var nxring = grid[nextI];
				for(var j = 0; j < iring.Count; ++j){
					var nextJ = (j+1)%iring.Count;
					var I = iring[j];
					var NI = iring[nextJ];
					var NX = nxring[nextJ];
					var X = nxring[j];
					inds.Add(NX);
					inds.Add(I);
					inds.Add(NI);
					inds.Add(I);
					inds.Add(NX);
					inds.Add(X);
				}
			}
			
			mesh.Clear();
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = inds.ToArray();
			mesh.RecalculateNormals();
			
		}
		
		void Update(){
			if((curSegCount != NumSegments || curRingCount != NumRings ||
			   curRadius != Radius || curTubeRadius != TubeRadius) &&
			   (NumSegments > 2 && NumRings > 2 && Radius > 0 && TubeRadius > 0 &&
			    Radius > 2*TubeRadius)){
				Generate();
				
				curSegCount = NumSegments;
				curRingCount = NumRings;
				curRadius = Radius;
				curTubeRadius = TubeRadius;
				
			}
		}
	}
	
}

/*
 * Builds a unit sphere as a new Mesh assigned to the MeshFilter on every Generate. Vertices are a
 * top pole, LatitudeSegments-1 rings at polar angles latStep, 2*latStep and onward, then a bottom
 * pole; each ring has LongitudeSegments points. Each pole is fanned to its nearest ring, and
 * neighbouring rings are stitched into quads that wrap by modulo. Update rebuilds when either
 * count changes, given at least two latitude and three longitude segments.
 */
using UnityEngine;
using System.Collections.Generic;


namespace PrimitiveEngine {
	[ExecuteInEditMode()]
	public sealed class Sphere : MonoBehaviour {
		public int LatitudeSegments = 6;
		public int LongitudeSegments = 12;
		
		private int curLat = 0;
		private int curLong = 12;
		
		public void Generate(){
			var latStep = Mathf.PI/LatitudeSegments;
			var lonStep = 2*Mathf.PI/LongitudeSegments;
			
			Mesh mesh = new Mesh();
			GetComponent<MeshFilter>().sharedMesh = mesh;
			
			var verts = new List<Vector3>();
			var inds = new List<int>();
			var uvs = new List<Vector2>();
			
			
			//load vertices
			var grid = new List<List<int>>();
			var ring = new List<int>();
			
			var count = 0;
			
			verts.Add(new Vector3(0,1,0));
			uvs.Add(new Vector2(0,0));
			count++;
			
			ring = new List<int>();
			// The first ring is built on its own at polar angle latStep so the top fan can be
			// emitted before the loop that adds the rest from j = 2.
			for(var j =0; j < LongitudeSegments; ++j){
				var pos = Vector3.zero;
				pos.x = Mathf.Sin(latStep)* Mathf.Cos(j*lonStep);
				pos.y = Mathf.Cos(latStep);
				pos.z = Mathf.Sin(latStep) * Mathf.Sin(j * lonStep);
				
				ring.Add(count++);
				verts.Add(pos);
				
				// v is (1 - y)/2, running from 0 at the top to 1 at the bottom.
				var uv = new Vector2(Mathf.Sin(j*lonStep/4), (1-pos.y)/2);
				uvs.Add(uv);	
			}
			
			grid.Add(ring);
			
			for(var i = 0; i < ring.Count; ++i){
				inds.Add(0);
				inds.Add(ring[(i+1)%ring.Count]);
				inds.Add(ring[i]);
			}

			for(var j = 2; j < LatitudeSegments; ++j){
				ring = new List<int>();
				for(var i = 0; i < LongitudeSegments; ++i){
					var pos = Vector3.zero;
					pos.x = Mathf.Sin(j*latStep) * Mathf.Cos(i*lonStep);
					pos.y = Mathf.Cos(j*latStep);
					pos.z = Mathf.Sin(j*latStep) * Mathf.Sin(i*lonStep);
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(Mathf.Sin(i*lonStep/4), (1-pos.y)/2);
					uvs.Add(uv);
				}
				grid.Add(ring);
			}

			
			for(var j = 0; j < grid.Count-1; ++j){
				var oRing = grid[j];
				var iRing = grid[j+1];
				for(var i = 0; i < oRing.Count; ++i){
					//assemble virtual quad
					var SI = oRing[(i+1)%oRing.Count];//next outer point
					var O = oRing[i];
					var I = iRing[i];
					var SO = iRing[(i+1)%oRing.Count];//next inner point
					inds.Add(SO);
					inds.Add(O);
					inds.Add(SI);
					
					inds.Add(O);
					inds.Add(SO);
					inds.Add(I);
				}	
			}
			
			//bottom
			verts.Add(new Vector3(0,-1,0));
			uvs.Add(new Vector2(1,1));
			
			// With LatitudeSegments = 2 the grid holds only the equator ring, the band loop does
			// nothing and both fans attach to that ring.
			ring = grid[grid.Count-1];
			for(var i = 0; i < ring.Count; ++i){
				var SI = ring[(i+1)%ring.Count];//next outer point
				var O = ring[i];
				
				// count was not incremented for the bottom pole, so it is the pole's index: with 6
				// by 12 segments, 1 + 5*12 = 61.
				inds.Add(count);
				inds.Add(O);
				inds.Add(SI);
			}
			
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = inds.ToArray();
			mesh.RecalculateNormals();
		}
	
		void Update(){
			if((curLat != LatitudeSegments || curLong != LongitudeSegments) &&
			    (LatitudeSegments > 1 && LongitudeSegments > 2)){
				Generate();
				
				curLat = LatitudeSegments;
				curLong = LongitudeSegments;
			}
		}
		
	}
	
}

/*
 * Builds a capped cylinder of radius 1 from y = 1 down to y = -1 into the MeshFilter's existing
 * shared mesh. Generate emits, in order, the top centre, a top cap ring, HeightSegments+1 side
 * rings, a bottom cap ring and the bottom centre, fanning each cap from its centre and stitching
 * neighbouring side rings into quads whose last column wraps to the first by modulo. Caps use
 * their own rings rather than the side's, so RecalculateNormals keeps the rim edges sharp. Update
 * rebuilds only when a count changed and there are at least one height segment and three ring
 * segments.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine{
	[ExecuteInEditMode()]
	public sealed class Cylinder : MonoBehaviour {
		public int HeightSegments = 1;
		public int RingSegments = 12;
		
		private int curHeight = 0;
		private int curRing = 12;
		
		public void Generate(){
			
			var step = 2.0f/HeightSegments;
			// Angle between ring points; RingSegments = 12 gives 30 degrees.
			var step2 = 2*Mathf.PI/RingSegments;
			
			Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
			
			//each mesh is a list of vertices, uvs and indices
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var inds = new List<int>();
			
			var grid = new List<List<int>>();
			var ring = new List<int>();
			
			var count = 0;
			
			//top cap
			verts.Add(new Vector3(0,1,0));
			// Cap UVs map x and z from [-1, 1] into [0, 1], so the centre sits at (0.5, 0.5).
			uvs.Add(new Vector2(0.5f, 0.5f));
			count++;
			
			ring = new List<int>();
			for(var i = 0; i < RingSegments; ++i){
				var pos = Vector3.zero;
				pos.x = Mathf.Cos(i*step2);
				pos.y = 1;
				pos.z = Mathf.Sin(i*step2);
				
				ring.Add(count++);
				verts.Add(pos);
				
				var uv = new Vector2((pos.x+1)/2, (pos.z+1)/2);
				uvs.Add(uv);
			}
			
			for(var i = 0; i < ring.Count; ++i){
				inds.Add(0);
				inds.Add(ring[(i+1)%ring.Count]);
				inds.Add(ring[i]);
			}
						
			for(var j = 0; j < HeightSegments+1; ++j){
				ring = new List<int>();
				for(var i = 0; i < RingSegments; ++i){
					var pos = Vector3.zero;
					pos.x = Mathf.Cos(i*step2);
					// Ring j sits at y = 1 - j*step, so j = 0 is the top rim and j =
					// HeightSegments the bottom.
					pos.y = 1-j*step;
					pos.z = Mathf.Sin(i*step2);
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/RingSegments, 1.0f*j/HeightSegments);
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
			grid.Clear();
			
			ring = new List<int>();
			for(var i = 0; i < RingSegments; ++i){
				var pos = Vector3.zero;
				pos.x = Mathf.Cos(i*step2);
				pos.y = -1;
				pos.z = Mathf.Sin(i*step2);
				
				ring.Add(count++);
				verts.Add(pos);
				
				var uv = new Vector2((pos.x+1)/2, (pos.z+1)/2);
				uvs.Add(uv);
			}
			// The centre is added without incrementing count, so count is its index: with
			// HeightSegments 1 and RingSegments 12 it is 49, after 1 + 12 + 24 + 12 vertices.
			verts.Add(new Vector3(0,-1,0));
			uvs.Add(new Vector2(0.5f, 0.5f));
			for(var i = 0; i < ring.Count; ++i){
				inds.Add(count);
				inds.Add(ring[i]);
				inds.Add(ring[(i+1)%ring.Count]);
			}
		
			
			mesh.Clear();
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = inds.ToArray();
			mesh.RecalculateNormals();
		}
		
		void Update(){
			if((curHeight != HeightSegments || curRing != RingSegments) &&
			   (HeightSegments > 0 && RingSegments > 2)){
				Generate();
				
				curHeight = HeightSegments;
				curRing = RingSegments;
			}
		}
	}
	
}

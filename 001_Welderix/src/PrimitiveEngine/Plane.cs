/*
 * Builds a flat grid in the XZ plane at y = 0, centred on the origin, Width by Length in size,
 * with WidthSegments by LengthSegments cells. Generate makes a new Mesh on every call and assigns
 * it to the MeshFilter, so no mesh needs to exist beforehand and no Clear is needed. Update
 * rebuilds when any of the four fields differs from the last build and all are positive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode()]
	public sealed class Plane : MonoBehaviour {
		public float Width = 1;
		public float Length = 1;
		public int WidthSegments = 1;
		public int LengthSegments = 1;
		
		private float curWidth = 1;
		private float curLength = 1;
		private int curWidthSeg = 0;
		private int curLengthSeg = 1;
		
		public void Generate(){
			Mesh mesh = new Mesh();
			GetComponent<MeshFilter>().sharedMesh = mesh;
			
			
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var inds = new List<int>();
			
			var widthStep = Width/WidthSegments;
			var lengthStep = Length/LengthSegments;

			//load vertices
			var grid = new List<List<int>>();
			var ring = new List<int>();
			
			var count = 0;
			for(var i = 0; i < WidthSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < LengthSegments+1; ++j){
					var pos = Vector3.zero;
					// Width 2 with 4 segments gives widthStep 0.5 and x at -1, -0.5, 0, 0.5, 1; z
					// is laid out the same way from Length.
					pos.x = -Width/2+i*widthStep;
					pos.y = 0;
					pos.z = -Length/2+j*lengthStep;
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/WidthSegments, 1.0f*j/LengthSegments);
					uvs.Add(uv);
				}
				grid.Add(ring);
			}
			
			for(var i = 0; i < grid.Count-1; ++i){
				var oRing = grid[i];
				var iRing = grid[i+1];
				for(var j = 0; j < oRing.Count-1; ++j){
					var I = oRing[j];
					var SI = oRing[j+1];
					var SO = iRing[j+1];
					var O = iRing[j];
					inds.Add(SO);
					inds.Add(I);
					inds.Add(SI);
					
					inds.Add(I);
					inds.Add(SO);
					inds.Add(O);
				}	
			}
			
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = inds.ToArray();
			mesh.RecalculateNormals();
		}
	
		void Update(){
			if(curWidth != Width || curLength != Length ||
			   curWidthSeg != WidthSegments || curLengthSeg != LengthSegments){
				if(WidthSegments > 0 && LengthSegments > 0 && Width > 0 && Length > 0){
					Generate();
					
					curWidth = Width;
					curLength = Length;
					curWidthSeg = WidthSegments;
					curLengthSeg = LengthSegments;

				}
			}
		}
	}
}

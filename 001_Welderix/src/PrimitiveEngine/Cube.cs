/*
 * Builds an axis-aligned box spanning -1 to 1 on every axis into the MeshFilter's existing shared
 * mesh, with each face subdivided into its own grid of quads. Generate walks the six faces in
 * turn: for each it lays out (rows+1) by (columns+1) vertices, records their indices in grid,
 * stitches neighbouring rows into two triangles per cell, then clears grid for the next face. A
 * running count keeps indices global across faces. Update, which ExecuteInEditMode also runs
 * outside play mode, calls Generate only when a segment count differs from the last build and all
 * three are positive.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PrimitiveEngine {
	[ExecuteInEditMode()]
	public sealed class Cube : MonoBehaviour {
		/// <summary>
		/// Segments per axis; each must be at least 1 for Update to build, since Generate divides 2
		/// by them.
		/// </summary>
		public int WidthSegments = 1;
		public int HeightSegments = 1;
		public int DepthSegments = 1;
		
		/// <summary>
		/// Segment counts of the last build, 0 before the first. Update compares the public fields
		/// against these to decide when to rebuild.
		/// </summary>
		private int curWidth = 0;
		/// <summary>
		/// These start at 1, but the first build still happens because curWidth is 0 and
		/// WidthSegments must be positive for any build.
		/// </summary>
		private int curHeight = 1;
		private int curDepth = 1;
		
		/// <summary>
		/// Faces share no vertices, so RecalculateNormals gives each face flat normals and the box
		/// edges stay sharp. A face of a by b cells adds (a+1)(b+1) vertices and 6ab indices; with
		/// 1x1x1 segments that is 24 vertices and 36 indices in total.
		/// </summary>
		public void Generate(){
			// Needs a MeshFilter whose sharedMesh is already assigned; that mesh is overwritten in
			// place, so every object using the same mesh asset changes too.
			Mesh mesh = GetComponent<MeshFilter>().sharedMesh;
			
			var verts = new List<Vector3>();
			var uvs = new List<Vector2>();
			var inds = new List<int>();
			
			// Spacing of grid lines along each axis: with WidthSegments = 4, widthStep is 0.5 and
			// x runs -1, -0.5, 0, 0.5, 1.
			var widthStep = 2.0f/WidthSegments;
			var heightStep = 2.0f/HeightSegments;
			var depthStep = 2.0f/DepthSegments;
			
			var grid = new List<List<int>>();
			
			var ring = new List<int>();
			
			// Index the next vertex will get; it is never reset between faces, so ring entries
			// point into the single combined verts list.
			var count = 0;
			//top
			for(var i = 0; i < WidthSegments+1; ++i){
				// Each ring is one row of the face grid at a fixed i, holding the vertex indices
				// for every j.
				ring = new List<int>();
				for(var j = 0; j < DepthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = -1+i*widthStep;
					pos.y = 1;
					pos.z = -1+j*depthStep;
					
					ring.Add(count++);
					verts.Add(pos);
					
					// UVs span 0 to 1 across each face on its own, so every face maps the full
					// texture.
					var uv = new Vector2(1.0f*i/WidthSegments, 1.0f*j/DepthSegments);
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
			// Cleared so the next face's rows start at grid[0]; each stitching loop expects grid
			// to hold only the current face.
			grid.Clear();
			
			//right
			for(var i = 0; i < HeightSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < DepthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = 1;
					pos.y = -1+i*heightStep;
					pos.z = -1+j*depthStep;
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/HeightSegments, 1.0f*j/DepthSegments);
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
					// Winding here is the reverse of the top face's. Right/left, front/back and
					// top/bottom walk rows and columns the same way on opposite planes, so one
					// face of each pair reverses the order to give the pair opposite normals.
					inds.Add(SO);
					inds.Add(SI);
					inds.Add(I);
					inds.Add(I);
					inds.Add(O);
					inds.Add(SO);
				}
			}
			grid.Clear();
			
			//back
			for(var i = 0; i < HeightSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < WidthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = -1+j*widthStep;
					pos.y = -1+i*heightStep;
					pos.z = 1;
					
					ring.Add(count++);
					verts.Add(pos);
					
					// On the side faces u follows the height row i and v the horizontal column j.
					var uv = new Vector2(1.0f*i/HeightSegments, 1.0f*j/WidthSegments);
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
			grid.Clear();

			//left
			for(var i = 0; i < HeightSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < DepthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = -1;
					pos.y = -1+i*heightStep;
					pos.z = -1+j*depthStep;
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/HeightSegments, 1.0f*j/DepthSegments);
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
			grid.Clear();

			//front
			for(var i = 0; i < HeightSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < WidthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = -1+j*widthStep;
					pos.y = -1+i*heightStep;
					pos.z = -1;
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/HeightSegments, 1.0f*j/WidthSegments);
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
					inds.Add(SI);
					inds.Add(I);
					inds.Add(I);
					inds.Add(O);
					inds.Add(SO);
				}
			}
			grid.Clear();

			//bottom
			for(var i = 0; i < WidthSegments+1; ++i){
				ring = new List<int>();
				for(var j = 0; j < DepthSegments+1; ++j){
					var pos = Vector3.zero;
					pos.x = -1+i*widthStep;
					pos.y = -1;
					pos.z = -1+j*depthStep;
					
					ring.Add(count++);
					verts.Add(pos);
					
					var uv = new Vector2(1.0f*i/WidthSegments, 1.0f*j/DepthSegments);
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
					inds.Add(SI);
					inds.Add(I);
					inds.Add(I);
					inds.Add(O);
					inds.Add(SO);
				}
			}
			grid.Clear();
			
			// The mesh is cleared and vertices are set before triangles, because Unity rejects
			// indices beyond the current vertex count.
			mesh.Clear();
			mesh.vertices = verts.ToArray();
			mesh.uv = uvs.ToArray();
			mesh.triangles = inds.ToArray();
			mesh.RecalculateNormals();	
		}
		
	
		/// <summary>
		/// Zero or negative counts are ignored and the previous mesh stays; the cur fields change
		/// only after Generate, so an invalid edit leaves the change pending until the values
		/// become valid.
		/// </summary>
		void Update(){
			if((curWidth != WidthSegments || curHeight != HeightSegments || curDepth != DepthSegments) &&
			   (WidthSegments > 0 && HeightSegments > 0 && DepthSegments > 0)){
				Generate();
				
				curWidth = WidthSegments;
				curHeight = HeightSegments;
				curDepth = DepthSegments;
			}
		}
		
	}
}

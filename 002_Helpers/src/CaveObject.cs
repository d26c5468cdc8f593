/*
 * Builds a pooled cave segment from terrain border points. Spawn places the object at pos[1], sets
 * each wall's offset from it at the current depth, marks it active and starts Recycle and
 * DrawCave. DrawCave spreads the work over frames: first the visible mesh, which also fills
 * caveTopVerts, then a collider from those top points, then terrain objects along the border and
 * the next terrain objects along the cave top. Despawn hides the mesh, clears caveTopVerts and
 * resets the walls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CaveObject : LevelObject
{
	public MeshFilter caveMesh;
	
	public Transform[] caveWalls;

	List<Vector3> caveTopVerts;
	#region Public methods

	void Awake() {
		caveTopVerts = new List<Vector3>();
	}

	public void Spawn(Vector3[] pos, List<Vector3> borderVertices, List<Vector3> keyPoints) {
		// Reposition objects
		Vector3 pos1 = new Vector3(pos[1].x,pos[1].y,0.0f);
		transform.position = pos1;
		Vector3 origin = pos1;
		
		Vector3 tempPos;

		caveMesh.gameObject.SetActive(true);

		for(int i = 0; i< caveWalls.Length; i ++) {
			tempPos = pos[i]-origin;
			tempPos.z = 1.0f*Depth;
			caveWalls[i].localPosition = tempPos;
		}

		Active = true;
		StartCoroutine("Recycle");
		StartCoroutine(DrawCave(borderVertices, keyPoints));
	}
	#endregion


	#region Private methods

	/// <summary>
	/// Draws the cave.
	/// </summary>
	/// <returns>The cave.</returns>
	/// <param name="verts">Verts.</param>
	IEnumerator DrawCave(List<Vector3> verts, List<Vector3> keyPoints) {
		yield return 0; 
		// Draw Mesh
		DrawCaveMesh(verts);

		yield return 0;

		List<Vector3> tempVerts = new List<Vector3>(caveTopVerts);

		DrawCaveMeshCollider(tempVerts);

		yield return 0;

		ObjectManager.Instance.SpawnTerrainObjects(verts, null, foliage : false);

		yield return 0;

		ObjectManager.Instance.SpawnNextTerrainObjects(caveTopVerts,foliage:true);
	}
	
	void DrawCaveMesh(List<Vector3> borderVertices) {
		// Create new list of verticies;
		caveTopVerts.Clear();
		List<Vector3> verticies = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		List<int> indicies = new List<int>();


		int baseIndex = -2;
		Vector3 v = new Vector3(0,0,-5);

		// The first and last border points are skipped; each other point gives a roof vertex 20
		// above at z 1 and a floor vertex at z 5, with u advancing one tile per 20 units of x.
		for(int i =1; i < borderVertices.Count - 1; i ++) {
			v = borderVertices[i];

			Vector3 v1 = new Vector3(v.x, v.y + 20.0f, 1.0f);
			caveTopVerts.Add(v1);

			verticies.Add(v1);
			uv.Add(new Vector2(v.x / 20.0f, 1.0f));
			verticies.Add(new Vector3(v.x, v.y, 5.0f));
			uv.Add(new Vector2(v.x / 20.0f, 0.0f));
			
			// baseIndex starts at -2 so the first pair adds no triangles; five border points give
			// three pairs, six vertices and two quads.
			if (baseIndex >= 0) {
				// add this point
				indicies.Add(baseIndex + 2);
				indicies.Add(baseIndex + 1);
				indicies.Add(baseIndex);
				
				indicies.Add(baseIndex + 3);
				indicies.Add(baseIndex + 1);
				indicies.Add(baseIndex + 2);
			}
			baseIndex += 2;
		}
		
		
		Mesh mesh = caveMesh.mesh;
		mesh.Clear();
		mesh.vertices = verticies.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = indicies.ToArray();
		mesh.Optimize();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();		
		// The vertices use border coordinates directly, so the holder is moved to the world
		// origin.
		caveMesh.transform.position = Vector3.zero;
	}
	
	void DrawCaveMeshCollider(List<Vector3> borderVerts) {
		
		List<Vector3> verts = new List<Vector3>(borderVerts);
		
		// Each top point from index 10 onward is copied 1.5 lower and pushed to the front, so the
		// front runs backwards and the list forms one closed outline; 14 top points give 18.
		for (int i =10; i < borderVerts.Count; i ++) {
			verts.Insert(0,new Vector3(borderVerts[i].x,borderVerts[i].y - 1.5f,borderVerts[i].z));
		}
		
		List<Vector3> temp = new List<Vector3>(verts);
		
		List<int> indices = new List<int>();
		for (int i = 0; i < verts.Count; i ++) {
			temp.Add(new Vector3(verts[i].x,verts[i].y,-5f));
		}		
		
		int count = verts.Count;
		for (int i = 0; i < verts.Count; i+=1) {
			int v_0 = i;
			// The modulo joins the last point back to the first, and each outline point is paired
			// with its copy at z -5 to make a quad.
			int v_1 = (v_0+1)%count;
			int v_2 = v_0 + count;
			int v_3 = v_1 + count;
			
			indices.Add(v_1);
			indices.Add(v_3);
			indices.Add(v_0);
			
			indices.Add(v_3);
			indices.Add(v_2);
			indices.Add(v_0);
		}
		
		Mesh tempMesh = new Mesh();
		tempMesh.vertices = temp.ToArray();
		tempMesh.triangles = indices.ToArray();
		tempMesh.RecalculateNormals();
		tempMesh.RecalculateBounds();
		
		// The mesh of the last spawn is let go, so the pooled object keeps only one.
		Destroy(caveMesh.GetComponent<MeshCollider>().sharedMesh);
		caveMesh.GetComponent<MeshCollider>().sharedMesh = tempMesh;
	}


	public override void Despawn(Vector3 pos) {
		caveMesh.gameObject.SetActive(false);

		caveTopVerts.Clear();
		transform.position = pos;
		
		for(int i = 0; i< caveWalls.Length; i ++) {
			caveWalls[i].localPosition = Vector3.zero;
		}
		Active = false;
	}

	#endregion
}

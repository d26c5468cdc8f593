/*
 * Builds a pooled grind rail over up to grindBase.Length supports. Spawn places the object at the
 * last used support, positions the used supports, hides the rest and collects left and right
 * attach points per support, then starts DrawGrind and Recycle. DrawGrind works over frames. The
 * rail mesh fills grindVerts in world space plus a local copy, and the collider is built from that
 * copy. Then the renderer is shown, terrain objects spawn along verts, and a trimmed grindVerts
 * goes to SpawnNextTerrainObjects. Despawn hides the mesh, clears grindVerts and moves every
 * support to the given position.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GrindObject : LevelObject
{

	public Vector3 heightOffset;
	public Vector3 attachLeft;
	public Vector3 attachRight;

	public GameObject[] grindBase;
	public MeshFilter grindMesh;
	
	
	
	List<Vector3> grindVerts;
	

	int numActive;
	
	#region Public methods

	void Awake() {
		grindVerts = new List<Vector3>();
	}

	public void Spawn(Vector3[] pos, List<Vector3> verts) {
		// pos and grindBase must both be non-empty, since pos[numActive-1] is read next.
		numActive = Mathf.Clamp(pos.Length,0,grindBase.Length);

		transform.position = new Vector3(pos[numActive-1].x,pos[numActive-1].y,1.0f*Depth);

		// Reposition objects
		grindMesh.renderer.enabled = false;
		// The renderer stays off until DrawGrind has built the mesh and collider.
		grindMesh.gameObject.SetActive(true);
		List<Vector3> keyPoints = new List<Vector3>();
		for(int i = 0; i< grindBase.Length; i ++) {
			if (i<numActive) {
				grindBase[i].renderer.enabled = true;
				grindBase[i].transform.position = pos[i] + heightOffset + new Vector3(0,0,0.5f*Depth);
				Vector3 basePos = grindBase[i].transform.localPosition;
				keyPoints.Add(basePos + attachLeft);
				keyPoints.Add(basePos + attachRight);
			}
			else {
				grindBase[i].renderer.enabled = false;
			}
		}
		// Draw terrain
		StartCoroutine(DrawGrind(keyPoints, verts));

		Active = true;

		StartCoroutine("Recycle");
	}
	#endregion
	#region Private methods
	IEnumerator DrawGrind(List<Vector3> keyPoints, List<Vector3> verts) {
		yield return 0;
		List<Vector3> tempVerts = new List<Vector3>();
		DrawGrindMesh(keyPoints,tempVerts);

		yield return 0;

		DrawGrindCollision(tempVerts);

		yield return 0;

		grindMesh.renderer.enabled = true;
		
		ObjectManager.Instance.SpawnTerrainObjects(verts, null);

		yield return 0;
		// This drops a front share of 0.275 per support beyond the first; 40 points with three
		// supports lose 22, and at least one stays when any exist.
		int numRemove =Mathf.Clamp( (int)(grindVerts.Count*((numActive-1)*0.275f)),0, grindVerts.Count-1);
		grindVerts.RemoveRange(0,numRemove);

		for (int i=1; i<grindVerts.Count; i++)
			Debug.DrawLine(grindVerts[i-1], grindVerts[i],(i%2==0)?Color.red:Color.blue);
		
		ObjectManager.Instance.SpawnNextTerrainObjects(grindVerts,grind:true);
	}
	
	public void DrawGrindMesh(List<Vector3> verts, List<Vector3> tempVerts) {
		// Create new list of verticies;
		grindVerts.Clear();
		List<Vector3> geometry = new List<Vector3>();
		List<Vector2> uv = new List<Vector2>();
		
		List<int> indicies = new List<int>();
		int baseIndex = -2;
		
				
		// Calculate stuff
		Vector3 v, nextV;
		
		
		Vector3 pos1 = new Vector3(0,0,-5.0f);
		
		Vector3 origin = transform.position;
		Vector3 nextPos;
		
		v = verts[0];
		for(int i =0; i < verts.Count; i ++) {
			nextV = verts[i];
			// There is about one sample per unit of x, and y eases along a half cosine from v.y to
			// nextV.y; from (0,4) to (3,1) that is three steps, center 2.5, amplitude 1.5, and y =
			// 4, 3.25, 1.75, 1.
			int numPoints = Mathf.CeilToInt(nextV.x-v.x);
			float spacing = (nextV.x - v.x)/ numPoints;
			float step = Mathf.PI/numPoints;
			
			float center = (v.y + nextV.y)*0.5f;
			float amp = (v.y - nextV.y)*0.5f;
			nextPos = v;
			for (int j = 0; j <= numPoints; j ++) {
				pos1.x = v.x + j*spacing;
				pos1.y = center + amp*Mathf.Cos(step*j);
				
				// Each step emits the previous sample, so a segment's first step goes to the mesh
				// only and its end point is emitted by the next segment.
				Vector3 v1 = new Vector3(nextPos.x,nextPos.y,-5);
				if (j > 0) {
					grindVerts.Add(v1+origin);
					tempVerts.Add(v1);
				}
				
				// Upper verts
				geometry.Add(v1+new Vector3(0,0,10.0f));
				uv.Add(new Vector2(nextPos.x/12.0f,1.0f));
				geometry.Add(new Vector3(nextPos.x,nextPos.y-0.15f,5));
				uv.Add(new Vector2(nextPos.x/12.0f,0.0f));
				
				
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
				nextPos = pos1;
				
			}
			v = nextV;
		}
		
		Mesh mesh = grindMesh.mesh;
		mesh.Clear();
		mesh.vertices = geometry.ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = indicies.ToArray();
		mesh.Optimize();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();	
		
	}
	
	void DrawGrindCollision(List<Vector3> verts) {
		List<Vector3> geometry = new List<Vector3>(verts);
		List<int> indicies = new List<int>();
		for (int i = 0; i < grindVerts.Count; i ++) {
			geometry.Add(new Vector3(verts[i].x,verts[i].y,5));
		}
		
		
		int count = verts.Count;
		// The strip is not closed: pairs stop at the last point, and each quad joins two points at
		// z -5 to their copies at z 5.
		for (int i = 0, ii = verts.Count-1; i < ii; i+=1) {
			int v_0 = i;
			int v_1 = (v_0+1)%count;
			int v_2 = v_0 + count;
			int v_3 = v_1 + count;
			
			indicies.Add(v_0);
			indicies.Add(v_2);
			indicies.Add(v_3);
			
			indicies.Add(v_0);
			indicies.Add(v_3);
			indicies.Add(v_1);
		}
		
		Mesh mesh = new Mesh();
		mesh.vertices = geometry.ToArray();
		mesh.triangles = indicies.ToArray();
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		
		// The mesh of the last spawn is let go, so the pooled object keeps only one.
		Destroy(grindMesh.GetComponent<MeshCollider>().sharedMesh);
		grindMesh.GetComponent<MeshCollider>().sharedMesh = mesh;
		// This removes three of the last four points and keeps the final one, so ten points leave
		// seven; it needs at least four.
		grindVerts.RemoveRange(grindVerts.Count-4,3);
	}
	#endregion
	
	public override void Despawn(Vector3 pos) {
		grindMesh.gameObject.SetActive(false);
		grindVerts.Clear();
		// Reposition objects
		for(int i = 0; i< grindBase.Length; i ++) {
			grindBase[i].transform.position = pos;
		}
		Active = false;
	}

}

/*
 * Base for items carried on a character. Attach freezes the rigidbody, parents the item at its
 * attach pose, shows the mesh and calls the ItemAttach hook. Detach frees it to gravity, stops the
 * effect, pushes it outward and calls ItemDetatch; Reset then freezes and hides it four seconds
 * later.
 */
using UnityEngine;
using System.Collections;

public class ItemObject : MonoBehaviour
{
	public string itemBone;
	
	
	
	public Vector3 attachPosition;
	public Vector3 attachRotation;
	
	public Renderer itemMesh;

	public ParticleSystem itemEffect;
	
	public void Attach(Transform t) {
		// This cancels a pending Reset, so a re-attached item is not frozen and hidden.
		StopAllCoroutines();
		if (itemMesh) itemMesh.enabled = true;
		Transform myT = transform;
		rigidbody.isKinematic = true;
		rigidbody.useGravity = false;
		myT.parent = t;
		myT.localPosition = attachPosition;
		myT.localRotation = Quaternion.Euler(attachRotation);
		myT.localScale = Vector3.one;
		
		
		ItemAttach();
	}
	
	public virtual void ItemAttach() {
		
	}

	public virtual void PlayEffect(bool play = true) {
		if (itemEffect != null) {
			if (play)
				itemEffect.Play();
			else
				itemEffect.Stop();
		}
	}
	
	public void Detach(float force) {
		Transform myT = transform;
		myT.parent = null;
		
		rigidbody.isKinematic = false;
		rigidbody.useGravity = true;
		if (itemEffect != null) {
			itemEffect.Stop();
		}

		rigidbody.AddExplosionForce(force, myT.position, 100.0f);

		ItemDetatch();
		
		StartCoroutine("Reset");
	}
	
	public virtual void ItemDetatch() {
	}
	
	IEnumerator Reset() {
		yield return new WaitForSeconds(4.0f);
		transform.rigidbody.isKinematic = true;
		transform.rigidbody.useGravity = false;
		if (itemMesh) itemMesh.enabled = false;
	}
	
}

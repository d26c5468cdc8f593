/*
 * Shows a 3D gadget preview under a given UI parent. Initialize parents and hides it and records
 * every renderer's shared materials. UpdatePreviewMaterial either swaps in one material or
 * restores the recorded ones, and Display shows the preview and starts a constant spin of rotBase.
 * While it is shown, a press pauses the spin, a release resumes it, and a drag turns rotBase by
 * hand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GadgetPreviewObject : MonoBehaviour {
	public const float SPEED_ROT = 60f;
	public const float SPEED_ROT_INPUT = 1f;

	public Transform rotBase;
	 
	/// <summary>
	/// Every renderer's shared materials in turn, slot by slot, gathered once, used to put the
	/// look back after UpdatePreviewMaterial hides it.
	/// </summary>
	private Material[] baseMaterials;
	
	private bool _active;
	
	public void Initialize(Transform p) {
		transform.parent = p;
		transform.localPosition = new Vector3(-285, 40, -200);
		
		List<Material> materialArray = new List<Material>();
		
		// Includes inactive children, so the order matches the walk UpdatePreviewMaterial makes
		// later.
		Renderer[] children = gameObject.GetComponentsInChildren<Renderer>(true);
		foreach(Renderer r in children) {
			Material[] sharedMaterials = r.renderer.sharedMaterials;
			foreach(Material m in sharedMaterials) {
				materialArray.Add(m);
			}
		}
		
		baseMaterials = materialArray.ToArray();
		
		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// Must follow Initialize, since restoring reads baseMaterials by the running index k.
	/// </summary>
	public void UpdatePreviewMaterial(bool hidden, Material m = null) {
		Renderer[] children = gameObject.GetComponentsInChildren<Renderer>(true);
		// k walks baseMaterials in the order Initialize gathered them, so each slot gets its own.
		int k = 0;
		foreach(Renderer r in children) {
			Material[] materials = r.renderer.materials;
			for(int i = 0; i < materials.Length; i++, k++) {	materials[i] = hidden ? m : baseMaterials[k]; }
			r.renderer.materials = materials;
		}
	}
	
	public void Display(bool display) {
		StopAllCoroutines();
		
		gameObject.SetActive(display);
		_active = display;
		if(display) {
			StartCoroutine("DelayedDisplay");
		}
	}
	
	IEnumerator DelayedDisplay() {
		// Spins 60 degrees per second around the local y axis, scaled by frame time.
		Vector3 rotAngle = new Vector3(0f, SPEED_ROT, 0f);
		while(true) {
			rotBase.Rotate(rotAngle * Time.deltaTime);
			yield return 0;
		}
	}
	
	void OnPress(bool press) {
		if(_active) {
			if(press) {
				StopCoroutine("DelayedDisplay");
			}
			else {
				StartCoroutine("DelayedDisplay");
			}
		}
	}
	
	void OnDrag(Vector2 delta) {
		UICamera.currentTouch.clickNotification = UICamera.ClickNotification.None;
		// Turns half a degree per pixel of horizontal drag, in the opposite direction: a 20-pixel
		// drag to the right turns it by -10 degrees. Clearing the click notification keeps the
		// drag from also counting as a click.
		rotBase.localRotation = Quaternion.Euler(0f, -0.5f * delta.x * SPEED_ROT_INPUT, 0f) * rotBase.localRotation;
	}
}

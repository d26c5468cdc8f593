/*
 * On contact it turns off its collider and mesh, goes inactive, plays its effect at the player,
 * lifts the player and plays audio; ResetObject restores the mesh and collider.
 */
using UnityEngine;

public class Cloud : TriggeredObject 
{
	public GameObject mesh;
	public string cloudEffect;
	
	public override void ActivateObject (PlayerPhysics player, Vector3 normal)
	{
		// Play VFX
		collider.enabled = false;
		mesh.SetActive(false);
		Active = false;
		EffectsManager.Instance.PlayEffect(true, cloudEffect, player.position);
		// Raise player
		player.ActivateCloud();
		PlayObjectAudio();
	}
	
	public override void ResetObject ()
	{
		mesh.SetActive(true);
		collider.enabled = true;
	}
	
	void PlayObjectAudio() {
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, objectAudioID, false);
	}
}

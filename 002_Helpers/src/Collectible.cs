/*
 * Coin or collection pickup that flies into the player once touched. ActivateObject disables the
 * collider, marks itself inactive and restarts Collect. Collect pulls the item toward the player's
 * hips and waits out pauses. It then hides both meshes, plays audio, and for each type sends a
 * player action message, plays an effect and credits an active Magnet or GoldBoard gadget.
 * ResetObject stops coroutines and shows the mesh that suits the type.
 */
using UnityEngine;
using System.Collections;
using Welderix.Util;

public class Collectible : TriggeredObject 
{
	
	public GameObject mesh;
	public GameObject mesh_alt;

	public enum CollectibleType {
		COIN = 0,
		COIN2,
		COLLECTION,
		COLLECTION2,
	}
	
	public CollectibleType type;


	public override void ActivateObject (PlayerPhysics player, Vector3 normal)
	{
		collider.enabled = false;
		Active = false;
		StopCoroutine("Collect");
		StartCoroutine("Collect",player);
	}

	public void Spawn(Vector3 pos, Vector3 rot, CollectibleType t) {
		// type is set before base.Spawn, because base.Spawn calls ResetObject, which picks the
		// mesh by type.
		type = t;
		base.Spawn (pos,rot);
	}
	
	IEnumerator Collect(PlayerPhysics player) {
		float slerpSpeed = 2;
		Transform t = transform;
		Transform target = player.HipsRB.transform;
		// Flight ends within about 1.41 units, as 2.0 is a squared distance.
		while (Vector3.SqrMagnitude(t.position - target.position) > 2.0f) {
			float dt = Time.deltaTime;
			t.position = Vector3.Slerp(t.position, target.position + player.velocity*dt, slerpSpeed * dt);
			// The rate grows 15 percent per frame, so after ten frames it is about 8.1; Slerp
			// clamps t at 1, which snaps the item onto the aim point.
			slerpSpeed *= 1.15f;
			while (LevelManager.State == LevelManager.LevelState.PAUSED) {
				yield return 0;
			}
			yield return 0;
		}
		mesh.SetActive(false);
		if (mesh_alt != null)
			mesh_alt.SetActive(false);
		PlayObjectAudio();
		switch(type) {
		case CollectibleType.COIN:
			MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(player, PlayerPhysics.ActionType.COLLECT_COIN, 1.0f));
			EffectsManager.Instance.PlayEffect(true, "Diamond_Collect", mesh.transform.position);
			if (player.ActiveGadgetType == PlayerPhysics.ItemFlags.Magnet)
				GameManager.SaveData.UpdateGadgetStats(PlayerPhysics.ItemFlags.Magnet,1);
			break;
		case CollectibleType.COIN2:
			MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(player, PlayerPhysics.ActionType.COLLECT_COIN2, 1.0f));
			EffectsManager.Instance.PlayEffect(true, "Diamond_Collect", mesh.transform.position);
			if (player.ActiveGadgetType == PlayerPhysics.ItemFlags.Magnet)
				GameManager.SaveData.UpdateGadgetStats(PlayerPhysics.ItemFlags.Magnet,1);
			break;
		case CollectibleType.COLLECTION:
			MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(player, PlayerPhysics.ActionType.COLLECT, 1.0f));
			EffectsManager.Instance.PlayEffect(true, "Collect", mesh.transform.position);
			if (player.ActiveGadgetType == PlayerPhysics.ItemFlags.GoldBoard)
				GameManager.SaveData.UpdateGadgetStats(PlayerPhysics.ItemFlags.GoldBoard,1);
			break;
		case CollectibleType.COLLECTION2:
			// COLLECTION2 sends the same action as COLLECTION, with an amount of 2.
			MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(player, PlayerPhysics.ActionType.COLLECT, 2.0f));
			EffectsManager.Instance.PlayEffect(true, "Collect", mesh.transform.position);
			if (player.ActiveGadgetType == PlayerPhysics.ItemFlags.GoldBoard)
				GameManager.SaveData.UpdateGadgetStats(PlayerPhysics.ItemFlags.GoldBoard,1);
			break;
		}
	}
	
	public override void ResetObject ()
	{
		StopAllCoroutines();
		switch(type) {
		// These types show mesh_alt, which must be set for them because it is not null-checked
		// here.
		case CollectibleType.COIN2:
		case CollectibleType.COLLECTION2:
			mesh.SetActive(false);
			mesh_alt.SetActive(true);
			break;
		default:
			mesh.SetActive(true);
			if (mesh_alt != null)
				mesh_alt.SetActive(false);
			break;
		}
		collider.enabled = true;
	}
	
	void PlayObjectAudio() {
		if (objectAudioID != string.Empty) {
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.COLLECTIBLE, objectAudioID, false);
		}
	}


}

/*
 * Caches the player on attach and enables the collider; detach clears it, kicks the body up and
 * forward and disables the collider. Trigger contacts activate TriggeredObjects while the player
 * can trigger.
 */
using UnityEngine;

public class GadgetItem : ItemObject 
{
	
	
	public PlayerPhysics.ItemFlags itemType;
	PlayerPhysics player;
	public override void ItemAttach ()
	{
		player = PlayerController.Instance.playerPhysics;
		if (collider) collider.enabled = true;
	}
	
	public override void ItemDetatch ()
	{
		player = null;
		rigidbody.AddForce(new Vector3(0,5,10),ForceMode.VelocityChange);
		if (collider) collider.enabled = false;
	}
	
	void OnTriggerEnter(Collider other) {
		if (!player.canTrigger)
			return;
		TriggeredObject obj = other.GetComponent<TriggeredObject>();
		if (obj != null && other.isTrigger)	
			obj.ActivateObject(player, Vector3.up);
	}
}

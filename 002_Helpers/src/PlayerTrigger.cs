/*
 * When the player can trigger, activates any entering TriggeredObject whose own collider is a
 * trigger, always passing Vector3.up.
 */
using UnityEngine;

public class PlayerTrigger : MonoBehaviour
{
    public PlayerPhysics player;

    void OnTriggerEnter(Collider other)
    {
        if (!player.canTrigger) return;

        TriggeredObject triggerObject = other.GetComponent<TriggeredObject>();
        if (triggerObject != null && triggerObject.collider.isTrigger)
            triggerObject.ActivateObject(player, Vector3.up);
    }
}

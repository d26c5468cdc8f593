/*
 * Level goal: spawning it shows the endgame helicopter at its position, and touching it disables
 * the trigger and queues the copter idle sound.
 */
using UnityEngine;

public class LevelEnd : TriggeredObject {

    public override void Spawn(Vector3 pos, Vector3 rot) {
        base.Spawn(pos, rot);
        HelicopterController.Instance.ShowCopterEndgame(transform.position);
    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        collider.enabled = false;

        AudioManager.Instance.PlayAudioQueued(AudioManager.SourceType.COPTER_ALT, "CopterIdle", true, 1f, 0.8f, 0f, 0f, 0f, 1f);
    }

    public override void ResetObject() {
        collider.enabled = true;
    }
}

/*
 * A spring pad that disables its trigger on touch and calls ActivateSpringer(12) on the player,
 * playing its sound only when that succeeds and the player is then airborne.
 */
using UnityEngine;

public class Springer : TriggeredObject {
    public Vector3 startOffset;

    public override void InitializeObject() {

    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        collider.enabled = false;

        if (player.ActivateSpringer(12) && player.State == PlayerPhysics.States.PhysicsState_Air) {
            PlayObjectAudio();
        }
    }

    public override void ResetObject() {
        collider.enabled = true;
    }

    private void PlayObjectAudio() {
        if (objectAudioID != string.Empty) {
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT, objectAudioID);
        }
    }
}

/*
 * A breakable obstacle that hides its mesh and collider, plays an optional effect and sound, and
 * reports its type to the player when touched. Missile hits and area activation destroy it as
 * well, and ResetObject brings the mesh and collider back.
 */
using UnityEngine;

public class Hazard : TriggeredObject {
    public enum HazardType {
        JUMP,
        SLIDE,
        SLIDE_UNDER
    }

    public HazardType type;

    public GameObject mesh;

    public bool sharedEffect;
    public string hazardEffect;

    public override bool MissileTargetable { get { return true; } }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        mesh.SetActive(false);
        collider.enabled = false;

        if (hazardEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedEffect, hazardEffect, mesh.transform.position);
        }

        // The player reacts to the hazard type; the return value is ignored here.
        player.ActivateHazard(type, transform.position);
        PlayObjectAudio();
    }

    public override void ActivateObjectRemote() {
        // JUMP hazards do not notify the player when shot.
        if (type != HazardType.JUMP) {
            PlayerController.Instance.playerPhysics.ActivateMissileHazard(1);
        }
        mesh.SetActive(false);
        collider.enabled = false;

        if (hazardEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedEffect, hazardEffect, mesh.transform.position);
        }


        PlayObjectAudio();
    }

    public override void ActivateObjectRemote(PlayerPhysics player, bool activateAll) {

        bool activate = false;
        // With activateAll false, JUMP and SLIDE_UNDER hazards stay in place.
        if (activateAll) {
            activate = true;
        }
        else if (type == HazardType.SLIDE) {            // only activate slide hazards
            activate = true;
        }

        if (activate) {
            mesh.SetActive(false);
            collider.enabled = false;

            if (hazardEffect != string.Empty) {
                EffectsManager.Instance.PlayEffect(sharedEffect, hazardEffect, mesh.transform.position);
            }

            PlayObjectAudio();
        }
    }

    public override void DeactivateObject() {

    }

    public override void ResetObject() {
        mesh.SetActive(true);
        collider.enabled = true;
    }

    /// <summary>
    /// Skips playback when no audio ID is set.
    /// </summary>
    private void PlayObjectAudio() {
        if (objectAudioID != string.Empty) {
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, objectAudioID);
        }
    }
}

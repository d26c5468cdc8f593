/*
 * A two-part hazard: a touch always removes the bottom piece, and the player's ActivateHazard
 * result then decides whether the top mesh is destroyed or knocked loose as a falling rigidbody.
 * Remote activation destroys both parts and, unless activateAll is set, sends a DESTROY action
 * message for the player. InitializeObject records the mesh's starting pose so ResetObject can
 * undo the fall.
 */
using UnityEngine;
using Welderix.Util;

public class SlideHazard : Hazard {
    public GameObject bottomMesh;

    public string objectAudioIDBottom;

    public bool sharedBottomEffect;
    public string hazardBottomEffect;
    
    private Vector3 meshStartPos;
    private Quaternion meshStartRot;

    public override void InitializeObject() {
        meshStartPos = mesh.transform.localPosition;
        meshStartRot = mesh.transform.localRotation;
    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        bottomMesh.SetActive(false);
        collider.enabled = false;

        if (hazardBottomEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedBottomEffect, hazardBottomEffect, bottomMesh.transform.position);
        }

        // True destroys the top mesh with its effect and sound; false lets it fall under physics
        // and plays the bottom sound.
        if (player.ActivateHazard(type, transform.position)) {
            mesh.SetActive(false);

            if (hazardEffect != string.Empty) {
                EffectsManager.Instance.PlayEffect(sharedEffect, hazardEffect, mesh.transform.position);
            }
            PlayObjectAudio(objectAudioID);
        }
        else {
            mesh.rigidbody.useGravity = true;
            mesh.rigidbody.isKinematic = false;
            // An explosion centered one unit from the mesh in a random direction, with force 100
            // and radius 10, tumbles it away.
            mesh.rigidbody.AddExplosionForce( 100, mesh.transform.position + Random.rotation * Vector3.forward, 10 );

            PlayObjectAudio(objectAudioIDBottom);
        }

        
    }

    public override void ActivateObjectRemote(PlayerPhysics player, bool activateAll) {
        mesh.SetActive(false);
        bottomMesh.SetActive(false);
        collider.enabled = false;

        if (hazardEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedEffect, hazardEffect, mesh.transform.position);
        }
        if (hazardBottomEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedBottomEffect, hazardBottomEffect, bottomMesh.transform.position);
        }

        if (!activateAll) {
            // Sent only for single activations, with a value of 1.0 and no land type.
            MessageRouter.Instance.SendMessage(new PlayerPhysics.PlayerActionMessage(player, PlayerPhysics.ActionType.DESTROY, 1.0f, PlayerPhysics.LandType.NULL));
        }
    }

    public override void DeactivateObject() {

    }

    /// <summary>
    /// Reverses the falling state: the mesh returns to its start position and rotation and becomes
    /// kinematic again.
    /// </summary>
    public override void ResetObject() {
        mesh.SetActive(true);
        mesh.transform.localPosition = meshStartPos;
        mesh.transform.localRotation = meshStartRot;
        mesh.rigidbody.useGravity = false;
        mesh.rigidbody.isKinematic = true;
        bottomMesh.SetActive(true);
        collider.enabled = true;
    }

    /// <summary>
    /// Plays the given key and skips empty IDs, which lets the two pieces use different sounds.
    /// </summary>
    private void PlayObjectAudio(string key) {
        if (key != string.Empty) {
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, key);
        }
    }
}

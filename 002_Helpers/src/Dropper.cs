/*
 * Drops a child object from an offset onto its spawn point after the player triggers it, timed so
 * it lands about when the player arrives. Spawn resets and places the object, ActivateObject shows
 * the dropped piece and starts the Drop coroutine, and ResetObject puts the piece back at its
 * offset.
 */
using UnityEngine;

public class Dropper : TriggeredObject {
    public float dropTimeMin;
    public float dropSpace;
    public Transform dropObject;
    public Vector3 dropOffset;

    public bool sharedEffect;
    public string dropEffect;

    public override void InitializeObject() {
        dropObject.localPosition = dropOffset;
        dropObject.rotation = Quaternion.identity;
    }

    public override void Spawn(Vector3 pos, Vector3 rot) {
        ResetObject();

        // The z position comes from Depth, not from the passed position.
        transform.position = new Vector3(pos.x, pos.y, 1 * Depth);
        dropObject.rotation = Quaternion.Euler(rot);
        Active = true;
        StartCoroutine("Recycle");
    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        dropObject.GetChild(0).gameObject.SetActive(true);
        collider.enabled = false;
        // The drop time is the lesser of dropTimeMin and the player's time to reach a point
        // dropSpace short of this object; e.g. 30 units away with dropSpace 10 at speed 20 gives 1
        // second.
        StartCoroutine("Drop", Mathf.Min(dropTimeMin, (transform.position.x - dropSpace - player.position.x) / player.velocity.x));
    }

    public override void ActivateObjectRemote(PlayerPhysics player, bool activateAll) {
        if (activateAll) {
            collider.enabled = false;
            StopAllCoroutines();
        }
    }

    public void StopDrop() {
        collider.enabled = false;
        StopAllCoroutines();
    }

    private System.Collections.IEnumerator Drop(float time) {
        float timer = time;
        // A constant velocity that covers -dropOffset in the given time, so the object ends near
        // its parent's origin.
        Vector3 moveSpeed = -dropOffset / timer;

        while (timer > 0) {
            float dt = Time.deltaTime;

            dropObject.position += moveSpeed * dt;

            timer -= dt;

            yield return 0;
        }

        // Snaps to the exact landing point, because frame steps can overshoot or undershoot the
        // remaining timer.
        dropObject.localPosition = Vector3.zero;

        EffectsManager.Instance.PlayEffect(sharedEffect, dropEffect, dropObject.position);
        PlayObjectAudio();
    }

    public override void ResetObject() {
        StopAllCoroutines();
        dropObject.GetComponent<TriggeredObject>().ResetObject();
        dropObject.localPosition = dropOffset;
        dropObject.GetChild(0).gameObject.SetActive(false);
        collider.enabled = true;
    }

    private void PlayObjectAudio() {
        if (objectAudioID != string.Empty) {
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, objectAudioID);
        }
    }
}

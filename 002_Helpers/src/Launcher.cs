/*
 * A geyser that, when touched, disables its trigger, plays a geyser effect and sound and launches
 * the player with strength 15, while it scrolls its lava texture every frame.
 */
using UnityEngine;

public class Launcher : TriggeredObject {
    public Vector3 startOffset;

    public float scrollSpeed = .75f;
    private float offset;
    private Transform lava;

    void Start() {
        // Without this child, the scroll in Update is skipped.
        lava = transform.FindChild("Geyser_Lava_01");
    }

    void Update() {

        if (lava) {
            offset -= scrollSpeed * Time.deltaTime;
            // Writes to the shared material, so every renderer that uses it scrolls too.
            lava.renderer.sharedMaterial.mainTextureOffset = new Vector2(0, offset);
        }

    }

    public override void InitializeObject() {

    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        collider.enabled = false;

        EffectsManager.Instance.PlayEffect(true, "Geyser", transform.position);
        player.ActivateLauncher(15);
        PlayObjectAudio();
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

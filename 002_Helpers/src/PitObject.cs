/*
 * A pit that scrolls its lava texture every frame; on touch it plays an optional effect near the
 * player and passes the player the pit center in world space.
 */
using UnityEngine;

public class PitObject : TriggeredObject {
    public Vector3 pitCenter;

    public bool sharedEffect;
    public string pitEffect;

    public float scrollSpeed = .2f;
    private float offset;
    private Transform lava;

    void Start() {
        lava = transform.FindChild("Pit_Lava_01");
    }

    void Update() {

        if (lava) {
            offset -= scrollSpeed*Time.deltaTime;
            lava.renderer.sharedMaterial.mainTextureOffset = new Vector2(0, offset);
        }

    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        if (pitEffect != string.Empty) {
            EffectsManager.Instance.PlayEffect(sharedEffect, pitEffect, player.position + new Vector3(0, 2, -15));
        }

        // pitCenter is local to this object; TransformPoint converts it to world coordinates.
        player.ActivatePit(transform.TransformPoint(pitCenter));
    }
}

/*
 * Stilt enemy: a hit hides both stilt renderers and plays a crate sound and a smash effect at the
 * left stilt, and a reset shows the stilts again.
 */
using UnityEngine;

public class EnemyTall : Enemy {
    public GameObject stiltLeft;
    public GameObject stiltRight;

    public override void ResetObject() {
        base.ResetObject();
        stiltLeft.renderer.enabled = true;
        stiltRight.renderer.enabled = true;
    }

    public override void ActivateHitEffects() {
        stiltLeft.renderer.enabled = false;
        stiltRight.renderer.enabled = false;
        AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, "Crate");
        EffectsManager.Instance.PlayEffect(true, "Stilt_Smash", stiltLeft.transform.position, Quaternion.Euler(transform.rotation.eulerAngles));
    }
}

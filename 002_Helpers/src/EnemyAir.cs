/*
 * An Enemy variant whose reset is the base reset and whose hit effects do nothing.
 */
using UnityEngine;


public class EnemyAir : Enemy
{
    public override void ResetObject() {
        base.ResetObject();
    }

    public override void ActivateHitEffects() {
    }
}

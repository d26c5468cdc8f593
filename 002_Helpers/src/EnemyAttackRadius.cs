/*
 * A trigger zone that, once the player enters, disables itself and asks its enemy to schedule an
 * attack; ResetObject re-arms it.
 */
using UnityEngine;

public class EnemyAttackRadius : TriggeredObject {
    public Enemy enemy;

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        Active = false;
        collider.enabled = false;
        enemy.ActivateAttack(player);
    }

    public override void ResetObject() {
        Active = true;
        collider.enabled = true;
    }
}

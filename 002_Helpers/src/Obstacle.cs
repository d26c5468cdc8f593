/*
 * A triggered object that overrides every hook with an empty body, so a touch gets no response
 * here.
 */
using UnityEngine;

public class Obstacle : TriggeredObject {

    public Obstacle() {

    }

    public override void InitializeObject() {

    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
    }

    public override void DeactivateObject() {

    }

    public override void ResetObject() {

    }
}

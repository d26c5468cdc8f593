/*
 * Drives an enemy: Spawn places and scales it by type, sets its collider offset, resets it and
 * plays the idle clip, then Recycle hides it once the camera is well past. An attack radius
 * trigger calls ActivateAttack, which schedules the attack clip shortly before the player arrives.
 * When the player or a missile hits it, the collider is disabled and PlayAnimDeath picks a clip or
 * ragdoll impulse from the enemy type and hit type. Ragdoll mode switches the child rigidbodies
 * between kinematic and physical.
 */
using UnityEngine;

public class Enemy : TriggeredObject
{
    /// <summary>
    /// How the player struck the enemy, as returned by player.ActivateEnemy; PlayAnimDeath branches
    /// on it.
    /// </summary>
    public enum EnemyHitType
    {
        GROUND,
        GROUND_SLIDE,
        GRIND_UP,
        GRIND_DOWN,
        AIR_FRONT,
        AIR_BACK,
        AIR_SLAM,
    }

    public enum EnemyType
    {
        GROUND,			// exclamation points
        GROUND_HIDE,	// bubble
        GROUND_UP,		// stilt whack
        GRIND_UP,		// grinder above
        GRIND_DOWN,		// grinder below
        FLOATING		// jetpacks
    }

    public SkinnedMeshRenderer meshBase;
    public Animation animBase;
    public Transform transBase;

    public EnemyAttackRadius attackRadius;

    /// <summary>
    /// Set only in Spawn; it stays GROUND until then.
    /// </summary>
    EnemyType enemyType;

    /// <summary>
    /// The bind-pose local position of transBase, captured in InitializeObject and restored when
    /// ragdoll is turned off.
    /// </summary>
    Vector3 startPos;

    public override bool MissileTargetable { get { return true; } }

    /// <summary>
    /// Scales that Spawn applies when the mega or mini cheat is on; mini overrides mega when both
    /// are set.
    /// </summary>
    private Vector3 cheatMegaEnemyScale = new Vector3(4, 4, 4);
    private Vector3 cheatMegaEnemyFloatingScale = new Vector3(3.8f, 3.8f, 3.8f);
    private Vector3 cheatMegaEnemyTallScale = new Vector3(3.1f, 3.1f, 3.1f);
    private Vector3 cheatMiniEnemyScale = new Vector3(1.8f, 1.8f, 1.8f);

    public EnemyType theEnemyType {
        get {
            return enemyType;
        }
    }

    /// <summary>
    /// Turns the player's arrival time into an attack delay that starts the attack 0.75 s early (1
    /// s for GRIND_DOWN), clamped at zero; e.g. 2 s away gives 1.25 s.
    /// </summary>
    public float GetAttackTime(float time) {
        switch (enemyType) {
            default:
                return Mathf.Max(time - 0.75f, 0);
            case EnemyType.GRIND_DOWN:
                return Mathf.Max(time - 1, 0);
        }
    }

    /// <summary>
    /// GROUND_HIDE has no case here, so its animation is left unchanged.
    /// </summary>
    public void PlayAnimIdle() {
        switch (enemyType) {
            case EnemyType.GROUND:
                animBase.Play("Ground_Idle_01", PlayMode.StopAll);
                break;
            case EnemyType.GROUND_UP:
                animBase.Play("Stilts_Idle_01", PlayMode.StopAll);
                break;
            case EnemyType.GRIND_UP:
                animBase.Play("Grind_Idle_01", PlayMode.StopAll);
                break;
            case EnemyType.GRIND_DOWN:
                animBase.Play("Grind_UpsideDown_Idle_01", PlayMode.StopAll);
                break;
            case EnemyType.FLOATING:
                animBase.Play("JetPack_Idle_01", PlayMode.StopAll);
                break;
        }
    }

    /// <summary>
    /// GROUND_HIDE and GROUND_UP have no attack clip.
    /// </summary>
    public void PlayAnimAttack() {
        switch (enemyType) {
            case EnemyType.GROUND:
                animBase.CrossFade("Ground_Attack_01", 0.1f);
                break;
            case EnemyType.GRIND_UP:
                animBase.Play("Grind_Attack_01");
                break;
            case EnemyType.GRIND_DOWN:
                animBase.Play("Grind_UpsideDown_Attack_01");
                break;
            case EnemyType.FLOATING:
                animBase.CrossFade("JetPack_Attack_01", 0.15f);
                break;
        }
    }

    public void PlayAnimDeath(EnemyHitType hitType, float force) {

        Vector3 forceVec = Vector3.zero;

        // GROUND and AIR_FRONT hits skip the shared hit effect; any other hit spawns it offset by
        // -1 on z.
        if( hitType != EnemyHitType.GROUND && hitType != EnemyHitType.AIR_FRONT) {
            EffectsManager.Instance.PlayEffect(true, "HenchmenHit", transBase.position + new Vector3(0, 0, -1.0f));
        }

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.ENVIRONMENT_OBJECT, "Henchmen");

        switch (enemyType) {
            case EnemyType.GROUND:
            case EnemyType.GROUND_HIDE:
                switch (hitType) {
                    case EnemyHitType.AIR_BACK:
                        animBase.Play("Ground_Squashed");
                        animBase.PlayQueued("Ground_Squashed_Idle_01");
                        break;
                    case EnemyHitType.AIR_SLAM:
                        // The horizontal share clamps force to 0.1..1 and the magnitude to
                        // 350..1000; e.g. force 0.5 gives (0.5, 1.5, 0) * 350 = (175, 525, 0).
                        forceVec = new Vector3(Mathf.Clamp(force, 0.1f, 1), 1.5f, 0) * Mathf.Clamp(force * 20, 350, 1000);
                        EnableRagdollPhysics(true, forceVec);
                        break;
                    case EnemyHitType.GROUND_SLIDE:
                        // e.g. force 0.5 gives x = clamp(625, 1000, 2000) = 1000, so only forces
                        // above 0.8 push harder.
                        forceVec = new Vector3(Mathf.Clamp(force * 1250, 1000, 2000), 500, -105);
                        EnableRagdollPhysics(true, forceVec);
                        break;
                    // Other hit types play no death clip here.
                    default:
                        break;
                }
                break;
            case EnemyType.GROUND_UP:
                ActivateHitEffects();
                // The x force scales with the force value and is clamped to 500..1000;
                // ActivateHitEffects lets subclasses react first.
                forceVec = new Vector3(Mathf.Clamp(force * 500, 500, 1000), 100, 200);
                EnableRagdollPhysics(true, forceVec);
                break;
            case EnemyType.GRIND_UP:
                switch (hitType) {
                    case EnemyHitType.AIR_BACK:
                        // forceVec is still zero here, so the ragdoll goes limp with no impulse.
                        EnableRagdollPhysics(true, forceVec);			// runs out of front
                        break;
                    case EnemyHitType.AIR_SLAM:
                        forceVec = new Vector3(350, -1000, 0);          // hit from top
                        EnableRagdollPhysics(true, forceVec);
                        break;
                    default:											// hit from side
                        break;
                }
                break;
            case EnemyType.GRIND_DOWN:
                switch (hitType) {
                    case EnemyHitType.AIR_SLAM:
                        forceVec = new Vector3(350, -1000, 0);          // hit from top
                        EnableRagdollPhysics(true, forceVec);
                        break;
                    default:											// hit from side
                        break;
                }
                break;
            case EnemyType.FLOATING:
                switch (hitType) {
                    case EnemyHitType.AIR_BACK:
                    case EnemyHitType.AIR_SLAM:
                        // Stops this GameObject's own Animation component before the ragdoll takes
                        // over.
                        animation.Stop();
                        forceVec = new Vector3(200, -1000, 0);           // jetpack slam always slams down
                        EnableRagdollPhysics(true, forceVec);
                        break;
                    default:                                             // all else just stays and just shoots
                        break;
                }
                break;
        }
    }

    public override void InitializeObject() {

        // Saved before anything moves, so EnableRagdollPhysics(false) can put the root back.
        startPos = transBase.localPosition;

        // initial call so character is at its bind pose
        animBase.Sample();
    }

    public void Spawn(Vector3 pos, Vector3 rot, EnemyType type) {
        pos.z = 1 * Depth;
        transform.position = pos;

        if (CheatManager.bEnemyMega) {
            if (type == EnemyType.FLOATING) {
                transform.localScale = cheatMegaEnemyFloatingScale;
            }
            else if (type == EnemyType.GROUND_UP) {
                transform.localScale = cheatMegaEnemyTallScale;
            }
            else {
                transform.localScale = cheatMegaEnemyScale;
            }
        }
        if (CheatManager.bEnemyMini) {
            transform.localScale = cheatMiniEnemyScale;
        }

        switch (type) {
            case EnemyType.GROUND:
            case EnemyType.GROUND_HIDE:
                // Only the ground types use rot.z, taking it as the X-axis angle.
                transform.rotation = Quaternion.Euler(new Vector3(rot.z, -90, 0));  // randomly rotatable
                GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
                break;
            case EnemyType.GROUND_UP:
                transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
                GetComponent<BoxCollider>().center = new Vector3(0, 2.5f, 0);
                break;
            case EnemyType.FLOATING:
                transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
                GetComponent<BoxCollider>().center = new Vector3(0, 2.5f, 0);
                break;
            case EnemyType.GRIND_DOWN:
                transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));      // upside down set in scene
                // The collider center sits below the pivot, unlike every other type.
                GetComponent<BoxCollider>().center = new Vector3(0, -0.5f, 0);
                break;
            default:
                transform.rotation = Quaternion.Euler(new Vector3(0, -90, 0));
                GetComponent<BoxCollider>().center = new Vector3(0, 0.5f, 0);
                break;
        }

        // Must be set before PlayAnimIdle, which switches on it.
        enemyType = type;

        ResetObject();
        // Makes the bodies kinematic again and puts the root at startPos after any earlier death.
        EnableRagdollPhysics(false, Vector3.zero);

        // Turns back on what Recycle switched off, so a reused enemy renders and animates again.
        meshBase.enabled = true;
        meshBase.updateWhenOffscreen = true;
        animBase.cullingType = AnimationCullingType.AlwaysAnimate;

        PlayAnimIdle();

        StartCoroutine("Recycle");
    }

    public override void ActivateObject(PlayerPhysics player, Vector3 normal) {
        collider.enabled = false;

        // The player picks the hit type from its own state; its speed times 0.035 becomes the
        // death force, e.g. speed 20 gives 0.7.
        EnemyHitType hitType = player.ActivateEnemy(enemyType, transform.position);

        PlayAnimDeath(hitType, player.speed * 0.035f);
    }

    /// <summary>
    /// On a missile hit it notifies the player's physics with argument 2, disables both triggers
    /// and dies as a slam with force 0.25.
    /// </summary>
    public override void ActivateObjectRemote() {
        PlayerController.Instance.playerPhysics.ActivateMissileHazard(2);

        collider.enabled = false;
        if (attackRadius != null) {
            attackRadius.collider.enabled = false;
            attackRadius.Active = false;
        }

        PlayAnimDeath(EnemyHitType.AIR_SLAM, 0.25f);
    }

    /// <summary>
    /// Same as the missile path, but without notifying the player.
    /// </summary>
    public override void ActivateObjectRemote(PlayerPhysics player, bool activateAll) {
        collider.enabled = false;
        if (attackRadius != null) {
            attackRadius.collider.enabled = false;
            attackRadius.Active = false;
        }

        PlayAnimDeath(EnemyHitType.AIR_SLAM, 0.25f);
    }

    /// <summary>
    /// Stops Recycle and any pending DelayedAttack; Spawn starts Recycle again afterwards.
    /// </summary>
    public override void ResetObject() {
        Active = true;
        collider.enabled = true;

        if (attackRadius != null) {
            attackRadius.ResetObject();
        }

        StopAllCoroutines();
    }

    // called by attack radius
    public void ActivateAttack(PlayerPhysics player) {
        // Seconds until the player reaches this enemy's x at its current horizontal velocity.
        float time = (transform.position.x - player.position.x) / player.velocity.x;
        // Cancels any attack already scheduled, so only one plays.
        StopCoroutine("DelayedAttack");
        StartCoroutine("DelayedAttack", GetAttackTime(time));
    }

    private System.Collections.IEnumerator DelayedAttack(float delay) {
        yield return new WaitForSeconds(delay);
        PlayAnimAttack();
    }

    public virtual void ActivateHitEffects() {

    }

    /// <summary>
    /// With enable on, the collider and animation are switched off and every child rigidbody
    /// collides and falls under gravity, with the impulse applied to transBase's rigidbody. With it
    /// off, all of this is reversed and transBase returns to startPos.
    /// </summary>
    public void EnableRagdollPhysics(bool enable, Vector3 force) {
        collider.enabled = !enable;
        animBase.enabled = !enable;
        Rigidbody[] bodies = animBase.GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody body in bodies) {
            body.detectCollisions = enable;
            body.useGravity = enable;
            body.isKinematic = !enable;
        }

        if (enable) {
            transBase.rigidbody.AddForce(force, ForceMode.Impulse);
        } else {
            transBase.localPosition = startPos;
        }
    }


    private System.Collections.IEnumerator Recycle() {
        
        // Polls every second until the camera is at least 80 units past on x while the level is in
        // the GAME state.
        while( Camera.main.transform.position.x - transform.position.x < 80 ||
                LevelManager.State != LevelManager.LevelState.GAME) {
            yield return new WaitForSeconds(1);
        }

        yield return new WaitForSeconds(1);

        meshBase.enabled = false;

        meshBase.updateWhenOffscreen = false;
        animBase.cullingType = AnimationCullingType.BasedOnRenderers;

        // Clears the base class's active flag once rendering and animation upkeep are switched
        // off.
        _active = false;

    }
}

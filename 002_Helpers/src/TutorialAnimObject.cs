/*
 * Poses a tutorial illustration one still moment at a time instead of letting clips play freely.
 * PlayAnim clears every particle system and starts a base clip. PlayVFXAnim advances one particle
 * system to a fixed time. PlayPlayerAnim and PlayEnemyAnim sample a single pose from a named clip,
 * and PlayFingerAnim toggles the finger and input sprites. Each enum value maps to a clip name or
 * particle system plus a fixed time.
 */
using UnityEngine;

public class TutorialAnimObject : MonoBehaviour
{
    /// <summary>
    /// Poses for PlayPlayerAnim. Several share one clip at different times; for example, SLAM_ENTRY
    /// and SLAM sample the same clip at 0.125 and 0.25.
    /// </summary>
    public enum PlayerTutorialAnim
    {
        AIR,
        BOOST,
        GROUND,
        GRIND,
        GRIND_UP,
        FLIP_BACK,
        FLIP_FRONT,
        JUMP,
        SLAM_ENTRY,
        SLAM,
        SLIDE,
        BAIL_ENTRY,
        BAIL,
        BONK_ENTRY,
        BONK
    }

    /// <summary>
    /// Effect steps for PlayVFXAnim. The _1 and _2 values share a particle system, and the _2 step
    /// is simulated twice as far (boost 0.1 and 0.2, rock 0.07 and 0.14).
    /// </summary>
    public enum VFXTutorialAnim
    {
        BOOST_1,
        BOOST_2,
        ROCK_1,
        ROCK_2,
        HENCHMEN,
        DIAMOND,
        FILE
    }

    /// <summary>
    /// Poses for PlayEnemyAnim. DEATH_1 and DEATH_2 are two times, 0.5 and 0.75, in the same attack
    /// clip.
    /// </summary>
    public enum EnemyTutorialAnim
    {
        DEATH_1,
        DEATH_2,
        GROUND,
        GRIND_1,
        GRIND_2,
        GRIND_UP
    }

    /// <summary>
    /// Finger states for PlayFingerAnim. Each value sets all six sprites, and NONE hides them all.
    /// </summary>
    public enum FingerTutorialAnim
    {
        BOTH_UP,
        BOTH_DOWN,
        LEFT_UP,
        LEFT_DOWN,
        RIGHT_UP,
        RIGHT_DOWN,
        NONE
    }


    /// <summary>
    /// Host for the clip that PlayAnim plays. animPlayer and animEnemy are only sampled, never
    /// played.
    /// </summary>
    public Animation animBase;

    public Animation animPlayer;
    public Animation animEnemy;

    /// <summary>
    /// Each side has a raised finger, a pressed finger and an input marker, and PlayFingerAnim
    /// switches between them.
    /// </summary>
    public UISprite spriteFingerLeft;
    public UISprite spriteFingerLeftDown;
    public UISprite spriteInputLeft;

    public UISprite spriteFingerRight;
    public UISprite spriteFingerRightDown;
    public UISprite spriteInputRight;

    public ParticleSystem boostVFX;
    public ParticleSystem rockVFX;
    public ParticleSystem henchmenVFX;
    public ParticleSystem diamondVFX;
    public ParticleSystem fileVFX;


    /// <summary>
    /// Clears every effect before starting the clip with StopAll, so particles from a previous step
    /// don't carry into the new one.
    /// </summary>
    public void PlayAnim(string anim)
    {
        rockVFX.Clear();
        boostVFX.Clear();
        henchmenVFX.Clear();
        diamondVFX.Clear();
        fileVFX.Clear();
        animBase.Play(anim, PlayMode.StopAll);
    }

    
    /// <summary>
    /// Simulate restarts the system by default and advances it by the given seconds. Repeated calls
    /// therefore show the same moment instead of adding up.
    /// </summary>
    public void PlayVFXAnim(VFXTutorialAnim vfx)
    {
        ParticleSystem particle = null;
        float forward = 0.0f;

        switch (vfx)
        {
            case VFXTutorialAnim.BOOST_1: particle = boostVFX; forward = 0.1f; break;
            case VFXTutorialAnim.BOOST_2: particle = boostVFX; forward = 0.2f; break;
            case VFXTutorialAnim.ROCK_1: particle = rockVFX; forward = 0.07f; break;
            case VFXTutorialAnim.ROCK_2: particle = rockVFX; forward = 0.14f; break;
            case VFXTutorialAnim.HENCHMEN: particle = henchmenVFX; forward = 0.1f; break;
            case VFXTutorialAnim.DIAMOND: particle = diamondVFX; forward = 0.1f; break;
            case VFXTutorialAnim.FILE: particle = fileVFX; forward = 0.1f; break;
            // Unlisted values leave particle null, and the call does nothing.
            default:
                break;
        }

        if (particle != null)
        {
            particle.Simulate(forward);
        }
    }

    /// <summary>
    /// Clear removes the system's live particles, so BOOST_1 and BOOST_2 both clear the same
    /// boostVFX.
    /// </summary>
    public void StopVFXAnim(VFXTutorialAnim vfx)
    {
        ParticleSystem particle = null;

        switch (vfx)
        {
            case VFXTutorialAnim.BOOST_1: particle = boostVFX; break;
            case VFXTutorialAnim.BOOST_2: particle = boostVFX; break;
            case VFXTutorialAnim.ROCK_1: particle = rockVFX; break;
            case VFXTutorialAnim.ROCK_2: particle = rockVFX; break;
            case VFXTutorialAnim.HENCHMEN: particle = henchmenVFX; break;
            case VFXTutorialAnim.DIAMOND: particle = diamondVFX; break;
            case VFXTutorialAnim.FILE: particle = fileVFX; break;
            default:
                break;
        }

        if (particle != null)
        {
            particle.Clear();
        }

    }

    /// <summary>
    /// Samples one pose at the given time into the clip.
    /// </summary>
    public void PlayPlayerAnim(PlayerTutorialAnim newAnim)
    {
        string aName = string.Empty;
        // Time in seconds into the clip. Cases that set none sample the first frame.
        float forward = 0.0f;

        switch (newAnim)
        {
            case PlayerTutorialAnim.AIR: aName = "Ollie_High_Air"; break;
            case PlayerTutorialAnim.BOOST: aName = "Nav_Boost"; break;
            case PlayerTutorialAnim.GROUND: aName = "Nav_F"; break;
            case PlayerTutorialAnim.GRIND: aName = "Grind_5-0"; break;
            case PlayerTutorialAnim.GRIND_UP: aName = "Grind_Hang"; forward = 0.25f; break;
            case PlayerTutorialAnim.FLIP_BACK: aName = "Flip_Back_Entry"; forward = 0.25f; break;
            case PlayerTutorialAnim.FLIP_FRONT: aName = "Flip_Front_Entry"; forward = 0.25f; break;
            case PlayerTutorialAnim.JUMP: aName = "Ollie_High_Up"; break;
            case PlayerTutorialAnim.SLAM_ENTRY: aName = "Ollie_Air_Slam"; forward = 0.125f; break;
            case PlayerTutorialAnim.SLAM: aName = "Ollie_Air_Slam"; forward = 0.25f; break;
            case PlayerTutorialAnim.SLIDE: aName = "Nav_Slide_Entry"; forward = 0.2f; break;
            case PlayerTutorialAnim.BAIL_ENTRY: aName = "Grind_Hang_Entry"; forward = 0.06f; break;
            case PlayerTutorialAnim.BAIL: aName = "Ollie_Bonk"; forward = 0.12f; break;
            case PlayerTutorialAnim.BONK_ENTRY: aName = "Nav_Bonk"; forward = 0.06f; break;
            case PlayerTutorialAnim.BONK: aName = "Nav_Bonk"; forward = 0.2f; break;
        }

        // SampleAnimation poses animPlayer's object at that time without playing the clip, so the
        // pose holds until the next call.
        animPlayer.gameObject.SampleAnimation(animPlayer[aName].clip, forward);
    }

    public void PlayEnemyAnim(EnemyTutorialAnim newAnim)
    {
        string aName = string.Empty;
        float forward = 0.0f;

        switch (newAnim)
        {
            case EnemyTutorialAnim.DEATH_1: aName = "Ground_Attack_01"; forward = 0.5f; break;
            case EnemyTutorialAnim.DEATH_2: aName = "Ground_Attack_01"; forward = 0.75f; break;
            case EnemyTutorialAnim.GROUND: aName = "Ground_Idle_01"; break;
            case EnemyTutorialAnim.GRIND_1: aName = "Grind_Idle_01"; forward = 0.1f; break;
            case EnemyTutorialAnim.GRIND_2: aName = "Grind_Attack_01"; forward = 0.25f; break;
            case EnemyTutorialAnim.GRIND_UP: aName = "Grind_UpsideDown_Idle_01"; forward = 0.1f; break;
        }

        // The same one-frame sampling as for the player, applied to animEnemy's object.
        animEnemy.gameObject.SampleAnimation(animEnemy[aName].clip, forward);
    }

    public void PlayFingerAnim(FingerTutorialAnim newAnim)
    {
        // Up states show only the raised finger, with no input marker. Down states swap to the
        // pressed finger and turn on the input marker for that side.
        switch (newAnim)
        {
            case FingerTutorialAnim.BOTH_UP:
                spriteFingerLeft.enabled = true;
                spriteFingerLeftDown.enabled = false;
                spriteFingerRight.enabled = true;
                spriteFingerRightDown.enabled = false;
                spriteInputLeft.enabled = false;
                spriteInputRight.enabled = false;
                break;
            case FingerTutorialAnim.BOTH_DOWN:
                spriteFingerLeft.enabled = false;
                spriteFingerLeftDown.enabled = true; 
                spriteFingerRight.enabled = false;
                spriteFingerRightDown.enabled = true;
                spriteInputLeft.enabled = true;
                spriteInputRight.enabled = true;
                break;
            case FingerTutorialAnim.LEFT_UP:
                spriteFingerLeft.enabled = true;
                spriteFingerLeftDown.enabled = false;
                spriteFingerRight.enabled = false;
                spriteFingerRightDown.enabled = false;
                spriteInputLeft.enabled = false;
                spriteInputRight.enabled = false;
                break;
            case FingerTutorialAnim.LEFT_DOWN:
                spriteFingerLeft.enabled = false;
                spriteFingerLeftDown.enabled = true;
                spriteFingerRight.enabled = false;
                spriteFingerRightDown.enabled = false;
                spriteInputLeft.enabled = true;
                spriteInputRight.enabled = false;
                break;
            case FingerTutorialAnim.RIGHT_UP:
                spriteFingerLeft.enabled = false;
                spriteFingerLeftDown.enabled = false;
                spriteFingerRight.enabled = true;
                spriteFingerRightDown.enabled = false;
                spriteInputLeft.enabled = false;
                spriteInputRight.enabled = false;
                break;
            case FingerTutorialAnim.RIGHT_DOWN:
                spriteFingerLeft.enabled = false;
                spriteFingerLeftDown.enabled = false; 
                spriteFingerRight.enabled = false;
                spriteFingerRightDown.enabled = true;
                spriteInputLeft.enabled = false;
                spriteInputRight.enabled = true;
                break;
            case FingerTutorialAnim.NONE:
                spriteFingerLeft.enabled = false;
                spriteFingerLeftDown.enabled = false;
                spriteFingerRight.enabled = false;
                spriteFingerRightDown.enabled = false;
                spriteInputLeft.enabled = false;
                spriteInputRight.enabled = false;
                break;
        }
    }
}

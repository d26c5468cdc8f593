/*
 * Shows left and right control hints that change with the player's physics state, fade out after a
 * delay, and can pulse to teach a tutorial challenge. PrepareEnablePanel shows the hints and
 * starts DelayedHide. UpdateControls is fed state changes and swaps sprites and rotations.
 * HighlightControls sets tutorialChallenge and then runs UpdateControls, which restarts
 * PulseControls for that challenge. isVisible gates UpdateControls and is cleared when the fade
 * ends. tutorialChallenge decides whether a return from bail or death restarts the auto-hide, and
 * StopHighlight clears it and halts pulsing.
 */
using System.Collections;

using UnityEngine;

public class PanelControls : _PanelBase
{
    /// <summary>
    /// Seconds the hints stay at half alpha before DelayedHide fades them out over one more second.
    /// </summary>
    private const float TIME_VISIBLE = 8.0f;
    /// <summary>
    /// Vertical local position of both hint buttons.
    /// </summary>
    private const float FINGER_HEIGHT = -150.0f;
    private const float WIDTH_GUIDE = 275.0f;

    public Animation panelAnim;

    public UISprite spriteButtonLeft;
    public UISprite spriteButtonRight;

    public ParticleSystem pulseVFXLeft;
    public ParticleSystem pulseVFXRight;

	public Transform buttonLeft;
	public Transform buttonRight;


    /// <summary>
    /// Set on enable or highlight and cleared at the end of DelayedHide. While it is false,
    /// UpdateControls ignores state changes.
    /// </summary>
    private bool isVisible = false;

    /// <summary>
    /// The challenge being taught. ChallengeType.NULL means no highlight, which lets the bail or
    /// death path restart the auto-hide.
    /// </summary>
    private ObjectiveManager.ChallengeType tutorialChallenge;
    /// <summary>
    /// Grinding flag captured in UpdateControls for PulseControls, which highlights GRIND_SWITCH on
    /// the ground only while grinding.
    /// </summary>
    private bool isGrinding = false;

    public PanelControls()
	{
	}

    public override void InitializePanel()
    {
        // Entry and exit go on layer 2, so a StopSameLayer play of a clip on another layer leaves
        // them running.
        panelAnim["PanelControls_Entry"].layer = 2;
        panelAnim["PanelControls_Exit"].layer = 2;
    }

    public override void PrepareEnablePanel(bool instant)
    {
        isVisible = true;
        // An earlier auto-hide may have faded the hints out, so they start at half alpha again.
        spriteButtonLeft.alpha = 0.5f;
        spriteButtonRight.alpha = 0.5f;
        // StopAll resets any running clip. Pulse_Stop is then played with StopSameLayer, which
        // stops only clips that share its layer.
        panelAnim.Play("PanelControls_Entry", PlayMode.StopAll);
        panelAnim.Play("PanelControls_Pulse_Stop", PlayMode.StopSameLayer);

        // The buttons sit at the screen edges. With a relative width of 1280 they go to x = -640
        // and x = 640.
        float screenOffset = UIManager.RelativeSize.x;
        buttonLeft.localPosition = new Vector3(-screenOffset / 2f, FINGER_HEIGHT, 0f);
        buttonRight.localPosition = new Vector3(screenOffset / 2f, FINGER_HEIGHT, 0f);

        StartCoroutine("DelayedHide");
    }

    public override void PrepareDisablePanel(bool instant)
    {
        // An instant disable skips the exit animation. In both cases coroutines stop, which halts
        // the fade and any pulse.
        if (!instant)
        {
            panelAnim.Play("PanelControls_Exit");
        }

        StopAllCoroutines();
    }

    public void StopHighlight()
    {
        // With the challenge cleared, later bail or death recoveries restart the auto-hide again.
        tutorialChallenge = ObjectiveManager.ChallengeType.NULL;
        panelAnim.Play("PanelControls_Pulse_Stop", PlayMode.StopSameLayer);
        StopCoroutine("PulseControls");

        pulseVFXLeft.Stop();
        pulseVFXRight.Stop();
    }

    public void HighlightControls(ObjectiveManager.ChallengeType challenge)
    {
        // Stops a pending DelayedHide and any old pulse, so a highlighted panel stays at half
        // alpha instead of fading.
        StopAllCoroutines();

        tutorialChallenge = challenge;
        isVisible = true;
        spriteButtonLeft.alpha = 0.5f;
        spriteButtonRight.alpha = 0.5f;

        var player = PlayerController.Instance.playerPhysics;

        // Runs the state update with the player's current states, so the sprites and pulse match
        // the moment of the call.
        UpdateControls(player, player.State, player.PrevState);
    }
    
    public void UpdateControls(PlayerPhysics player, PlayerPhysics.States newState, PlayerPhysics.States prevState)
    {
		if (!isVisible)
        {
			return;
		}

        // Coming out of a bail or death brings the hints back at half alpha with the entry
        // animation. The 8-second hide restarts only when no tutorial challenge is set.
        switch (prevState)
        {
            case PlayerPhysics.States.PhysicsState_Bail:
            case PlayerPhysics.States.PhysicsState_Death:
                spriteButtonLeft.alpha = 0.5f;
                spriteButtonRight.alpha = 0.5f;
                panelAnim.Play("PanelControls_Entry", PlayMode.StopAll);

                if (tutorialChallenge == ObjectiveManager.ChallengeType.NULL)
                {
                    StartCoroutine("DelayedHide");
                }
                break;
        }
        
        switch (newState)
        {
            // On the ground the left button shows the swipe sprite, unrotated. The right button
            // depends on the grind flags, and GrindingUpsideDown is checked first so it wins over
            // Grinding.
            case PlayerPhysics.States.PhysicsState_Ground:
                spriteButtonLeft.spriteName = "UI_Tutorial_SwipeButton";
                spriteButtonLeft.cachedTransform.localRotation = Quaternion.identity;

                if (player.IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.GrindingUpsideDown))
                {
                    spriteButtonRight.spriteName = "UI_Tutorial_SpinButton";
                    spriteButtonRight.cachedTransform.localRotation = Quaternion.Euler(0, 180, 90);
                }
                else if (player.IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Grinding))
                {
                    spriteButtonRight.spriteName = "UI_Tutorial_SpinButton";
                    spriteButtonRight.cachedTransform.localRotation = Quaternion.Euler(0, 0, 270);
                }
                else
                {
                    spriteButtonRight.spriteName = "UI_Tutorial_SwipeButton";
                    spriteButtonRight.cachedTransform.localRotation = Quaternion.Euler(0, 0, 270);
                }

                break;
            // In the air both buttons show the spin sprite, with the left one mirrored by a 180
            // degree Y rotation.
            case PlayerPhysics.States.PhysicsState_Air:
                spriteButtonLeft.spriteName = "UI_Tutorial_SpinButton";
                spriteButtonLeft.cachedTransform.localRotation = Quaternion.Euler(0, 180, 0);

                spriteButtonRight.spriteName = "UI_Tutorial_SpinButton";
                spriteButtonRight.cachedTransform.localRotation = Quaternion.Euler(0, 0, 0);
                break;
            // Idle leaves the sprites as they were.
            case PlayerPhysics.States.PhysicsState_Idle:
                break;
            // Any other state plays the exit clip and stops coroutines, including DelayedHide.
            // isVisible stays true, so later updates still apply.
            default:
                StopAllCoroutines();
                panelAnim.Play("PanelControls_Exit", PlayMode.StopAll);
                break;
        }

        if (tutorialChallenge != ObjectiveManager.ChallengeType.NULL)
        {
            // The grind flag is read here because PulseControls receives only the state.
            isGrinding = player.IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Grinding);

            // PulseControls is restarted on every update so the pulse follows the latest state. It
            // can loop forever, so it is stopped by name first.
            StopCoroutine("PulseControls");
            StartCoroutine("PulseControls", newState);
        }
    }

    /// <summary>
    /// Chooses which side to pulse from the state and tutorialChallenge. On the ground, JUMP, SLAM,
    /// BACKFLIP and FRONTFLIP pulse the left side, DESTROY the right, and GRIND_SWITCH the right
    /// only while grinding. In the air, BACKFLIP holds the left, FRONTFLIP the right and SLAM both.
    /// Hold and both-side cases start a looping clip and particles, then end. Single taps loop
    /// forever, emitting one particle per second until stopped.
    /// </summary>
    private IEnumerator PulseControls(PlayerPhysics.States newState)
    {
        bool bLeft = false;
        bool bRight = false;
        bool bHold = false;

        pulseVFXLeft.Stop();
        pulseVFXRight.Stop();

        switch (newState)
        {
            case PlayerPhysics.States.PhysicsState_Ground:
                switch (tutorialChallenge)
                {
                    case ObjectiveManager.ChallengeType.JUMP:
                    case ObjectiveManager.ChallengeType.SLAM:
                    case ObjectiveManager.ChallengeType.BACKFLIP:
                    case ObjectiveManager.ChallengeType.FRONTFLIP:
                        bLeft = true;
                        break;
                    case ObjectiveManager.ChallengeType.DESTROY:
                        bRight = true;
                        break;
                    case ObjectiveManager.ChallengeType.GRIND_SWITCH:
                        if (isGrinding)
                        {
                            bRight = true;
                        }
                        break;
                }
                break;
            case PlayerPhysics.States.PhysicsState_Air:
                switch (tutorialChallenge)
                {
                    case ObjectiveManager.ChallengeType.BACKFLIP:
                        bLeft = true;
                        bHold = true;
                        break;
                    case ObjectiveManager.ChallengeType.FRONTFLIP:
                        bRight = true;
                        bHold = true;
                        break;
                    case ObjectiveManager.ChallengeType.SLAM:
                        bLeft = true;
                        bRight = true;
                        bHold = true;
                        break;
                }
                break;
        }

        if (bLeft && bRight)
        {
            panelAnim.Play("PanelControls_Pulse_Both", PlayMode.StopSameLayer);

            pulseVFXLeft.Play();
            pulseVFXRight.Play();
        }
        else if (bLeft)
        {
            if (bHold)
            {
                panelAnim.Play("PanelControls_Pulse_Left", PlayMode.StopSameLayer);

                pulseVFXLeft.Play();
            }
            else
            {
                // Emits one particle per second: the timer counts down by frame time, then resets
                // to 1. At 60 fps about 60 frames pass between emits.
                float timer = 1f;

                panelAnim.Play("PanelControls_Pulse_Left_Finger", PlayMode.StopSameLayer);

                while (true)
                {
                    while (timer > 0f)
                    {
                        timer -= Time.deltaTime;

                        yield return null;
                    }

                    pulseVFXLeft.Emit(1);

                    timer = 1f;
                }
            }
        }
        else if (bRight)
        {
            if (bHold)
            {
                panelAnim.Play("PanelControls_Pulse_Right", PlayMode.StopSameLayer);

                pulseVFXRight.Play();
            }
            else
            {
                float timer = 1f;

                panelAnim.Play("PanelControls_Pulse_Right_Finger", PlayMode.StopSameLayer);

                while (true)
                {
                    while (timer > 0f)
                    {
                        timer -= Time.deltaTime;

                        yield return null;
                    }

                    pulseVFXRight.Emit(1);

                    timer = 1f;
                }
            }
        }
        else
        {
            // No side applies, for example in the Idle state or with JUMP while in the air, so the
            // pulse clip is stopped.
            panelAnim.Play("PanelControls_Pulse_Stop");
        }
    }

    private IEnumerator DelayedHide()
    {
        // Fades from alpha 0.5 to 0 over one second. The rate is 0.5 / 1 = 0.5 per second, so a
        // 0.1 s frame lowers alpha by 0.05.
        yield return new WaitForSeconds(TIME_VISIBLE);

        float timer = 1f;
        float rate = 0.5f / timer;
        float alpha = 0.5f;
        while (timer > 0f)
        {
            float dt = Time.deltaTime;
            timer -= dt;
            alpha -= rate * dt;
            
            spriteButtonLeft.alpha = alpha;
            spriteButtonRight.alpha = alpha;

            yield return null;
        }

        // Snaps to exactly zero, because the last frame can overshoot the timer and leave alpha
        // slightly off zero.
        spriteButtonLeft.alpha = 0f;
        spriteButtonRight.alpha = 0f;

        // From here UpdateControls stops reacting until the next enable or highlight.
        isVisible = false;
    }
}

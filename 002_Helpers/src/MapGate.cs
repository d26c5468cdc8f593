/*
 * Shows the badge gate in front of a map world and handles taps on it. Enable positions the gate
 * and colours it from its state and badge count. UpdateProgress later animates a change of state
 * through the DelayedProgress coroutine. The tap handler reads the stored state to decide whether
 * DelayedUnlock runs. DelayedUnlock compares the player's badges with the world's requirement,
 * saves the unlock and moves the UI to the map progress menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapGate : MonoBehaviour
{
    /// <summary>
    /// UNLOCKED hides the gate, AVAILABLE lets a tap attempt the unlock, and UNAVAILABLE shows it
    /// dimmed and answers taps with the back sound.
    /// </summary>
    public enum GateState : int
    {
        UNLOCKED = 0,
        AVAILABLE,
        UNAVAILABLE
    }

    public UILabel labelBadges;
    public UISprite spriteBadge;
    public UISprite spriteBadgeBkg;
    public UISprite spriteGate;

    private int _worldIndex;
    private GateState _state; 

    public void Enable(GateState state, int world, int badges, Transform parent, Vector3 pos)
    {
        bool activeState = false;
        _worldIndex = world;

        _state = state;
        // Starts as white. UNLOCKED makes it fully transparent, and UNAVAILABLE darkens it to a
        // quarter with full alpha, so white becomes (0.25, 0.25, 0.25, 1). The same colour then
        // goes to the label and to every gate sprite.
        Color curColor = Color.white;

        //AVAILABLE, UNLOCKED, UNAVAILABLE
        switch (_state)
        {
            case GateState.AVAILABLE:
                activeState = true;
                break;
            case GateState.UNLOCKED:
                curColor.a = 0.0f;
                activeState = false;
                break;
            case GateState.UNAVAILABLE:
                curColor *= 0.25f;
                curColor.a = 1.0f;

                spriteGate.color = curColor;
                activeState = true;
                break;
        }

        // MapWorld passes the world's badge requirement here, so that is the number the label
        // shows.
        labelBadges.text = badges.ToString();
        labelBadges.color = curColor;
        spriteGate.color = curColor;

        spriteBadge.color = curColor;
        spriteBadgeBkg.color = curColor;

        // An UNLOCKED gate is deactivated here, so UpdateProgress ignores it from then on.
        this.gameObject.SetActive(activeState);
        this.transform.parent = parent;
        this.transform.localPosition = pos;
        // Tells NGUI the parent changed, so the widgets refresh under their new panel.
        NGUITools.MarkParentAsChanged(this.gameObject);
    }

    public void UpdateProgress(GateState state)
    {
        // Coroutines cannot start on an inactive object, so state changes sent to a hidden gate
        // are dropped.
        if (this.gameObject.activeSelf)
        {
            StartCoroutine("DelayedProgress", state);
        }
    }

    private IEnumerator DelayedProgress(GateState state)
    {
        switch (state)
        {
            case GateState.UNLOCKED:
                // Squashes the badge background to zero width over 0.1 s and waits for it to
                // finish. Only then is every part made invisible and the collider turned off, so
                // the gate takes no more taps.
                TweenScale.Begin(spriteBadgeBkg.gameObject, 0.1f, new Vector3(0.0f, 1.0f, 1.0f));
                yield return new WaitForSeconds(0.1f);

                spriteBadgeBkg.alpha = 0.0f;
                spriteBadge.alpha = 0.0f;
                labelBadges.alpha = 0.0f;
                spriteGate.alpha = 0.0f;
                this.collider.enabled = false;
                break;
            case GateState.AVAILABLE:
                // Restores full white and enables the collider. An UNAVAILABLE state has no case
                // here, so only the stored state changes.
                spriteGate.color = Color.white;
                spriteBadge.color = Color.white;
                spriteBadgeBkg.color = Color.white;
                labelBadges.color = Color.white;
                this.collider.enabled = true;
                break;
        }
        _state = state;
        yield return 0;
    }

    //===============================
    //UI Interface functions    
    //===============================
    void OnButton_AttemptUnlock()
    {
        // An UNLOCKED gate does nothing. _state comes from Enable or from the last DelayedProgress
        // run.
        switch (_state)
        {
            case GateState.AVAILABLE:
                AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm");
                StartCoroutine("DelayedUnlock");

                break;
            case GateState.UNAVAILABLE:
                AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
                break;
        }
    }

    private IEnumerator DelayedUnlock()
    {
        // The requirement belongs to this gate's world and is compared with the save's BadgeTotal.
        if (GameManager.SaveData.BadgeTotal >= GameManager.PersistentData.WorldData[_worldIndex].BadgeRequirement)
        {
            GameManager.SaveData.UnlockGate(_worldIndex);
            GameManager.SaveData.Save();
            // Waits one frame after saving. MapProgressState is set before the menu transition, so
            // it is already in place when MAP_PROGRESS opens.
            yield return 0;

            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Purchase");
            GameManager.PersistentData.MapProgressState = UIMapManager.MapProgressState.UNLOCK_WORLD;
            UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.MAP_PROGRESS);
        }
        else
        {
            UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupNoBadgesTitle", "PopupNoBadgesInfo");
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
        }
    }
}

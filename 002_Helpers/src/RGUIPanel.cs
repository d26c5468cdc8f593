/*
 * An NGUI panel that shows and hides itself in one of three ways: at once (NULL), after a fixed
 * wait (ANIM), or by a TweenPosition move (TWEEN). Each show or hide calls the _PanelBase
 * component's Prepare hook first and its EnablePanel or DisablePanel hook when the move ends.
 * Disable also sets InTransition until that point. Initialize must run first, because it records
 * the on position and finds the _PanelBase the other methods use.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[AddComponentMenu("RGUI/RGUIPanel")]
public class RGUIPanel : UIPanel
{
    public enum DisplayMethod { NULL, ANIM, TWEEN }

    public UIAnchor.Side        anchor                      = UIAnchor.Side.Center;
    public DisplayMethod        displayMethod;

    public bool                 showOnLoad;                 // When disabled, GO disables on awake (able to pre-arrange through editor)
    public bool                 reverseOutro;               // Reverse the outro

    public float                introPosDuration            = 0.25f;    // duration for intro animation
    public float                outroPosDuration            = 0.25f;    // duration for outro animation
    public UITweener.Method     introPosMethod;
    public UITweener.Method     outroPosMethod;

    public Vector3              fromPosition                = Vector3.zero;                 // Position at start of tween
    public Vector3              toPosition                  = Vector3.zero;                 // Position at end of tween
    public Vector3              offPosition                 = new Vector3(0, 4096f, 0);     // Position when tweening or animation is done
    /// <summary>
    /// Resolved in Initialize: the scene placement for NULL and ANIM, and toPosition for TWEEN.
    /// </summary>
    public Vector3              onPosition;

    private TweenPosition       _tweenPos;
    private _PanelBase          _panelBase;                // Panel Script.

    // Needed for disabling the panel.
    public _PanelBase PanelBase { get { return _panelBase; } }

    public void Initialize()
    {
        switch (displayMethod)
        {
            case DisplayMethod.NULL:
            case DisplayMethod.ANIM:
                // The panel's placement in the scene becomes its shown position.
                onPosition = transform.localPosition;
                break;
            case DisplayMethod.TWEEN:
                onPosition = toPosition;
                break;
        }

        _panelBase = GetComponent<_PanelBase>();

        // Don't move panels off-screen while testing in the editor
        if (Application.isPlaying)
            transform.localPosition = offPosition;

        // With showOnLoad the normal intro plays; otherwise the panel hides instantly with no
        // outro.
        if (showOnLoad) Enable(false);
        else Disable(true);
    }

    public void Enable(bool instant = false)
    {
        // The object is activated before PrepareEnablePanel, so the hook runs on an active panel.
        NGUITools.SetActive(gameObject, true);								// Activate Panel's GO

        if (_panelBase)
            _panelBase.PrepareEnablePanel(instant);

        switch (displayMethod)
        {
            case DisplayMethod.NULL:

                transform.localPosition = onPosition;

                if (_panelBase)
                    _panelBase.EnablePanel();
                break;
            case DisplayMethod.ANIM:

                transform.localPosition = onPosition;

                // A hide still waiting to finish is called off, so it can't close the panel again.
                StopAllCoroutines();

                if (!instant)
                    StartCoroutine(DelayedEnable(true, introPosDuration));
                else if (_panelBase)
                    _panelBase.EnablePanel();
                break;
            case DisplayMethod.TWEEN:
                if (!instant && introPosDuration > 0)
                {
                    // Moves from fromPosition to toPosition; when done, NGUI calls
                    // OnTweenFinished_Enable by name on this object.
                    _tweenPos = TweenPosition.Begin(gameObject, introPosDuration, toPosition);
                    _tweenPos.from = fromPosition;
                    _tweenPos.method = introPosMethod;
                    _tweenPos.eventReceiver = gameObject;
                    _tweenPos.callWhenFinished = "OnTweenFinished_Enable";
                }
                else
                {
                    // A tween still running is stopped so it can't move the panel after the snap.
                    if (_tweenPos != null) _tweenPos.enabled = false;
                    transform.localPosition = onPosition;
                    OnTweenFinished_Enable(null);
                }
                break;
        }
    }

    public void Disable(bool instant = false)
    {
        if (_panelBase)
        {
            // InTransition stays true until just before DisablePanel is called.
            _panelBase.InTransition = true;
            _panelBase.PrepareDisablePanel(instant);
        }

        switch (displayMethod)
        {
            case DisplayMethod.NULL:

                transform.localPosition = offPosition;

                if (_panelBase)
                {
                    _panelBase.InTransition = false;
                    _panelBase.DisablePanel();
                }

                NGUITools.SetActive(gameObject, false);
                break;
            case DisplayMethod.ANIM:

                // The panel stays where it is for outroPosDuration seconds, then DelayedEnable
                // disables and deactivates it.
                if (!instant) StartCoroutine(DelayedEnable(false, outroPosDuration));
                else
                {
                    transform.localPosition = offPosition;

                    if (_panelBase)
                    {
                        _panelBase.InTransition = false;
                        _panelBase.DisablePanel();
                    }

                    NGUITools.SetActiveSelf(gameObject, false);
                }
                break;
            case DisplayMethod.TWEEN:
                
                if (!instant && outroPosDuration > 0)
                {
                    // Heads toward fromPosition, or toward its negation when reverseOutro is set;
                    // e.g. fromPosition (0, 4096, 0) exits toward (0, -4096, 0), the side opposite
                    // its entry.
                    _tweenPos = TweenPosition.Begin(gameObject, outroPosDuration, (reverseOutro ? -fromPosition : fromPosition));
                    _tweenPos.from = toPosition;
                    _tweenPos.method = outroPosMethod;
                    _tweenPos.eventReceiver = gameObject;
                    _tweenPos.callWhenFinished = "OnTweenFinished_Disable";
                }
                else
                {
                    // Stops any running tween, snaps off-screen, and finishes the hide at once.
                    if (_tweenPos != null) _tweenPos.enabled = false;
                    transform.localPosition = offPosition;
                    OnTweenFinished_Disable(null);
                }
                break;
        }
    }

    /// <summary>
    /// Shared by ANIM show and hide: after the wait it clears InTransition and calls the matching
    /// hook, and only when hiding does it deactivate the object.
    /// </summary>
    private IEnumerator DelayedEnable(bool enable, float duration)
    {
        yield return new WaitForSeconds(duration);

        if (_panelBase)
        {
            _panelBase.InTransition = false;

            if (enable)
                _panelBase.EnablePanel();
            else
                _panelBase.DisablePanel();
        }

        if (!enable)
            NGUITools.SetActive(gameObject, false);
    }

    private void OnTweenFinished_Enable(UITweener tween)
    {
        if (_panelBase)
        {
            _panelBase.InTransition = false;
            _panelBase.EnablePanel();
        }
    }

    private void OnTweenFinished_Disable(UITweener tween)
    {
        if (_panelBase != null)
        {
            _panelBase.InTransition = false;
            _panelBase.DisablePanel();
        }

        // Deactivates the object even when no _PanelBase is attached.
        NGUITools.SetActive(gameObject, false);
    }

    /// <summary>
    /// Restores default tween settings: entering from y 4096 to the origin, with 0.25 seconds each
    /// way and linear easing.
    /// </summary>
    public void ResetTweenPosition()
    {
        // Set to reasonable values
        fromPosition = new Vector3(0, 4096, 0);
        toPosition = Vector3.zero;

        introPosDuration = 0.25f;
        outroPosDuration = 0.25f;

        introPosMethod = UITweener.Method.Linear;
        outroPosMethod = UITweener.Method.Linear;

        ClearTweenPosition();
    }

    private void ClearTweenPosition()
    {
        TweenPosition tweenPos = GetComponent<TweenPosition>();
        // A leftover TweenPosition is removed only in edit mode, where DestroyImmediate is used.
        if (tweenPos != null && !Application.isPlaying)
            DestroyImmediate(tweenPos);
    }
}

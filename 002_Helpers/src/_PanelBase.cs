using UnityEngine;

/// <summary>
/// Base for panel scripts; RGUIPanel calls these hooks around its show and hide transitions.
/// </summary>
public class _PanelBase : MonoBehaviour 
{
    private bool _inTransition = false;                 // panel is tweening on/off.	

    /// <summary>
    /// Runs InitializePanel once on Awake, before any enable or disable call.
    /// </summary>
    void Awake() { InitializePanel(); }

    public bool InTransition { get { return _inTransition; } set { _inTransition = value; } }       // Store if we're transitioning to on or off.
    
    public virtual void InitializePanel() { }															// Called when app is launched

    public virtual void PrepareEnablePanel(bool instant) { }											// Called before RGUIPanel starts enable operation
    public virtual void EnablePanel() { }																// Called after RGUIPanel enable operation ends
 
    public virtual void PrepareDisablePanel(bool instant) { }											// Called before RGUIPanel starts disable operation
    public virtual void DisablePanel() { }                                                              // Called after RGUIPanel disable operation ends

    /// <summary>
    /// Empty hook for subclasses that refresh their text.
    /// </summary>
    public virtual void LocalizeText()
    {
    }
}

/*
 * Declares a panel type that adds no members of its own to _PanelBase.
 */
using UnityEngine;
public class PanelWarning : _PanelBase
{}

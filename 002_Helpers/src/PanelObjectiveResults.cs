/*
 * Declares a panel type that adds nothing to _PanelBase.
 */
using UnityEngine;

public class PanelObjectiveResults : _PanelBase
{
}

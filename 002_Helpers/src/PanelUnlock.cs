/*
 * Panel component that adds nothing to the base panel behavior.
 */
using UnityEngine;

public class PanelUnlock : _PanelBase
{    
}

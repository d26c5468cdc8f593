/*
 * Declares a panel that adds nothing to _PanelBase but an empty constructor.
 */
using UnityEngine;

public class PanelOptions : _PanelBase 
{
	// Constructor
	public PanelOptions(){}
}

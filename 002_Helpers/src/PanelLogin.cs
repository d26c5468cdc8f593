/*
 * Declares a panel that adds nothing to _PanelBase but an empty constructor.
 */
using UnityEngine;

public class PanelLogin : _PanelBase 
{
	// Constructor
	public PanelLogin(){}
}

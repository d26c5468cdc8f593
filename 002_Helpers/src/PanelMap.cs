/*
 * Each time the panel is enabled, pins two corner transforms to the top-left and bottom-right of
 * the UI's relative size. Disabling does nothing.
 */
using UnityEngine;

public class PanelMap : _PanelBase 
{
	public Transform topLeft;
	public Transform bottomRight;
	
	// Public Methods
	public override void EnablePanel()
	{
		//Setup scaling for 16:9
		Vector2 relativeSize = UIManager.RelativeSize;
		// Half extents around a centred origin. A 1280x720 size places the corners at (-640, 360)
		// and (640, -360).
		float width = relativeSize.x/2.0f;
		float height = relativeSize.y/2.0f;
		
		topLeft.localPosition = new Vector3(-width,height,0.0f);
		bottomRight.localPosition = new Vector3(width,-height,0.0f);
	}
	
	public override void DisablePanel()
	{
	}
}

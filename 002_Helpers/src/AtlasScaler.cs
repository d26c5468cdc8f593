/*
 * Adapts a UI element to the SD atlas once at Awake and then removes the component in every case,
 * so the change is never applied twice.
 */
using UnityEngine;

public class AtlasScaler : MonoBehaviour
{
    public bool adjustScale = false;
    public UIButtonOffset buttonOffset;

	void Awake ()
    {
        if (UIManager.AtlasSD)
        {
            if (adjustScale)
            {
                transform.localScale *= 2;
            }
            if (buttonOffset != null)
            {
                // Only y is halved, both for the resting position and for the pressed offset, so
                // the press travel shrinks along with the layout.
                Vector3 temp = buttonOffset.tweenTarget.localPosition;
                temp.y *= 0.5f;

                buttonOffset.tweenTarget.localPosition = temp;

                temp = buttonOffset.pressed;
                temp.y *= 0.5f;
                buttonOffset.pressed = temp;
            }
        }
        Destroy(this);
    }
}

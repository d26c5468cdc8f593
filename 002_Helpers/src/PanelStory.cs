/*
 * Story panel with two labels and two sprites; opening it does nothing.
 */
using UnityEngine;

public class PanelStory : _PanelBase
{
    public UILabel labelTitle;
    public UILabel labelInfo;

    public UISprite spriteTab;
    public UISprite spritePhoto;

    public override void PrepareEnablePanel(bool instant)
    {

    }
}

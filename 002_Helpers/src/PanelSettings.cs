/*
 * Lays out and drives the settings screen. On launch it splits the screen width 45/55 between a
 * column of setting entries and a content area, sizes the clip region and backgrounds, and
 * initializes each entry. Opening the panel syncs the volume sliders from AudioManager and selects
 * the first entry if none is chosen yet. Closing writes the slider values to PlayerPrefs. Picking
 * an entry switches the content area between audio sliders, a support text, and a cheat input with
 * the active cheats, keeping exactly one entry selected.
 */
using UnityEngine;
using System.Collections.Generic;

public class PanelSettings : _PanelBase
{
    public const float CLIP_OFFSET = 2.0f;
    public const float WIDTH_SETTINGS = 0.45f;
    public const float WIDTH_CONTENT = 0.55f;

    public UIPanel settingsPanel;
    public UIGrid settingsGrid;

    public UISprite spriteBackgroundSettings;
    public UISprite spriteBackgroundContent;
    public UISprite spriteBackgroundContentMid;
    public UISprite spriteBackgroundContentTop;

    public UILabel labelInfo;

    public UISlider sliderSFX;
    public UISlider sliderMusic;

    public InputObject cheatInput;
    public GameObject cheatButton;

    public Transform settingsObjs;
    public Transform contentObjs;

    public SettingsObject[] settingsObjects;

    private int _settingsWidth;
    private int _contentWidth;
    private SettingsObject selectedSetting;

    private bool _audioActive = true;

    public override void InitializePanel()
    {
        // Width is truncated to a whole number first; e.g. width 1000 gives sw 450 and cw 550,
        // which the steps below use for placement and sizing.
        float screenWidth = (int)UIManager.RelativeSize.x;
        float sw = screenWidth * WIDTH_SETTINGS;
        float cw = screenWidth * WIDTH_CONTENT;

        // move transforms
        Vector3 pos = settingsObjs.localPosition;
        // Centers the settings block in the left column: -500 + (450 + 2) / 2 = -274 for width
        // 1000, with the clip offset widening it slightly.
        pos.x = (-screenWidth / 2f) + ((sw + PanelSettings.CLIP_OFFSET) / 2f);
        settingsObjs.localPosition = pos;
        // These references are cleared once placed, so this layout runs once per instance and the
        // fields can't be used afterwards.
        settingsObjs = null;
        
        pos = contentObjs.localPosition;
        // Right-aligns the content block: 500 - 550 / 2 = 225 for width 1000.
        pos.x = (screenWidth / 2f) - (cw / 2f);
        contentObjs.localPosition = pos;
        contentObjs = null;

        // set settings panel
        Vector4 v = settingsPanel.baseClipRegion;
        v.z = sw + PanelSettings.CLIP_OFFSET;
        settingsPanel.baseClipRegion = v;

        pos = settingsGrid.transform.localPosition;
        // Puts the grid at the left edge of the settings clip region, -225 for width 1000.
        pos.x = -sw / 2f;
        settingsGrid.transform.localPosition = pos;

        // set settings background
        spriteBackgroundSettings.width = (int)(sw) + 50;
        spriteBackgroundSettings = null;

        // set content background
        pos = spriteBackgroundContent.cachedTransform.localPosition;
        pos.x = cw / 2f;

        spriteBackgroundContent.cachedTransform.localPosition = pos;
        spriteBackgroundContentMid.cachedTransform.localPosition = pos;
        spriteBackgroundContentTop.cachedTransform.localPosition = pos;

        spriteBackgroundContent.width = (int)(cw);
        // The middle and top layers are 7 and 15 units narrower, so for cw 550 they are 543 and
        // 535.
        spriteBackgroundContentMid.width = (int)(cw) - 7;
        spriteBackgroundContentTop.width = (int)(cw) - 15;

        spriteBackgroundContent = null;
        spriteBackgroundContentMid = null;
        spriteBackgroundContentTop = null;

        // Kept for LoadSettings, which runs next and needs them after the sprite references are
        // released.
        _settingsWidth = (int)sw;
        _contentWidth = (int)cw;
        
        LoadSettings();
    }

    public override void PrepareEnablePanel(bool instant)
    {
        if (AudioManager.Instance)
        {
            sliderSFX.value = AudioManager.Instance.VolumeSFX;
            sliderMusic.value = AudioManager.Instance.VolumeMusic;

            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Transition");
        }
        // The first opening selects entry 0 without the touch sound, so settingsObjects must hold
        // at least one entry.
        if (selectedSetting == null)
            SelectSetting(settingsObjects[0], false);
    }

    public override void PrepareDisablePanel(bool instant)
    {
        // Only the slider values are saved, under these two keys, each time the panel closes.
        PlayerPrefs.SetFloat("volumeSFX", sliderSFX.value);
        PlayerPrefs.SetFloat("volumeMusic", sliderMusic.value);
        PlayerPrefs.Save();
    }

    private void LoadSettings()
    {
        for (int i = 0; i < settingsObjects.Length; ++i)
        {
            // Each entry gets its index and the settings column width.
            settingsObjects[i].InitializeSetting(i, _settingsWidth);
        }

        labelInfo.width = _contentWidth - 30;
        settingsGrid.Reposition();
    }    

    /// <summary>
    /// Updates the content area for the entry's type, moves the highlight from the old entry to the
    /// new one, and plays a touch sound unless audio is false. A type with no case still becomes
    /// selected and leaves the content area as it was.
    /// </summary>
    private void SelectSetting(SettingsObject setObj, bool audio = true)
    {
        if (setObj == null)
            return;

        switch (setObj.type)
        {
            case SettingsObject.SettingsType.AUDIO:
                ShowInfo("SettingsAudioInfo", UIWidget.Pivot.Center, 200, 126);
                ShowAudio(true);
                ShowButton(false);
                break;
            case SettingsObject.SettingsType.SUPPORT:
                ShowInfo("SettingsSupportInfo", UIWidget.Pivot.Center, 275, -10);
                ShowAudio(false);
                ShowButton(false);
                break;
            case SettingsObject.SettingsType.DEBUG:
                ShowCheats();
                ShowAudio(false);
                ShowButton(true);
                break;
        }

        if (selectedSetting != null)
            selectedSetting.SelectSetting(false);

        selectedSetting = setObj;
        selectedSetting.SelectSetting(true);

        if(audio)
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Gadget_Touch");
    }

    /// <summary>
    /// _audioActive tracks slider visibility, so hiding is skipped when they are already hidden;
    /// showing always reactivates them.
    /// </summary>
    private void ShowAudio(bool show)
    {
        if (show)
        {
            sliderSFX.gameObject.SetActive(true);
            sliderMusic.gameObject.SetActive(true);
            _audioActive = true;
        }
        else if (_audioActive)
        {
            sliderSFX.gameObject.SetActive(false);
            sliderMusic.gameObject.SetActive(false);
            _audioActive = false;
        }
    }

    private void ShowInfo(string infoText, UIWidget.Pivot pivot, int height, float offset = 0f)
    {
        labelInfo.pivot = pivot;
        labelInfo.height = height;
        labelInfo.text = Localization.Get(infoText);
        labelInfo.cachedTransform.localPosition = new Vector3(5f, offset, 0f);
    }

    private void ShowButton(bool show)
    {
        if (show)
        {
            cheatInput.EnableInput(string.Empty, "SettingsCheatInput", UIInput.InputType.Standard, new Vector3(0f, -125f, 0f), true, true);
            cheatButton.SetActive(true);
        }
        else
        {
            cheatInput.DisableInput();
            cheatButton.SetActive(false);
        }
    }

    /// <summary>
    /// Replaces the info text, then appends the active cheats as comma-separated localized names.
    /// For example, two cheats produce the cheat info followed by "NameA, NameB". With none, the
    /// localized SettingsCheatNone text is appended.
    /// </summary>
    private void ShowCheats()
    {
        ShowInfo("SettingsCheatInfo", UIWidget.Pivot.Top, 335, 260f);

        List<CheatManager.CheatType> cheats = CheatManager.ActiveCheats;

        if (cheats.Count > 0)
        {
            for (int i = 0; i < cheats.Count; ++i)
            {
                labelInfo.text += ((i > 0) ? ", " : string.Empty) + Localization.Get("SettingsCheat" + cheats[i].ToString());
            }
        }
        else
            labelInfo.text += Localization.Get("SettingsCheatNone");
    }

    private void OnButton_Select(GameObject go)
    {
        // The click comes from a child of the entry, so the SettingsObject is read from the
        // parent.
        SettingsObject setObj = go.transform.parent.GetComponent<SettingsObject>();

        // Reselecting the current entry or clicking a NONE entry does nothing.
        if (setObj == selectedSetting || setObj.type == SettingsObject.SettingsType.NONE)
            return;

        SelectSetting(setObj);
    }
}

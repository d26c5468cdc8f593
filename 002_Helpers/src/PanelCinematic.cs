/*
 * Types a quoted, localized level name into a title label one character at a time whenever the
 * panel is enabled. InitializePanel builds the full string, PrepareEnablePanel clears the label
 * and starts the DelayedText coroutine, and PrepareDisablePanel stops it. mOffset is reset on each
 * enable, so every showing starts again from an empty label.
 */
using System.Collections;

using UnityEngine;

public class PanelCinematic : _PanelBase
{
    /// <summary>
    /// Typing rate is one character every 1/35 s (about 0.029 s). A '.', '!', '?' or newline waits
    /// four times as long (about 0.114 s).
    /// </summary>
    public const int CHAR_PER_SECOND = 35;
    /// <summary>
    /// Seconds to wait after enabling before the first character appears.
    /// </summary>
    public const float CHAR_DELAY = 0.5f;


	public UILabel labelTitle;

    private string finalText;

    private int mOffset;
    private float mNextChar = 0f;


	public override void InitializePanel()
	{
        labelTitle.width = (int)UIManager.RelativeSize.x - 200;

        // The name is wrapped in quotes. With CurrentLevelIndex of -1 there is no name, and the
        // text stays empty.
        finalText = GameManager.PersistentData.CurrentLevelIndex > -1 ? "\"" + Localization.Get("LevelName" + GameManager.PersistentData.CurrentWorldIndex + GameManager.PersistentData.CurrentLevelIndex) + "\"" : string.Empty;
    }

    public override void PrepareEnablePanel(bool instant)
    {
        mOffset = 0;
        labelTitle.text = string.Empty;

        // Typing is skipped when the text is empty or still contains the raw key prefix
        // "LevelName".
        if (finalText != string.Empty && !finalText.Contains("LevelName"))
        {
            StartCoroutine("DelayedText");
        }
    }

    private IEnumerator DelayedText()
    {
        yield return new WaitForSeconds(CHAR_DELAY);

        while (mOffset < finalText.Length)
        {
            // Runs once per frame, and a character is added only when Time.time reaches mNextChar.
            // At most one character appears per frame, even after a long frame.
            if (mNextChar <= Time.time)
            {
                float delay = 1f / CHAR_PER_SECOND;
                char c = finalText[mOffset];

                if (c == '.' || c == '\n' || c == '!' || c == '?')
                {
                    delay *= 4f;
                }

                mNextChar = Time.time + delay;
                // The pre-increment advances the offset and also makes the substring include the
                // character just read.
                labelTitle.text = finalText.Substring(0, ++mOffset);
            }

            yield return null;
        }
    }

    public override void PrepareDisablePanel(bool instant)
    {
        StopAllCoroutines();
    }
}

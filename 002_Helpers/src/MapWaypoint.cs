/*
 * Draws one level button on the world map, plus the string joining it to the previous button, and
 * opens the level when it is tapped. The static Get* methods turn a WaypointState, the world
 * colour and a world-locked flag into sprite names, colours and outline offsets. SetProgress
 * applies these all at once. UpdateProgress instead runs a coroutine that first pops earned badges
 * one by one and then applies them. Enable must place the waypoint before either is used, and
 * Disable parks unused waypoints in an inactive state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MapWaypoint : MonoBehaviour
{
    /// <summary>
    /// MapWorld gives PROGRESS_COMPLETED to the last played level while the map shows progress.
    /// PROGRESS_UNLOCKED shares the locked button and outline look.
    /// </summary>
    public enum WaypointState : int
    {
        COMPLETED = 0,
        AVAILABLE,
        UNAVAILABLE,
        LOCKED,
        PROGRESS_COMPLETED,
        PROGRESS_UNLOCKED
    }

    public int worldID;
    public int levelID;

    public UILabel labelLevel;

    public UISprite spriteButton;
    public UISprite spriteButtonOutline;
    public UISprite spriteString;
    public UISprite[] spriteBadgeOutlines;
    public UISprite[] spriteBadges;

    /// <summary>
    /// OnButton_SelectLevel reads this field. SetProgress and DelayedUpdateProgress write it.
    /// </summary>
    public WaypointState _state; 

    /// <summary>
    /// Only UNAVAILABLE and LOCKED in a locked world are darkened. RGB and alpha are scaled by 0.25
    /// and then alpha is reset to 1, so (1, 0.8, 0.4, 1) becomes (0.25, 0.2, 0.1, 1).
    /// </summary>
    public static Color GetStringColor(WaypointState state, Color worldColor, bool worldLocked)
    {
        switch (state)
        {
            case WaypointState.UNAVAILABLE:
            case WaypointState.LOCKED:
                Color stringColor = worldColor;
                if (worldLocked)
                {
                    stringColor *= 0.25f;
                    stringColor.a = 1.0f;
                }
                return stringColor;
            default:
                return worldColor;
        }
    }
    public static string GetOutlineSprite(WaypointState state)
    {
        switch (state)
        {
            case WaypointState.PROGRESS_UNLOCKED:
            case WaypointState.LOCKED:
                return "UI_Map_LevelButton_Outline_Circle";
            default:
                return "UI_Map_LevelButton_Outline";
        }
    }
    /// <summary>
    /// With badge true, AVAILABLE and PROGRESS_UNLOCKED return fully transparent, and UNAVAILABLE
    /// and LOCKED multiply by zero, which clears alpha as well. COMPLETED and PROGRESS_COMPLETED
    /// keep the world colour for both badges and button.
    /// </summary>
    public static Color GetOutlineColor(WaypointState state, Color worldColor, bool worldLocked, bool badge = false)
    {
        switch (state)
        {
            case WaypointState.PROGRESS_UNLOCKED:
                if (badge)
                {
                    return new Color(0.0f, 0.0f, 0.0f, 0.0f);
                }
                else
                {
                    return worldColor;
                }
            case WaypointState.AVAILABLE:
                if (badge)
                {
                    return new Color(0.0f, 0.0f, 0.0f, 0.0f);
                }
                else
                {
                    return worldColor;
                }
            case WaypointState.UNAVAILABLE:
            case WaypointState.LOCKED:
                Color outlineColor = worldColor;
                if (badge)
                {
                    outlineColor *= 0.0f;
                }
                else if (worldLocked)
                {
                    outlineColor *= 0.25f;
                    outlineColor.a = 1.0f;
                }
                return outlineColor;
            default:
                return worldColor;
        }
    }

    /// <summary>
    /// Each offset pairs with the outline sprite for that state. The SD values are roughly half the
    /// HD ones, for example (1, −1.5) against (2, −3).
    /// </summary>
    public static Vector3 GetOutlinePosition(WaypointState state)
    {
        switch (state)
        {
            case WaypointState.LOCKED:
            case WaypointState.PROGRESS_UNLOCKED:
                return UIManager.AtlasSD ? new Vector3(-1.0f, 0.0f, 0.0f) : new Vector3(-1.75f, 0.5f, 0.0f);
            default:
                return UIManager.AtlasSD ? new Vector3(1.0f, -1.5f, 0.0f) : new Vector3(2.0f, -3.0f, 0.0f);
        }
    }

    public static string GetButtonSprite(WaypointState state)
    {
        switch (state)
        {
            case WaypointState.COMPLETED:
                return "UI_Map_LevelButton";
            case WaypointState.PROGRESS_UNLOCKED:
            case WaypointState.LOCKED:
                return "UI_Map_LevelButton_Locked";
            default:
                return "UI_Map_LevelButton_Blue";
        }
    }
    
    /// <summary>
    /// Locked-style states are greyed to 0.25 only when the whole world is locked; every other case
    /// is white.
    /// </summary>
    public static Color GetButtonColor(WaypointState state, bool worldLocked)
    {
        switch (state)
        {
            case WaypointState.PROGRESS_UNLOCKED:
            case WaypointState.UNAVAILABLE:
            case WaypointState.LOCKED:
                return worldLocked ? new Color(0.25f, 0.25f, 0.25f, 1.0f) : Color.white;
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// Unlike the button, the level number turns grey for locked-style states whether or not the
    /// world is locked.
    /// </summary>
    public static Color GetLabelColor(WaypointState state)
    {
        switch (state)
        {
            case WaypointState.PROGRESS_UNLOCKED:
            case WaypointState.UNAVAILABLE:
            case WaypointState.LOCKED:
                return new Color(0.25f, 0.25f, 0.25f, 1.0f);
            default:
                return Color.white;
        }
    }

    /// <summary>
    /// levelNum is the 1-based position within the world that is used for selection, and levelCount
    /// is the number shown on the label. A lastPos equal to Vector3.one means there is no previous
    /// waypoint.
    /// </summary>
    public void Enable(int world, int levelNum, int levelCount, Transform parent, Vector3 pos, Vector3 lastPos)
    {
        worldID = world;
        levelID = levelNum;
        labelLevel.text = levelCount.ToString();

        animation.enabled = false;

        //First level has no previous position
        if (lastPos != Vector3.one)
        {
            // The string hangs off this waypoint, so it is centred at −difference/2 in local
            // space, halfway back toward lastPos. For example, pos (100,0) and lastPos (0,0) give
            // a centre of (−50,0), angle 0, width 100 − 25 = 75 and height 20.
            Vector3 difference = pos - lastPos;
            Vector3 scale = new Vector3(Vector3.Distance(pos, lastPos) - 25.0f, 20, 1);

            difference.z = 0.0f;
            // Vector3.Angle only returns 0..180, so a downward difference is turned into 360 −
            // angle. For example, a difference of (0,−10) gives 90, which becomes 270.
            float angle = Vector3.Angle(difference, Vector3.right);
            if (difference.y < 0.0f)
                angle = Mathf.Abs(angle - 360f);

            spriteString.enabled = true;
            spriteString.cachedTransform.localPosition = difference/-2.0f;
            spriteString.cachedTransform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, angle));
            spriteString.width = (int)scale.x;
            spriteString.height = (int)scale.y;
        }
        else
        {
            // Resets every string property, so a reused waypoint keeps none of its earlier
            // geometry.
            spriteString.enabled = false;
            spriteString.cachedTransform.localPosition = Vector3.zero;
            spriteString.cachedTransform.localRotation = Quaternion.identity;
            spriteString.height = 0;
            spriteString.width = 0;
        }
        
        //Update internals
        this.gameObject.SetActive(true);
        this.transform.parent = parent;
        this.transform.localPosition = pos;
        NGUITools.MarkParentAsChanged(this.gameObject);
    }
    
    public void SetProgress(WaypointState newState, Color worldColor, int badges, bool worldLocked)
    {        
        spriteButton.color = GetButtonColor(newState, worldLocked);
        spriteButton.spriteName = GetButtonSprite(newState);
        spriteButton.MakePixelPerfect();

        spriteString.color = GetStringColor(newState, worldColor, worldLocked);

        Color badgeOutlineColor = GetOutlineColor(newState, worldColor, worldLocked, true);
        foreach (var outline in spriteBadgeOutlines)
        {
            outline.color = badgeOutlineColor;
            // SD sizes are half of HD: 21 against 42 for badge outlines, and 55 against 110 for
            // the button outline.
            outline.height = UIManager.AtlasSD ? 21 : 42;
            outline.width = UIManager.AtlasSD ? 21 : 42;
        }

        spriteButtonOutline.spriteName = GetOutlineSprite(newState);
        spriteButtonOutline.height = UIManager.AtlasSD ? 55 : 110;
        spriteButtonOutline.width = UIManager.AtlasSD ? 55 : 110;
        spriteButtonOutline.color = GetOutlineColor(newState, worldColor, worldLocked);
        spriteButtonOutline.cachedTransform.localPosition = GetOutlinePosition(newState);
        
        // Both locked looks hide the level number here.
        labelLevel.enabled = (newState != WaypointState.LOCKED) && ((newState != WaypointState.PROGRESS_UNLOCKED));
        labelLevel.color = GetLabelColor(newState);

        UpdateBadges(newState, badges);
        _state = newState;
    }

    public void UpdateProgress(WaypointState newState, Color worldColor, int badges, bool anim)
    {
        StartCoroutine(DelayedUpdateProgress(newState, worldColor, badges, anim));
    }

    private IEnumerator DelayedUpdateProgress(WaypointState newState, Color worldColor, int badges, bool anim)
    {
        float badgeTime = 0.25f;

        // Badges pop from index 0 upward. Each one plays a sound, switches to the earned sprite,
        // scales to 1.25 over 0.25 s and waits, then scales back while the next begins. Two badges
        // therefore take 0.5 s before the icons below change.
        if (badges > 0)
        {            
            for (int i = 0; i < badges; i++)
            {
                AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Zone_Markers");
                spriteBadges[i].spriteName = "UI_Map_LevelButton_Circle_Earned";
                spriteBadges[i].MakePixelPerfect();

                TweenScale.Begin(spriteBadges[i].gameObject, badgeTime, Vector3.one * 1.25f);
                yield return new WaitForSeconds(badgeTime);

                TweenScale.Begin(spriteBadges[i].gameObject, badgeTime, Vector3.one);
            }
        }
        
        //Update icons
        spriteButton.spriteName = GetButtonSprite(newState);
        // worldLocked is passed as false throughout, so nothing on this path is darkened by the
        // world lock.
        spriteButton.color = GetButtonColor(newState, false);
        spriteButton.MakePixelPerfect();

        Color badgeOutlineColor = GetOutlineColor(newState, worldColor, false, true);
        foreach (var outline in spriteBadgeOutlines)
        {
            outline.color = badgeOutlineColor;
        }

        //Update Button outline
        spriteButtonOutline.color = GetOutlineColor(newState, worldColor, false);
        spriteButtonOutline.spriteName = GetOutlineSprite(newState);
        spriteButtonOutline.cachedTransform.localPosition = GetOutlinePosition(newState);

        //string color
        spriteString.color = GetStringColor(newState, worldColor, false);

        //Number color
        labelLevel.color = GetLabelColor(newState);
        labelLevel.enabled = newState != WaypointState.LOCKED;

        _state = newState;
    }

    /// <summary>
    /// badges defaults to −1, which in the COMPLETED case leaves every badge unearned.
    /// </summary>
    private void UpdateBadges(WaypointState state, int badges = -1)
    {
        switch (state)
        {
            //Populate from save data
            case WaypointState.COMPLETED:
                for (int i = 0; i < spriteBadges.Length; i++)
                {
                    spriteBadges[i].enabled = true;
                    // Index i counts as earned while i + 1 <= badges. For example, three badges
                    // with badges = 2 show earned, earned, unearned.
                    if (i + 1 <= badges)
                        spriteBadges[i].spriteName = "UI_Map_LevelButton_Circle_Earned";
                    else
                        spriteBadges[i].spriteName = "UI_Map_LevelButton_Circle_Unearned";
                    spriteBadges[i].MakePixelPerfect();
                }
                break;
            case WaypointState.PROGRESS_COMPLETED:
                // All badges start unearned here; DelayedUpdateProgress later switches them to
                // earned one by one.
                for (int i = 0; i < spriteBadges.Length; i++)
                {
                    spriteBadges[i].enabled = true;
                    spriteBadges[i].spriteName = "UI_Map_LevelButton_Circle_Unearned";
                    spriteBadges[i].MakePixelPerfect();
                }
                break;
            //If not completed, badges are hidden
            case WaypointState.AVAILABLE:
            case WaypointState.UNAVAILABLE:
            case WaypointState.LOCKED:
            case WaypointState.PROGRESS_UNLOCKED:
                for (int i = 0; i < spriteBadges.Length; i++)
                {
                    spriteBadges[i].enabled = false;
                }
                break;
        }        
    }

    public void Disable(Transform parent)
    {
        this.gameObject.SetActive(false);

        this.transform.parent = parent;
        NGUITools.MarkParentAsChanged(this.gameObject);
    }

    void OnButton_SelectLevel()
    {
        // Only COMPLETED and AVAILABLE open a level. levelID is 1-based, so one is subtracted to
        // pass a 0-based index.
        if (_state == WaypointState.COMPLETED || _state == WaypointState.AVAILABLE)
        {
            UIMapManager.Instance.SelectLevel(worldID, (levelID - 1), false, false, true);
        }
        else
        {
            AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");
        }
    }
}

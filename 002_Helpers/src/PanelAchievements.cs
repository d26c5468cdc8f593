/*
 * Menu panel for showing achievements and leaderboards through AchievementManager, with an exit
 * button back to the main map. When either display call returns false, an info popup asks the
 * player to sign in. If the player confirms that popup, its callback starts authentication one
 * frame later. The background sprite is sized once at initialization to cover the screen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelAchievements : _PanelBase
{
	public UISprite		spriteTitle;
	public UILabel		labelTitle;
	public UILabel		labelAchievements;
	public UILabel		labelLeaderboards;
	public UISprite		spriteBackground;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void InitializePanel()
	{
		spriteTitle.spriteName = "UI_Achievements_GPG";
		
		labelTitle.text = Localization.Get("PopupGPGTitle");
		labelAchievements.text = Localization.Get("AchievementsButtonGPG1");
		labelLeaderboards.text = Localization.Get("AchievementsButtonGPG2");
		
		// Adds 10 units to each screen dimension so the backdrop runs past the edges.
		// ResizeCollider keeps its touch area matching the new size.
		spriteBackground.width = (int)UIManager.RelativeSize.x+10;
		spriteBackground.height = (int)UIManager.RelativeSize.y+10;
		spriteBackground.ResizeCollider();
		
		// No other method here reads the backdrop, so the reference is dropped after sizing.
		spriteBackground = null;
	}
	
	//------------------------------------------------------------------------------
	void	OnPopup_Authenticate(bool success)
	{
		if (success)
			StartCoroutine("DelayedAuthenticate");
	}
	/// <summary>
	/// Yields one frame so that authentication runs after the popup callback has returned rather
	/// than inside it.
	/// </summary>
	IEnumerator		DelayedAuthenticate()
	{
		yield return 0;
		
		AchievementManager.Instance.AuthenticateUser(true);
	}
	
	//-------------------------------------------------------------- UI CALLBACKS
	
	void	OnButton_Achievements()
	{
		if (InTransition)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
		
		// A false return means the achievement UI was not shown, and this panel then offers
		// sign-in instead.
		if (!AchievementManager.ShowAchievementUI())
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupGPGTitle", "PopupGPGLogin1", OnPopup_Authenticate);
	}
	void	OnButton_Leaderboards()
	{
		if (InTransition)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
		
		// Uses LastPlayedLevel+1, the same index PanelLevelPreview previews at startup. The
		// resulting level number is passed along with the "levelScore" key.
		int		playedLevel = GameManager.PersistentData.GetLevelNum(GameManager.SaveData.LastPlayedWorld, GameManager.SaveData.LastPlayedLevel+1);
		if (!AchievementManager.ShowLeaderboardUI("levelScore", playedLevel))
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupGPGTitle", "PopupGPGLogin2", OnPopup_Authenticate);
	}
	void	OnButton_Exit()
	{
		if (InTransition)
			return;
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false, 1.0f);
		UIManager.Instance.AttemptMenuTransition(UIManager.MenuState.MAP_MAIN);
	}
}

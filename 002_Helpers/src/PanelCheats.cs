/*
 * Lets the player type a code and applies it as CheatManager flags or a save-data action. Input is
 * lowered before matching, so codes are case-insensitive against the all-lowercase constants.
 * Paired flags, mini/mega for player and enemy and easy/hard for lava, are set so that only one of
 * each pair is on. Unlock, gate and reset run as coroutines that show the connecting indicator,
 * save, reload the map and refresh badges. Every attempt clears the input, shows a success or
 * error alert and restarts a three-second timer that hides the alert.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelCheats : _PanelBase
{
	const string	CHEAT_UNLOCK_ALL = "unlockall";
	const string	CHEAT_UNLOCK_GATE = "unlockgate";
	const string	CHEAT_RESET_ALL = "resetall";
	const string	CHEAT_RESET_ACH = "resetach";
	const string	CHEAT_RESET_CHEAT = "reset";
	
	const string	CHEAT_PLAYER_MINI = "minime";
	const string	CHEAT_PLAYER_MEGA = "supersizeme";
	const string	CHEAT_PLAYER_INVISIBLE = "cloakingdevice";
	const string	CHEAT_PLAYER_BOOST = "warpten";
	
	const string	CHEAT_ENEMY_MINI = "henchmartsale";
	const string	CHEAT_ENEMY_MEGA = "supersoldiers";
	
	const string	CHEAT_LAVA_EASY = "nolava";
	const string	CHEAT_LAVA_HARD = "superlava";
	
	const string	CHEAT_LEVEL_STORM = "badweather";
	
	public	UILabel labelActive;

	/// <summary>
	/// Input widget: its InputText is read on submit and its alert line shows the result.
	/// </summary>
	public	InputObject	cheatInput;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void  InitializePanel()
	{}
	
	//------------------------------------------------------------------------------
	public override void PrepareEnablePanel(bool instant)
	{
		// Rebuilds the active-cheat list each time the panel opens and hides any alert left from a
		// previous visit.
		UpdateCheats();
		cheatInput.DisableAlert();
	}
	
	//------------------------------------------------------------------------------
	void	UpdateCheats()
	{
		// Builds the active prefix followed by names from the keys "SettingsCheat" plus each enum
		// name, joined by ",  ". For example, two active cheats give prefix, first name, ",  ",
		// second name. With none active, the "SettingsCheatNone" text follows the prefix.
		List<CheatManager.CheatType>	cheats = CheatManager.ActiveCheats;
		labelActive.text = Localization.Get("SettingsCheatActive");
		
		if (cheats.Count>0)
		{
			for (int i=0;i<cheats.Count;i++)
				labelActive.text += (i>0 ? ",  " : string.Empty) + Localization.Get("SettingsCheat"+cheats[i].ToString());
		}
		else
			labelActive.text += Localization.Get("SettingsCheatNone");
	}
	
	//------------------------------------------------------------------------------
	void	OnButton_Cheat()
	{
		// Starts true so every named case counts as a match; only the default branch clears it.
		bool	matched = true;
		bool	resetCheat = false;
		
		cheatInput.DisableAlert();
		switch (cheatInput.InputText.ToLower())
		{
			case CHEAT_UNLOCK_ALL:
				StartCoroutine("DelayedUnlock");
				break;
			case CHEAT_UNLOCK_GATE:
				StartCoroutine("DelayedGate");
				break;
			case CHEAT_RESET_ALL:
				StartCoroutine("DelayedReset");
				break;
			case CHEAT_RESET_ACH:
				AchievementManager.Instance.ResetAchievements();
				break;
			case CHEAT_RESET_CHEAT:
				CheatManager.ResetCheats();
				resetCheat = true;
				break;
			
			case CHEAT_PLAYER_MINI:
				// Setting one size flag clears its opposite, so mini and mega are never both left
				// on by this panel.
				CheatManager.bPlayerMini = true;
				CheatManager.bPlayerMega = false;
				break;
			case CHEAT_PLAYER_MEGA:
				CheatManager.bPlayerMega = true;
				CheatManager.bPlayerMini = false;
				matched = true;
				break;
			case CHEAT_PLAYER_INVISIBLE:
				CheatManager.bPlayerInvisible = true;
				break;
			case CHEAT_PLAYER_BOOST:
				CheatManager.bPlayerBoost = true;
				break;
			
			case CHEAT_ENEMY_MINI:
				CheatManager.bEnemyMini = true;
				CheatManager.bEnemyMega = false;
				break;
			case CHEAT_ENEMY_MEGA:
				CheatManager.bEnemyMini = false;
				CheatManager.bEnemyMega = true;
				break;
			
			case CHEAT_LAVA_EASY:
				CheatManager.bLavaEasy = true;
				CheatManager.bLavaHard = false;
				break;
			case CHEAT_LAVA_HARD:
				CheatManager.bLavaEasy = false;
				CheatManager.bLavaHard = true;
				break;
			
			case CHEAT_LEVEL_STORM:
				CheatManager.bLevelStorm = true;
				break;
			
			default:
				matched = false;
				break;
		}
		
		// The input is emptied whether or not the code matched.
		cheatInput.inputField.value = string.Empty;
		
		if (matched)
		{
			UpdateCheats();
			// The "reset" code shows its own message in place of the generic success text.
			cheatInput.EnableAlert(Localization.Get(resetCheat ? "SettingsCheatReset" : "SettingsCheatSuccess"), false);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Gadget_Upgrade", false, 1.0f);
		}
		else
		{
			cheatInput.EnableAlert(Localization.Get("SettingsCheatError"), true);
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Gadget_Info", false, 1.0f);
		}
		
		// Stopping before starting means a new submission restarts the three-second countdown, so
		// an older timer cannot hide a newer alert early.
		StopCoroutine("DelayedClearCheatText");
		StartCoroutine("DelayedClearCheatText");
	}
	
	//------------------------------------------------------------------------------
	IEnumerator DelayedClearCheatText()
	{
		yield return new WaitForSeconds(3);
		cheatInput.DisableAlert();
	}
	
	//------------------------------------------------------------------------------
	//function DelayedUnlock
	IEnumerator DelayedUnlock()
	{
		UIManager.Instance.ShowConnecting(true);
		
		// Saved before yielding a frame and reloading the map. ReloadMap runs on UIMapManager and
		// is awaited, so badges refresh and the indicator hides only after it finishes.
		GameManager.SaveData.UnlockAllLevels();
		GameManager.SaveData.Save();
		yield return 0;
		
		yield return UIMapManager.Instance.StartCoroutine(UIMapManager.Instance.ReloadMap());
		
		UIManager.Instance.UpdateBadges();
		
		UIManager.Instance.ShowConnecting(false);
	}
	
	//------------------------------------------------------------------------------
	//function DelayedGate
	IEnumerator DelayedGate()
	{
		UIManager.Instance.ShowConnecting(true);
		
		GameManager.SaveData.UnlockToGate();
		GameManager.SaveData.Save();
		yield return 0;
		
		yield return UIMapManager.Instance.StartCoroutine(UIMapManager.Instance.ReloadMap());
		
		UIManager.Instance.UpdateBadges();
		
		UIManager.Instance.ShowConnecting(false);
	}
	
	//------------------------------------------------------------------------------
	IEnumerator DelayedReset()
	{
		UIManager.Instance.ShowConnecting(true);
		
		GameManager.SaveData.ResetAllLevels();
		GameManager.SaveData.Save();
		yield return 0;
		
		// Achievements are reset after the level data is saved, with a frame yielded between the
		// steps.
		AchievementManager.Instance.ResetAchievements();
		yield return 0;
		
		yield return UIMapManager.Instance.StartCoroutine(UIMapManager.Instance.ReloadMap());
		
		UIManager.Instance.UpdateBadges();
		
		UIManager.Instance.ShowConnecting(false);
	}
}

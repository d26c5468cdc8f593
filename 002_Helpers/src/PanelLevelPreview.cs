/*
 * Lays out and fills the level preview panel. Initialization sizes the background bars and labels
 * from the screen width, then previews the level after the last one played. SelectLevel reads that
 * level's save record, if present, to fill name, number, objective, high score and badges. It also
 * remembers the world and level for the start button. Two decorative rings spin while the panel is
 * enabled, except with the SD atlas.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelLevelPreview : _PanelBase
{
	public UILabel		labelLevel;
	public UILabel		labelLevelNum;
	public UILabel		labelBadges;
	public UILabel		labelObjective;
	public UILabel		labelScore;
	
	public UISprite[]	spriteBadges;
	
	public UISprite		spriteDivider;
	
	public UISprite		spriteBkgTop;
	public UISprite		spriteBkgBottom;
	public UISprite		spriteRing;
	public Transform	ring01;
	public Transform	ring02;
	
	public Transform	anchorLeft;
	public Transform	anchorRight;
	
	public Color	colorComplete;
	public Color	colorIncomplete;
	
	public Color	colorBadgeComplete;
	public Color	colorBadgeIncomplete;
	
	const float	WIDTH_BUTTON = 298;
	
	int		currentWorld;
	int		currentLevel;
	
	//-------------------------------------------------------------- START / UPDATE
	
	public override void InitializePanel()
	{
		Vector2	relativeSize = UIManager.RelativeSize;
		float	relativeWidth = relativeSize.x;
		// The top bar fills the width the start button does not use. For a width of 1024 this
		// gives widthTop 726. The top bar's x is -512+726 = 214, and the bottom bar is 731 wide at
		// x = 219.
		int		widthTop = (int)(relativeWidth - WIDTH_BUTTON);
		
		spriteBkgBottom.width = widthTop+5;
		Vector3	pos = spriteBkgBottom.cachedTransform.localPosition;
		pos.x = -relativeWidth/2+widthTop+5;
		spriteBkgBottom.cachedTransform.localPosition = pos;
		spriteBkgBottom = null;
		
		spriteBkgTop.width = widthTop;
		pos = spriteBkgTop.cachedTransform.localPosition;
		pos.x = -relativeWidth/2+widthTop;
		spriteBkgTop.cachedTransform.localPosition = pos;
		
		
		// Both labels get half the width minus 200, e.g. 312 for a width of 1024.
		labelObjective.width = (int)(relativeWidth/2-200);
		labelLevel.width = (int)(relativeWidth/2-200);
		
		anchorLeft.localPosition = new Vector3(-relativeWidth/2, 0, 0);
		anchorRight.localPosition = new Vector3(relativeWidth/2, 0, 0);
		anchorLeft = anchorRight = null;
		
		if (UIManager.AtlasSD)
		{
			spriteRing.MakePixelPerfect();
			spriteRing.cachedTransform.localScale = Vector3.one*2;
			
			spriteDivider.height = 100;
		}
		spriteRing = null;
		spriteDivider = null;
		
		// The preview starts on the index after LastPlayedLevel.
		SelectLevel(GameManager.SaveData.LastPlayedWorld, GameManager.SaveData.LastPlayedLevel+1);
		UpdateBadges();
	}
	
	//------------------------------------------------------------------------------
	public override void EnablePanel()
	{
		if (!UIManager.AtlasSD)
			StartCoroutine("DelayedRotate");
	}
	
	//------------------------------------------------------------------------------
	public override void DisablePanel()
	{
		StopAllCoroutines();
	}
	
	//-------------------------------------------------------------- LEVEL SELECT
	
	public void	SelectLevel(int world, int level)
	{
		int		levelNum = GameManager.PersistentData.GetLevelNum(world, level);
		int		levelScore = 0;
		int		levelBadges = 0;
		bool	levelComplete = false;
		
		// A level with no save record shows score 0, no earned badges and the incomplete colours.
		if (GameManager.SaveData.LevelData.ContainsKey(levelNum))
		{
			levelScore = GameManager.SaveData.LevelData[levelNum].HighScore;
			levelBadges = GameManager.SaveData.LevelData[levelNum].BadgeCount;
			levelComplete = GameManager.SaveData.LevelData[levelNum].Complete;
		}
		
		ObjectiveManager.ChallengeType	levelType = GameManager.PersistentData.WorldData[world].LevelTypes[level];
		
		// A negative level leaves the name blank. Otherwise the key is "LevelName" followed by the
		// world and level, e.g. world 2, level 3 gives "LevelName23".
		labelLevel.text = (level>-1 ? Localization.Get("LevelName"+world+level) : string.Empty).ToUpper();
		labelLevelNum.text = levelNum.ToString();
		// A NONE challenge type falls back to the FLAGS objective description.
		labelObjective.text = PanelObjective.GetObjectiveDescription(levelType==ObjectiveManager.ChallengeType.NONE ? ObjectiveManager.ChallengeType.FLAGS : levelType, false);
		// "n0" adds group separators and drops decimals, e.g. 12345 becomes "12,345" under an
		// English culture.
		labelScore.text = string.Format("{0:n0}", levelScore);
		
		for (int i=0;i<spriteBadges.Length;i++)
		{
			// The first BadgeCount slots show the earned sprite in white. The rest show the
			// unearned sprite, tinted by whether the level is complete.
			spriteBadges[i].spriteName = i<levelBadges ? "UI_Map_AreaLocked_Badge" : "UI_Map_LevelBadge_NotEarned";
			spriteBadges[i].color = i<levelBadges ? Color.white : (levelComplete ? colorBadgeComplete : colorBadgeIncomplete);
		}
		
		spriteBkgTop.color = levelComplete ? colorComplete : colorIncomplete;
		
		currentWorld = world;
		currentLevel = level;
	}
	
	//------------------------------------------------------------------------------
	public void	UpdateBadges()
	{
		labelBadges.text = GameManager.SaveData.BadgeTotal.ToString();
	}
	
	//------------------------------------------------------------------------------
	//	Decorative rotation routine
	IEnumerator DelayedRotate()
	{
		Vector3	speed = new Vector3(0f,0f,-20.0f);
		
		while (true)
		{
			float	dt = Time.deltaTime;
			
			ring01.Rotate(speed*dt);
			// The second ring turns the opposite way at half speed: 10° per second against the
			// first ring's 20°.
			ring02.Rotate(-speed*dt*0.5f);
			
			yield return 0;
		}
	}
	
	
	//-------------------------------------------------------------- UI CALLBACKS
	
	void	OnButton_Start()
	{
		if (InTransition)
			return;
		
		// Loads whatever the most recent SelectLevel call stored.
		GameManager.Instance.LoadLevel(currentWorld, currentLevel);
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE_ALT, "Zone_Enter", false, 1.0f);
	}
}

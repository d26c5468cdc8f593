/*
 * Runs the loading screen. InitializePanel sizes the background, title and animation from the UI's
 * relative size. ShowTip then either shows one level-specific tip or starts a coroutine that shows
 * a random generic tip every TIP_DELAY seconds until PrepareDisablePanel stops all coroutines. A
 * level tip comes from the current level's tutorial tip if there is one. Otherwise it comes from a
 * range of tip keys chosen by the level objective's challenge type, with the generic range as the
 * fallback. GetObjectiveLoadingTip stores its chosen range in the shared tipRange field before
 * drawing from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelLoad : _PanelBase 
{
	// Public Declarations
	public const int TIP_GENERIC_MIN = 50;
	/// <summary>
	/// Generic tips use localization keys LoadTip50 through LoadTip86. The per-challenge ranges
	/// below stop at 49, so the two sets do not overlap.
	/// </summary>
	public const int TIP_GENERIC_MAX = 86;
	public const float TIP_DELAY = 6.0f;
	
	public UILabel labelTip;
	public UILabel labelTitle;
	public UISprite spriteBackground;
	public UISprite spriteTipBackground;
	
	public Animation copterAnim;
	
	// Private Declarations
	private Vector2 tipRange;
	
	// Constructor
	public PanelLoad(){}
	
	// Private Methods
	private string GetLoadingTip(bool levelSpecific)
	{
		// When levelSpecific is false, every branch is skipped and the result is a generic tip.
		if(levelSpecific)
		{
			//Grab level data
			Dictionary<string,System.Object> levelData = GameManager.PersistentData.CurrentLevelData;
			if(levelData != null)
			{
				Dictionary<string,System.Object> objData;
				
				//Grab the tutorial if it exists
				objData = levelData.ContainsKey("tutorial") ? levelData["tutorial"] as Dictionary<string,System.Object> : null;
				// A tutorial tip takes priority over any objective-based tip.
				if(objData != null && objData.ContainsKey("tutorialTip"))
				{
					//Grab the tip for the tutorial
					return Localization.Get( Convert.ToString(objData["tutorialTip"]) );
				}
				else
				{
					//Grab the objective if it exists
					objData = levelData.ContainsKey("objective") ? levelData["objective"] as Dictionary<string,System.Object> : null;
					if(objData != null && objData.ContainsKey("challengeType"))
					{
						//Grab the loading tip based on the objective challenge
						return GetObjectiveLoadingTip((ObjectiveManager.ChallengeType)Enum.Parse(typeof(ObjectiveManager.ChallengeType), Convert.ToString(objData["challengeType"])));
					}
				}
			}
		}
		
		// Reached when there is no level data, no tutorial tip and no challengeType, or when
		// levelSpecific is false.
		return GetGenericLoadingTip();
	}
	
	private string GetObjectiveLoadingTip(ObjectiveManager.ChallengeType type)
	{
		switch(type)
		{
		// NULL falls through and shares JUMP's tips 1 to 3.
		case ObjectiveManager.ChallengeType.NULL:
		case ObjectiveManager.ChallengeType.JUMP: tipRange = new Vector2(1.0f, 3.0f); break;
		case ObjectiveManager.ChallengeType.MULTIFLIP: tipRange = new Vector2(4.0f, 6.0f); break;
		case ObjectiveManager.ChallengeType.PERFECT_FLIP: tipRange = new Vector2(7.0f, 9.0f); break;
		case ObjectiveManager.ChallengeType.AIR_TIME: tipRange = new Vector2(10.0f, 12.0f); break;
		case ObjectiveManager.ChallengeType.CLOUD: tipRange = new Vector2(13.0f, 15.0f); break;
		case ObjectiveManager.ChallengeType.GRIND: tipRange = new Vector2(16.0f, 18.0f); break;
		case ObjectiveManager.ChallengeType.GRIND_UPSIDEDOWN: tipRange = new Vector2(19.0f, 21.0f); break;
		case ObjectiveManager.ChallengeType.ENEMY_GRIND: tipRange = new Vector2(22.0f, 24.0f); break;
		case ObjectiveManager.ChallengeType.DESTROY: tipRange = new Vector2(25.0f, 27.0f); break;
		case ObjectiveManager.ChallengeType.DESTROY_SLAM: tipRange = new Vector2(28.0f, 30.0f); break;
		case ObjectiveManager.ChallengeType.ENEMY: tipRange = new Vector2(31.0f, 33.0f); break;
		case ObjectiveManager.ChallengeType.ENEMY_SLAM: tipRange = new Vector2(34.0f, 36.0f); break;
		case ObjectiveManager.ChallengeType.NO_BAIL: tipRange = new Vector2(37.0f, 39.0f); break;
		case ObjectiveManager.ChallengeType.NO_TIME: tipRange = new Vector2(40.0f, 42.0f); break;
		case ObjectiveManager.ChallengeType.SCORE: tipRange = new Vector2(43.0f, 46.0f); break;
		case ObjectiveManager.ChallengeType.COLLECT_COIN: tipRange = new Vector2(47.0f, 49.0f); break;
		// Any other challenge type uses the generic range 50 to 86.
		default: tipRange = new Vector2(TIP_GENERIC_MIN, TIP_GENERIC_MAX); break;
		}
		
		// The float form of Random.Range is used here, so one is added to the upper bound before
		// truncating to int. For JUMP, values from 1.0 up to below 4.0 truncate to tips 1, 2 or 3.
		int index = (int)UnityEngine.Random.Range(tipRange.x, tipRange.y+1.0f);
		return Localization.Get("LoadTip"+index);
	}
	
	private string GetGenericLoadingTip()
	{
		// The int form of Random.Range excludes its upper bound, so +1 lets index 86 be drawn.
		int index = UnityEngine.Random.Range(TIP_GENERIC_MIN, TIP_GENERIC_MAX+1);
		return Localization.Get("LoadTip"+index);
	}
	// Public Methods
	public override void InitializePanel()
	{
		// The relative size is truncated to whole units before it is stored as a float.
		float width  = (int)UIManager.RelativeSize.x;
		float height = (int)UIManager.RelativeSize.y;
		
		// The background is oversized by 50 pixels in each direction to cover
		// the screen edges.
		spriteBackground.width  = (int)width+50;
		spriteBackground.height = (int)height+50;
		
		labelTitle.text = Localization.Get("LoadMain");
		// Offsets the title from the far corner. For a 1280x720 relative size, the title sits at
		// (620, -295).
		labelTitle.cachedTransform.localPosition = new Vector3((width/2.0f)-20.0f,(-height/2.0f)+65.0f,0.0f);
		// The animation goes to the left of the title by the title's width plus 100, 15 units
		// lower, and 100 units forward in z.
		copterAnim.transform.localPosition = labelTitle.cachedTransform.localPosition + new Vector3(-labelTitle.localSize.x- 100.0f, -15.0f, -100.0f);
		
		spriteBackground = null;
	}
	
	/// <summary>
	/// Stopping all coroutines ends the CycleTips loop started by ShowTip(false).
	/// </summary>
	public override void PrepareDisablePanel(bool instant)
	{
		//Disable the loading tip cycle
		StopAllCoroutines();
	}
	
	// Coroutines
	public void ShowTip(bool levelSpecific)
	{
		if(levelSpecific)
		{
			// A level-specific tip is set once and does not rotate.
			labelTip.text = GetLoadingTip(levelSpecific);
			// The tip background grows with the wrapped label height plus 80 units of padding.
			spriteTipBackground.height = labelTip.height+80;
		}
		else
		{
			// Each ShowTip(false) call starts another CycleTips loop. All of them run until
			// PrepareDisablePanel stops them.
			StartCoroutine("CycleTips");
		}
	}
	
	private IEnumerator CycleTips ()
	{
		while(true)
		{
			// The first tip appears immediately, then a new one every 6 seconds. Each new tip
			// resizes the background to match.
			labelTip.text = GetGenericLoadingTip();
			spriteTipBackground.height = labelTip.height+80;
			
			yield return new WaitForSeconds(TIP_DELAY);
		}
	}
}

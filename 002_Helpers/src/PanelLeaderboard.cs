/*
 * Shows the player's highscore card for the current level beside a leaderboard button, laid out to
 * the screen width at setup. On enable it either fills name, score and a profile picture that
 * loads later, or shows the empty label, then cycles hint texts every ten seconds until disabled.
 * Holding the button shows a rotating glow; a click opens the leaderboard or, failing that, a
 * login popup whose acceptance starts authentication.
 */
using UnityEngine;
using System.Collections;

public class PanelLeaderboard : _PanelBase
{
    public const int NUM_TEXT = 4;

	public const float OFFSET_LEFT = 510;
	public const float OFFSET_RIGHT = 135;

    public UILabel labelPlayer;
    public UILabel labelHighscore;
    public UILabel labelEmpty;
    public UISprite spritePlayer;
    public UITexture texturePlayer;
	public UISprite spriteGlow;
	public UISprite spriteTint;
	public UISprite spriteBoardBG;
    public UILabel labelBox;
	public UISprite spriteBox;

	public GameObject playerObjs;
	public GameObject boardLeftObjs;
	public GameObject boardRightObjs;





    public override void InitializePanel()
    {
		float width = UIManager.RelativeSize.x;

		spriteBoardBG.width = (int)width + 10;
		spriteTint.width = (int)width + 10;

		Vector3 pos = boardLeftObjs.transform.localPosition;
		pos.x = -width / 2;
		boardLeftObjs.transform.localPosition = pos;

		pos = boardRightObjs.transform.localPosition;
		pos.x = width / 2;
		boardRightObjs.transform.localPosition = pos;
		
		// For width 1280: box = 1280 - 135 - 510 = 635, the sprite gets 615, the label 585, and
		// the label's x becomes the sprite's x minus 307 (integer halving of 615).
		float box = width - OFFSET_RIGHT - OFFSET_LEFT;
		
		spriteBox.width = (int)box - 20;
		labelBox.width = spriteBox.width - 30;
		
		pos = labelBox.cachedTransform.localPosition;
		pos.x = spriteBox.cachedTransform.localPosition.x - spriteBox.width / 2;
		labelBox.cachedTransform.localPosition = pos;
    }
    
    public override void PrepareEnablePanel (bool instant)
    {
        // Determine data to display.
		int index = GameManager.PersistentData.GetLevelNum(GameManager.PersistentData.CurrentWorldIndex, GameManager.PersistentData.CurrentLevelIndex);
		// Only levels with a save entry show the player card; otherwise only the empty label
		// shows.
		if (GameManager.SaveData.LevelData.ContainsKey(index))
        {
			labelPlayer.text = AchievementManager.GetPlayerProfileName();
			labelHighscore.text = string.Format("{0:n0}", GameManager.SaveData.LevelData[index].HighScore);

            // Since this is an async function, we will wait for a callback before displaying the picture.
            AchievementManager.onLocalProfileImageLoadFinished = LoadImage;
            AchievementManager.GetPlayerProfileImage();
            
            spritePlayer.enabled = true;
            texturePlayer.mainTexture = null;
            texturePlayer.enabled = false;
            labelEmpty.enabled = false;
            
            playerObjs.SetActive(true);
        }
        else
        {
            labelEmpty.enabled = true;
            playerObjs.SetActive(false);
        }

		StartCoroutine("DelayedPulse");
    }

    void LoadImage (Texture2D tex)
    {
        // A null texture leaves the placeholder sprite in place.
        if (tex != null)
        {
            spritePlayer.enabled = false;
            texturePlayer.mainTexture = tex;
            texturePlayer.enabled = true;
        }
    }
    
    public override void PrepareDisablePanel(bool instant)
    {
		// Ends DelayedPulse and any running DelayedGlow.
		StopAllCoroutines();
    }
    
    
    
    
    void OnPopup_Authenticate (bool success)
    {
        if (success)
        {
            StartCoroutine("DelayedAuthenticate");
        }
    }
    
    IEnumerator DelayedAuthenticate ()
    {
        // Waits one frame so authentication starts after the popup callback has returned.
        yield return 0;
        
        AchievementManager.Instance.AuthenticateUser(true);
    }


	IEnumerator DelayedPulse ()
	{
		int rand = -1;
		int newRand = 0;

        while (true)
        {
			// Random.Range with ints excludes the upper bound, so this gives 1 to 4; a repeat of
			// the last pick is redrawn at once without waiting, so the same hint never shows twice
			// in a row.
			newRand = 1 + Random.Range(0, NUM_TEXT);

			if (rand == newRand) continue;
			rand = newRand;

			labelBox.text = Localization.Get("LeaderboardInfo" + rand);
			boardRightObjs.animation.Play();

            yield return new WaitForSeconds(10.0f);
        }
	}

	IEnumerator DelayedGlow ()
	{
		Transform t = spriteGlow.cachedTransform;
		Vector3 rotAngle = new Vector3(0, 0, -75);

		while (true)
		{
			t.Rotate(rotAngle * Time.deltaTime);
			yield return 0;
		}
	}
    
    
    
    
	void OnButton_Leaderboard_Press ()
	{
		TweenAlpha.Begin(spriteGlow.gameObject, 0.10f, 1);
		TweenAlpha.Begin(spriteTint.gameObject, 0.10f, 0.7f);
		
		StartCoroutine("DelayedGlow");
	}
	
	void OnButton_Leaderboard_Release ()
	{
		TweenAlpha.Begin(spriteGlow.gameObject, 0.10f, 0);
		TweenAlpha.Begin(spriteTint.gameObject, 0.10f, 0);

		StopCoroutine("DelayedGlow");
	}
	
    void OnButton_Leaderboard ()
    {
		if (InTransition) return;

		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm", false);
        
		int level = GameManager.PersistentData.GetLevelNum(GameManager.PersistentData.CurrentWorldIndex, GameManager.PersistentData.CurrentLevelIndex);
		if (!AchievementManager.ShowLeaderboardUI("levelScore", level))
		{
			UIManager.Instance.ShowPopup(PanelPopup.PopupType.INFO, "PopupGPGTitle", "PopupGPGLogin2", OnPopup_Authenticate);
		}
    }
}

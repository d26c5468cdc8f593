using UnityEngine;

public class PanelPause : _PanelBase
{
	public UILabel labelLevel;

	public UILabel[] labelScores;
	public UISprite spriteBackground;





	public override void InitializePanel()
	{
		// Fit the background to proper dimensions;
		spriteBackground.width = ((int)UIManager.RelativeSize.x + 10);
		spriteBackground.height = ((int)UIManager.RelativeSize.y + 10);
		
		// The reference is dropped after sizing, so later code must not use this sprite.
		spriteBackground = null;
	}
    
    /// <summary>
    /// To be called whenever the panel is activated.
    /// </summary>
    /// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
    public override void PrepareEnablePanel (bool instant)
	{
		int[] scores = new int[3];
		int score = 0;

		ObjectiveManager.Instance.GetResults(ref scores, ref score);

		for (int i = 0; i < 3; i++)
		{
			labelScores[i].text = string.Format("{0:n0}", scores[i]);
		}
		
		// Builds the same "LevelName" + world + level key as PanelInfoLevel.
		labelLevel.text = (GameManager.PersistentData.CurrentLevelIndex > -1) ? Localization.Get("LevelName" + GameManager.PersistentData.CurrentWorldIndex + GameManager.PersistentData.CurrentLevelIndex) : string.Empty;
	}
}

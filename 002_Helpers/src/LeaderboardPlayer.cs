/*
 * Fills one leaderboard row with rank, name, score and picture, and sizes the rank badge around
 * the rank text.
 */
using UnityEngine;

public class LeaderboardPlayer : MonoBehaviour {
	private const int SIZE_RANK_MIN = 63;
	private const int SIZE_RANK_MAX = 70;
	
	public UILabel labelName;
	public UILabel labelRank;
	public UILabel labelScore;
	
	public UISprite spriteIcon;
	public UISprite spriteRank;
	public UISprite spriteBox;

	public UITexture textureUserImage;
	
	public void SetPlayer(int rank, int score, string name, Texture2D userImage, bool isPlayer = false) {
		// ResizeFreely first lets the label grow to the full width of the rank text so it can be
		// measured. Past 70, the width is capped and the text is shrunk instead.
		labelRank.overflowMethod = UILabel.Overflow.ResizeFreely;
		labelName.text = name;
		labelRank.text = rank.ToString();
		labelScore.text = string.Format("{0:n0}", score);
		// The placeholder icon shows only when there is no user image.
		spriteIcon.enabled = userImage == null;
		textureUserImage.mainTexture = userImage;
		
		if(labelRank.width > SIZE_RANK_MAX) {
			labelRank.overflowMethod = UILabel.Overflow.ShrinkContent;
			labelRank.width = SIZE_RANK_MAX;
		}
		
		// The badge is the label width plus 47 but never below 63: a 10-wide label gives 63, and a
		// 40-wide one gives 87.
		spriteRank.width = Mathf.Max(SIZE_RANK_MIN, labelRank.width + 47);
		
		spriteBox.spriteName = isPlayer ? "UI_Summary_HighScore_Slot_Orange" : "UI_Summary_HighScore_Slot_Blue";
	}
}

using UnityEngine;

public class PanelInfoLevel : _PanelBase
{
	public UILabel labelLevel;





	/// <summary>
	/// To be called whenever the panel is activated.
	/// </summary>
	/// <param name="instant">Determines whether entry happens immediately ot via an animation.</param>
	public override void PrepareEnablePanel (bool instant)
	{
		int world = GameManager.PersistentData.CurrentWorldIndex;
		int level = GameManager.PersistentData.CurrentLevelIndex;
		
		// The key joins both indices with no separator, so world 1 level 2 gives "LevelName12"; a
		// negative level leaves the title empty.
		labelLevel.text = level > -1 ? Localization.Get("LevelName" + world + level) : string.Empty;
	}
}

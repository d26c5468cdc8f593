using System.Linq;
using UnityEngine;
using Xunit;

// Job 1: the intro, config and level definitions loaded, the save made; the first run plays level 1, a later one shows the map.
public class StartupTests
{
	[Fact]
	public void FirstStartPlaysLevelOneAndALaterStartShowsTheMap()
	{
		string folder;
		using (var first = new GameRun())
		{
			first.Do("wait 4");
			Assert.Contains("Movie: SnowFall_IntroCinematic.mp4", first.Output);
			Assert.Equal(3, GameManager.PersistentData.WorldData.Length);
			Assert.Equal(ObjectiveManager.ChallengeType.JUMP, GameManager.PersistentData.WorldData[0].LevelTypes[1]);
			Assert.Equal(2, Application.loadedLevel);
			Assert.Equal(1, GameManager.PersistentData.CurrentLevelIndex);
			Assert.True(GameManager.SaveData.Loaded);
			first.Do("key Escape", "key Escape", "tap ButtonPopupAccept", "wait 10");
			folder = first.DataFolder;
		}
		using (var later = new GameRun(folder))
		{
			string screen = later.Do("wait 10", "screen");
			Assert.DoesNotContain("Movie: SnowFall_IntroCinematic.mp4", later.Output);
			Assert.Equal(1, Application.loadedLevel);
			Assert.Contains("[Panel_Map(Clone)]", screen);
		}
	}
}

/// <summary>
/// One level's saved progress; saved as the text its ToString writes, e.g. "12500,2,True".
/// </summary>
public struct LevelSaveData
{
	public int HighScore;
	public int BadgeCount;
	public bool Complete;

	public LevelSaveData(string data)
	{
		string[] parts = data.Split(',');
		HighScore = int.Parse(parts[0]);
		BadgeCount = int.Parse(parts[1]);
		Complete = bool.Parse(parts[2]);
	}

	public override string ToString()
	{
		return HighScore + "," + BadgeCount + "," + Complete;
	}
}

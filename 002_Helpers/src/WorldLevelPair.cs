/// <summary>
/// Pairs a world index with a level index.
/// </summary>
public struct WorldLevelPair
{
    public int WorldIndex;
    public int LevelIndex;
}

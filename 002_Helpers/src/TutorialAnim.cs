/// <summary>
/// Ties a segment index and a repeat count to animation names and texts.
/// </summary>
public struct TutorialAnim
{
    public int segmentIndex;
    public int segmentRepeats;
    public string[] animNames;
    public string[] animText;
}

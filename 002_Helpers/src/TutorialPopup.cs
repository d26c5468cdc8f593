/*
 * Holds a tutorial popup's challenge, segment range, three text keys and display duration.
 */
using UnityEngine;

public struct TutorialPopup
{
    public ObjectiveManager.ChallengeType challenge;
    public int challengeNum;
    public int segmentStart;
    public int segmentEnd;
    public string infoKey;
    public string successKey;
    public string confirmKey;
    public float duration;
}

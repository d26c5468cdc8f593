/*
 * Defines a notification enum and a World record with name, ID, level range and count, level
 * types, and badge and premium requirements.
 */
using UnityEngine;

public enum SnowfallNotificationType { VEHICLE_CRAFTING, COME_BACK }

public struct World
{
    public string WorldName;
    public int WorldID;

    public int LevelStart;
    public int LevelEnd;
    public int LevelTotal;

    public ObjectiveManager.ChallengeType[] LevelTypes;

    public int BadgeRequirement;
    public Cost PremiumRequirement;
}

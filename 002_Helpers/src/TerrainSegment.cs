/*
 * Describes a terrain segment: its type, four Vector2 dimensions and two spawn keys.
 */
using UnityEngine;

public struct TerrainSegment
{
    public TerrainManager.SegmentType segmentType;

    public Vector2 height;
    public Vector2 width;
    public Vector2 length;
    public Vector2 incline;
    
    public string spawnKey;
    public string spawnKeyAlt;
}

/*
 * Holds an integer segment index and an info text.
 */
using UnityEngine;

public struct TerrainInfo
{
    public int infoSegment;
    public string infoText;
}

/*
 * Pairs an integer spacing value with a list of LevelObject entries.
 */
using UnityEngine;
using System.Collections.Generic;

public struct ObjectData
{
    public int spacing;
    public List<LevelObject> objs;
}

/*
 * Level object that adds only a per-instance start offset.
 */
using UnityEngine;

public class RampObject : LevelObject {

	public Vector3 startOffset;
}

/*
 * Plain fields of chances, ranges and object types; the class has no behaviour.
 */
using UnityEngine;

public class TerrainObjects
{
	public float coinChance;
	public Vector2 coinNums;
	public float collectionChance;
	public float upsideDownChance;
	public ObjectManager.ObjectType[] objectTypes;
	public int objectMax;
	public float[][] objectChances;
}

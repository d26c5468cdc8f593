/*
 * Builds name-keyed lookups of the shared sound groups: Initialize turns each inspector-set
 * AudioGroup array into a dictionary exposed through the matching property. The properties stay
 * null until Initialize runs, so it must come before any lookup; where two groups share a name,
 * the later one wins.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The audio bank shared by every world: player, helicopter, lava and collectibles.
/// </summary>
public class GlobalAudio : MonoBehaviour
{
	public AudioGroup[] playerAction;
	public AudioGroup[] playerAmbient;
	public AudioGroup[] playerState;
	public AudioGroup[] playerItem;
	public AudioGroup[] copter;
	public AudioGroup[] lava;
	public AudioGroup[] collectible;

	public Dictionary<string, AudioGroup> PlayerActionSFX { get; private set; }
	public Dictionary<string, AudioGroup> PlayerAmbientSFX { get; private set; }
	public Dictionary<string, AudioGroup> PlayerStateSFX { get; private set; }
	public Dictionary<string, AudioGroup> PlayerItemSFX { get; private set; }
	public Dictionary<string, AudioGroup> CopterSFX { get; private set; }
	public Dictionary<string, AudioGroup> LavaSFX { get; private set; }
	public Dictionary<string, AudioGroup> CollectibleSFX { get; private set; }

	/// <summary>
	/// Each call builds fresh dictionaries from the arrays as they stand at that moment.
	/// </summary>
	public void Initialize()
	{
		PlayerActionSFX = AudioGroup.ToDictionary(playerAction);
		PlayerAmbientSFX = AudioGroup.ToDictionary(playerAmbient);
		PlayerStateSFX = AudioGroup.ToDictionary(playerState);
		PlayerItemSFX = AudioGroup.ToDictionary(playerItem);
		CopterSFX = AudioGroup.ToDictionary(copter);
		LavaSFX = AudioGroup.ToDictionary(lava);
		CollectibleSFX = AudioGroup.ToDictionary(collectible);
	}
}

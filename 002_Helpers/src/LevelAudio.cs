/*
 * As in GlobalAudio, Initialize builds name-keyed lookups, here for one world's environment,
 * obstacle and music groups; the properties are null until it runs, and a repeated group name
 * keeps the later group.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One world's audio bank: environment, obstacles and music.
/// </summary>
public class LevelAudio : MonoBehaviour
{
	public AudioGroup[] enviro;
	public AudioGroup[] obstacle;
	public AudioGroup[] music;

	public Dictionary<string, AudioGroup> EnviroSFX { get; private set; }
	public Dictionary<string, AudioGroup> ObstacleSFX { get; private set; }
	public Dictionary<string, AudioGroup> MusicSFX { get; private set; }

	public void Initialize()
	{
		EnviroSFX = AudioGroup.ToDictionary(enviro);
		ObstacleSFX = AudioGroup.ToDictionary(obstacle);
		MusicSFX = AudioGroup.ToDictionary(music);
	}
}

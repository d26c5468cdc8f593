using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The interface audio bank, loaded once; also holds the music's volume.
/// </summary>
public class UIAudio : MonoBehaviour
{
	public AudioGroup[] ui;
	public float musicVolume = 1.0f;

	public Dictionary<string, AudioGroup> UISFX { get; private set; }

	public void Initialize()
	{
		UISFX = AudioGroup.ToDictionary(ui);
	}
}

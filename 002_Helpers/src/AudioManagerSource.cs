using System.Collections;
using UnityEngine;

/// <summary>
/// One pooled channel of the AudioManager, playing through the AudioSource on its GameObject.
/// Its volume is the channel volume (AdjustVolume) times the clip's volume times the fade, and,
/// while it follows the player or the lava, times their factor.
/// </summary>
public class AudioManagerSource : MonoBehaviour
{
	// Player speed at which speed-based audio reaches its top pitch and volume.
	const float SPEED_FULL = 45.0f;

	private AudioSource _source;
	private float _volume = 1.0f;
	private float _clipVolume = 1.0f;
	private float _fade = 1.0f;
	private float _factor = 1.0f;
	private bool _paused;

	private PlayerPhysics _player;
	private float _pitchMin;
	private float _pitchMax;
	private LavaController _lava;
	private float _volMin;
	private float _volMax;

	public bool IsPlaying { get { return _source.isPlaying; } }

	void Awake()
	{
		_source = GetComponent<AudioSource>();
	}

	void Update()
	{
		if (_player != null)
		{
			_factor = Mathf.Clamp01(_player.speed / SPEED_FULL);
			_source.pitch = Mathf.Lerp(_pitchMin, _pitchMax, _factor);
			ApplyVolume();
		}
		else if (_lava != null)
		{
			_factor = Mathf.Lerp(_volMin, _volMax, _lava.distFactor);
			ApplyVolume();
		}
	}

	public void PlayAudio(AudioClip clip, float volume, bool loop, float pitch)
	{
		StopAudio();
		Play(clip, volume, loop, pitch);
	}

	/// <summary>
	/// Fades out what plays over prevFadeOut, waits delay, then plays the clip fading in over
	/// fadeIn; a clip that does not loop fades out over its last fadeOut seconds.
	/// </summary>
	public void PlayAudioQueued(AudioClip clip, float volume, bool loop, float pitch,
		float fadeIn, float fadeOut, float prevFadeOut, float delay)
	{
		Follow(null, null);
		StopAllCoroutines();
		StartCoroutine(Queued(clip, volume, loop, pitch, fadeIn, fadeOut, prevFadeOut, delay));
	}

	/// <summary>
	/// Plays the clip with pitch and volume rising with the player's speed.
	/// </summary>
	public void PlaySpeedBasedAudio(PlayerPhysics player, AudioClip clip, float volume, bool loop,
		float pitchMin, float pitchMax, float fade, float delay)
	{
		PlayAudioQueued(clip, volume, loop, pitchMin, fade, 0.0f, 0.0f, delay);
		_pitchMin = pitchMin;
		_pitchMax = pitchMax;
		Follow(player, null);
	}

	/// <summary>
	/// Plays the clip at a volume between volMin and volMax by the lava's closeness.
	/// </summary>
	public void PlayDistanceBasedAudio(LavaController lava, AudioClip clip, float volume, bool loop,
		float volMin, float volMax)
	{
		PlayAudio(clip, volume, loop, 1.0f);
		_volMin = volMin;
		_volMax = volMax;
		Follow(null, lava);
	}

	public void StopAudio()
	{
		StopAllCoroutines();
		Follow(null, null);
		_source.Stop();
		_paused = false;
	}

	public void PauseAudio(bool pause)
	{
		if (pause && _source.isPlaying)
		{
			_source.Pause();
			_paused = true;
		}
		else if (!pause && _paused)
		{
			_source.Play();
			_paused = false;
		}
	}

	/// <summary>
	/// Fades out over the given seconds, then stops.
	/// </summary>
	public void FadeAudio(float fade)
	{
		StopAllCoroutines();
		StartCoroutine(FadeOut(fade));
	}

	public void AdjustVolume(float volume)
	{
		_volume = volume;
		ApplyVolume();
	}

	private void Play(AudioClip clip, float volume, bool loop, float pitch)
	{
		_clipVolume = volume;
		_fade = 1.0f;
		_source.clip = clip;
		_source.loop = loop;
		_source.pitch = pitch;
		ApplyVolume();
		_source.Play();
	}

	private void Follow(PlayerPhysics player, LavaController lava)
	{
		_player = player;
		_lava = lava;
		_factor = 1.0f;
	}

	private void ApplyVolume()
	{
		_source.volume = _volume * _clipVolume * _fade * _factor;
	}

	private IEnumerator Queued(AudioClip clip, float volume, bool loop, float pitch,
		float fadeIn, float fadeOut, float prevFadeOut, float delay)
	{
		if (_source.isPlaying && prevFadeOut > 0.0f)
		{
			yield return StartCoroutine(Fade(0.0f, prevFadeOut));
		}
		_source.Stop();
		if (delay > 0.0f)
		{
			yield return new WaitForSeconds(delay);
		}
		Play(clip, volume, loop, pitch);
		if (fadeIn > 0.0f)
		{
			_fade = 0.0f;
			yield return StartCoroutine(Fade(1.0f, fadeIn));
		}
		if (!loop && fadeOut > 0.0f && clip != null)
		{
			yield return new WaitForSeconds(clip.length - fadeIn - fadeOut);
			yield return StartCoroutine(FadeOut(fadeOut));
		}
	}

	private IEnumerator FadeOut(float seconds)
	{
		yield return StartCoroutine(Fade(0.0f, seconds));
		Follow(null, null);
		_source.Stop();
	}

	private IEnumerator Fade(float target, float seconds)
	{
		float start = _fade;
		for (float t = 0.0f; t < seconds; t += Time.deltaTime)
		{
			_fade = Mathf.Lerp(start, target, t / seconds);
			ApplyVolume();
			yield return null;
		}
		_fade = target;
		ApplyVolume();
	}
}

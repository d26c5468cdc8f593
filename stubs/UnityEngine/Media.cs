// Stand-in for the Unity engine's audio, ParticleSystem, WWW and Handheld: state holders over blank art.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	// Clips are blank: a looped one plays until stopped, another ends at once. Each start is recorded for the host.
	public class AudioSource : Behaviour
	{
		internal static readonly List<(AudioSource source, AudioClip clip, string sound)> _started = new List<(AudioSource, AudioClip, string)>();

		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }

		// The clip's name and the volume it plays at
		internal string Sound { get { return clip.name + " " + volume.ToString("0.##", CultureInfo.InvariantCulture); } }

		public void Play()
		{
			isPlaying = clip != null && loop;
			if (clip != null) _started.Add((this, clip, Sound));
		}
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}

	// Particles are art: nothing is emitted or drawn
	public class ParticleSystem : Component
	{
		public void Play(bool withChildren = true) { }
		public void Stop(bool withChildren = true) { }
		public void Clear(bool withChildren = true) { }
		public void Emit(int count) { }
		public void Simulate(float t) { }
	}

	// Loads a local file at once (file:// urls); a missing file gives no bytes
	public class WWW
	{
		public readonly byte[] bytes;

		public WWW(string url)
		{
			string path = url.StartsWith("file://") ? url.Substring(7) : url;
			bytes = File.Exists(path) ? File.ReadAllBytes(path) : new byte[0];
		}

		// Textures hold no pixels (nothing is drawn)
		public void LoadImageIntoTexture(Texture2D tex) { }
	}

	public enum FullScreenMovieControlMode { CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { AspectFit }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Movie: " + Path.GetFileName(path));
			return true;
		}
	}
}

// Stand-in for the Unity engine's audio, ParticleSystem, WWW and Handheld: state holders over blank art.
using System.IO;

namespace UnityEngine
{
	public class AudioClip : Object
	{
		public float length;
	}

	// Clips are blank, so a source plays until stopped
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f, pitch = 1f;
		public bool loop;
		public bool isPlaying { get; private set; }

		public void Play() { isPlaying = clip != null; }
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

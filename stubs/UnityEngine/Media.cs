// Stand-in for the Unity engine's audio, ParticleSystem, WWW and Handheld: state holders over blank art.
using System;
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

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }

		public void Play(bool withChildren = true) { ForAll(withChildren, p => p.isPlaying = true); }
		public void Stop(bool withChildren = true) { ForAll(withChildren, p => p.isPlaying = false); }
		public void Clear(bool withChildren = true) { }
		public void Emit(int count) { }

		// Moves on by the seconds and leaves the system paused
		public void Simulate(float t, bool withChildren = true) { ForAll(withChildren, p => p.isPlaying = false); }

		void ForAll(bool withChildren, Action<ParticleSystem> act)
		{
			if (withChildren) foreach (ParticleSystem p in GetComponentsInChildren<ParticleSystem>(true)) act(p);
			else act(this);
		}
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

		// Takes the size from a PNG header; other data gives Unity's 8x8 stand-in image
		public void LoadImageIntoTexture(Texture2D tex)
		{
			bool png = bytes.Length >= 24 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G';
			tex.width = png ? (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19] : 8;
			tex.height = png ? (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23] : 8;
		}
	}

	public enum FullScreenMovieControlMode { Full, Minimal, CancelOnInput, Hidden }
	public enum FullScreenMovieScalingMode { None, AspectFit, AspectFill, Fill }

	public static class Handheld
	{
		public static bool PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
		{
			Debug.Log("Movie: " + Path.GetFileName(path));
			return true;
		}
	}
}

// Stand-in for the Unity engine's Animation, AnimationState, AnimationClip and Animator: state holders whose clips are blank (no art).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers }

	public class AnimationClip : Object { }

	// Clips are blank (length 0): a clip plays through the frame it started in
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public int layer;
		public float speed = 1f, normalizedTime;
		bool _enabled;
		int _frame;

		public bool enabled
		{
			get { return _enabled && Time.frameCount == _frame; }
			set { _enabled = value; }
		}

		public float length { get { return 0f; } }

		internal void Start()
		{
			_enabled = true;
			_frame = Time.frameCount;
		}
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public AnimationCullingType cullingType;
		readonly List<AnimationState> _states = new List<AnimationState>();
		readonly List<string> _queue = new List<string>();

		// A name that no clip holds gets a blank clip (missing art)
		public AnimationState this[string name] { get { Advance(); return State(name); } }

		AnimationState State(string name)
		{
			AnimationState s = _states.Find(x => x.name == name);
			if (s == null)
			{
				s = new AnimationState { name = name, clip = clip != null && clip.name == name ? clip : new AnimationClip { name = name } };
				_states.Add(s);
			}
			return s;
		}

		public bool isPlaying { get { Advance(); return _states.Exists(s => s.enabled); } }

		// Starts the queued clips in turn once nothing plays
		void Advance()
		{
			while (_queue.Count > 0 && !_states.Exists(s => s.enabled))
			{
				State(_queue[0]).Start();
				_queue.RemoveAt(0);
			}
		}

		public bool Play() { return clip != null && Play(clip.name); }

		public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
		{
			AnimationState s = this[name];
			foreach (AnimationState o in _states)
				if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) o.enabled = false;
			_queue.Clear();
			s.Start();
			return true;
		}

		public void CrossFade(string name, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(name, mode); }

		// Turns the clip on, leaving the others as they are
		public void Blend(string name, float targetWeight, float fadeLength) { this[name].enabled = true; }

		public AnimationState PlayQueued(string name)
		{
			if (isPlaying) _queue.Add(name);
			else Play(name);
			return this[name];
		}

		public void Stop()
		{
			_queue.Clear();
			foreach (AnimationState s in _states) s.enabled = false;
		}

		// Blank clips (no art) hold the rest pose: the first Sample notes where the transforms below stand, later ones put them back
		Dictionary<Transform, KeyValuePair<Vector3, Quaternion>> _rest;
		public void Sample()
		{
			bool first = _rest == null;
			if (first) _rest = new Dictionary<Transform, KeyValuePair<Vector3, Quaternion>>();
			foreach (Transform t in GetComponentsInChildren<Transform>(true))
			{
				if (t == transform) continue;
				if (first) _rest[t] = new KeyValuePair<Vector3, Quaternion>(t.localPosition, t.localRotation);
				else if (_rest.TryGetValue(t, out KeyValuePair<Vector3, Quaternion> pose)) { t.localPosition = pose.Key; t.localRotation = pose.Value; }
			}
		}
	}

	public class Animator : Behaviour
	{
		// Blank art: the controller has no states to enter
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { }
	}
}

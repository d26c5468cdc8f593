// Stand-in for the Unity engine's Animation, AnimationState, AnimationClip and Animator: state holders whose clips are blank (no art).
using System.Collections.Generic;

namespace UnityEngine
{
	public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
	public enum AnimationCullingType { AlwaysAnimate, BasedOnRenderers, BasedOnClipBounds, BasedOnUserBounds }

	public class AnimationClip : Object
	{
		public float length;
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float weight;
		public int layer;
		bool _enabled;
		float _time, _stamp, _speed = 1f;
		int _frame;

		// A clip stops once its time passes its length, after the frame it started in
		public bool enabled
		{
			get
			{
				if (_enabled && Time.frameCount != _frame && time >= length) _enabled = false;
				return _enabled;
			}
			set { Mark(); _enabled = value; }
		}

		public float speed
		{
			get { return _speed; }
			set { Mark(); _speed = value; }
		}

		// Runs on scaled time while enabled
		public float time
		{
			get { return _enabled ? _time + (Time.time - _stamp) * _speed : _time; }
			set { _time = value; _stamp = Time.time; }
		}

		void Mark() { time = time; }

		public float length { get { return clip != null ? clip.length : 0f; } }

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 0f; }
			set { time = value * length; }
		}

		internal void Start()
		{
			enabled = true;
			time = 0f;
			weight = 1f;
			_frame = Time.frameCount;
		}
	}

	public class Animation : Behaviour
	{
		public AnimationClip clip;
		public AnimationCullingType cullingType;
		readonly List<AnimationState> _states = new List<AnimationState>();
		readonly List<string> _queue = new List<string>();

		// A name that no clip holds gets a blank clip of length 0 (missing art)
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

		// Fades the clip's weight in or out, leaving the others and the clip's time as they are
		public void Blend(string name, float targetWeight = 1f, float fadeLength = 0.3f)
		{
			AnimationState s = this[name];
			s.enabled = true;
			s.weight = targetWeight;
		}

		public AnimationState PlayQueued(string name)
		{
			if (isPlaying) _queue.Add(name);
			else Play(name);
			return this[name];
		}

		public void Stop()
		{
			_queue.Clear();
			foreach (AnimationState s in _states)
			{
				s.enabled = false;
				s.time = 0f;
			}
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
		internal string State;

		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) { State = stateName; }
	}
}

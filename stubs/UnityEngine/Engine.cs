// Stand-in for the Unity engine's player loop: object registry, messages by name, frames, scenes and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		public static bool QuitRequested { get; internal set; }

		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		static readonly List<Object> _toDestroy = new List<Object>();
		static readonly List<KeyValuePair<string, Action>> _scenes = new List<KeyValuePair<string, Action>>();
		static int _pendingLevel = -1;
		static bool _hasScene;
		static double _fixedAccum;

		public static void RegisterScene(string name, Action build) { _scenes.Add(new KeyValuePair<string, Action>(name, build)); }
		public static void PressKey(KeyCode key) { Input.Press(key); }
		public static void Touch(Vector2 screenPos) { Input.TouchAt(screenPos); }
		public static void Release() { Input.Release(); }
		public static void ClickGUI(string text) { GUI._click = text; }
		public static List<string> GUITexts { get { return GUI._last; } }

		// The sounds playing, then those started since the last call that have ended.
		public static List<string> Sounds()
		{
			List<string> sounds = new List<string>();
			foreach (AudioSource s in Object.FindObjectsOfType(typeof(AudioSource))) if (s.isPlaying) sounds.Add(s.Sound);
			foreach (var s in AudioSource._started) if (!s.source.isPlaying || s.source.clip != s.clip) sounds.Add(s.sound);
			AudioSource._started.Clear();
			return sounds;
		}

		public static void Reset()
		{
			foreach (GameObject g in Objects.ToArray()) if (g.transform.parent == null) DestroyNow(g);
			Objects.Clear();
			Behaviours.Clear();
			Coroutines.Clear();
			_toDestroy.Clear();
			_scenes.Clear();
			_pendingLevel = -1;
			_hasScene = false;
			_fixedAccum = 0;
			QuitRequested = false;
			Time.Reset();
			Random.seed = 0;
			Input.Reset();
			GUI.Reset();
			AudioSource._started.Clear();
			Application.Reset();
			Resources.Reset();
			PlayerPrefs.Load();
		}

		public static void Run(float seconds)
		{
			for (int i = (int)Math.Round(seconds * 60.0); i > 0; i--) Frame();
		}

		public static void Frame()
		{
			if (!_hasScene && _pendingLevel < 0 && _scenes.Count > 0) LoadNow(0);
			Input.Update();
			Time.Advance();
			for (bool any = true; any;)
			{
				any = false;
				foreach (MonoBehaviour b in Behaviours.ToArray())
				{
					if (b._started || !b._isEnabled || b._destroyed) continue;
					b._started = any = true;
					Send(b, "Start", null, false);
				}
			}
			for (_fixedAccum += Time.deltaTime; _fixedAccum >= Time.fixedDeltaTime - 1e-6; _fixedAccum -= Time.fixedDeltaTime) Broadcast("FixedUpdate");
			// As in Unity, new scripts have had Start before the physics step sends them trigger messages.
			PhysicsWorld.Step(Time.deltaTime);
			Broadcast("Update");
			foreach (Coroutine c in Coroutines.ToArray()) if (!c._done && c.Ready()) Step(c);
			Broadcast("LateUpdate");
			GUI.Begin();
			Broadcast("OnGUI");
			GUI.End();
			foreach (Coroutine c in Coroutines.ToArray()) if (!c._done && c._wait is WaitForEndOfFrame) Step(c);
			for (int i = 0; i < _toDestroy.Count; i++) if (!_toDestroy[i]._destroyed) DestroyNow(_toDestroy[i]);
			_toDestroy.Clear();
			Coroutines.RemoveAll(c => c._done);
			Behaviours.RemoveAll(b => b._destroyed);
			Objects.RemoveAll(g => g._destroyed);
			if (_pendingLevel >= 0) LoadNow(_pendingLevel);
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (b._isEnabled && b._started && !b._destroyed) Send(b, message, null, false);
		}

		public static void Pause(bool paused) { SendAwake("OnApplicationPause", paused); }

		// To every awake script on an active object
		static void SendAwake(string message, object arg)
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
				if (b._awoken && !b._destroyed && b._go._activeInHierarchy) Send(b, message, arg, true);
		}

		// Scenes: loaded at the end of the frame that asked, as Unity does.
		internal static void RequestLoad(int index)
		{
			if (index >= 0 && index < _scenes.Count) _pendingLevel = index;
			else Debug.LogError("Level " + index + " couldn't be loaded because it has not been added to the build settings.");
		}

		internal static int SceneIndex(string name) { return _scenes.FindIndex(s => s.Key == name); }

		// The first scene gets no OnLevelWasLoaded, as in Unity.
		static void LoadNow(int index)
		{
			bool notify = _hasScene;
			_hasScene = true;
			_pendingLevel = -1;
			foreach (GameObject g in Objects.ToArray())
				if (!g._destroyed && !g._asset && !g._dontDestroy && g.transform.parent == null) DestroyNow(g);
			Application.loadedLevel = index;
			_scenes[index].Value();
			if (notify) SendAwake("OnLevelWasLoaded", index);
		}

		// Active state: recomputes activeInHierarchy below g and sends Awake/OnEnable/OnDisable; deactivation stops coroutines.
		// The whole hierarchy takes its new state before any Awake/OnEnable runs, so they see their children active.
		internal static void Refresh(GameObject g)
		{
			Transform p = g.transform.parent;
			SetActiveFlags(g, p == null || p.gameObject._activeInHierarchy);
			UpdateStates(g);
		}
		static void SetActiveFlags(GameObject g, bool parentActive)
		{
			if (g._destroyed) return;
			bool active = parentActive && g._activeSelf;
			if (g._activeInHierarchy && !active) StopCoroutines(g);
			g._activeInHierarchy = active;
			foreach (Transform ch in g.transform._children.ToArray()) SetActiveFlags(ch.gameObject, active);
		}
		static void UpdateStates(GameObject g)
		{
			if (g._destroyed) return;
			foreach (Component c in g._components.ToArray()) if (c is Behaviour b) b.UpdateState();
			foreach (Transform ch in g.transform._children.ToArray()) UpdateStates(ch.gameObject);
		}
		static void StopCoroutines(GameObject g)
		{
			foreach (Coroutine c in Coroutines) if (c._owner._go == g) c._done = true;
		}

		internal static void ScheduleDestroy(Object o) { _toDestroy.Add(o); }

		internal static void DestroyNow(Object o)
		{
			if (o._destroyed) return;
			if (o is GameObject g)
			{
				foreach (Component c in g._components.ToArray()) if (!(c is Transform)) DestroyNow(c);
				foreach (Transform ch in g.transform._children.ToArray()) DestroyNow(ch.gameObject);
				StopCoroutines(g);
				Transform p = g.transform.parent;
				if (p != null) p._children.Remove(g.transform);
				g.transform._destroyed = true;
				g._destroyed = true;
				return;
			}
			if (o is Component comp)
			{
				if (comp is Transform) { DestroyNow(comp._go); return; }
				if (comp is Behaviour b && b._isEnabled)
				{
					b._isEnabled = false;
					if (b is MonoBehaviour m) Send(m, "OnDisable", null, false);
				}
				if (comp is MonoBehaviour mb)
				{
					mb.StopAllCoroutines();
					if (mb._awoken) Send(mb, "OnDestroy", null, false);
				}
				comp._go._components.Remove(comp);
			}
			o._destroyed = true;
		}

		// Live scene objects of a type (active objects only, as Unity's FindObjectsOfType).
		internal static IEnumerable<Object> Live(Type t)
		{
			foreach (GameObject g in Objects.ToArray())
			{
				if (g._destroyed || g._asset || !g._activeInHierarchy) continue;
				if (t.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g._components.ToArray()) if (!c._destroyed && t.IsInstanceOfType(c)) yield return c;
			}
		}

		// Messages by name: the most-derived declaration, private included, cached per type.
		static readonly Dictionary<(Type, string, bool), MethodInfo> _methods = new Dictionary<(Type, string, bool), MethodInfo>();
		internal static MethodInfo FindMethod(Type type, string name, bool hasArg)
		{
			if (_methods.TryGetValue((type, name, hasArg), out MethodInfo found)) return found;
			for (Type t = type; found == null && t != typeof(MonoBehaviour) && t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					int n = m.GetParameters().Length;
					if (m.Name != name || n > 1) continue;
					if (found == null || n == (hasArg ? 1 : 0)) found = m;
				}
			return _methods[(type, name, hasArg)] = found;
		}
		internal static bool Call(MonoBehaviour b, string name, object arg, bool hasArg, out object result)
		{
			result = null;
			MethodInfo m = FindMethod(b.GetType(), name, hasArg);
			if (m == null) return false;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new[] { arg ?? (ps[0].ParameterType.IsValueType ? Activator.CreateInstance(ps[0].ParameterType) : null) };
			try { result = m.Invoke(b, args); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			catch (ArgumentException e) { Debug.LogException(e); }
			return true;
		}
		internal static bool Send(MonoBehaviour b, string name, object arg, bool hasArg)
		{
			if (!Call(b, name, arg, hasArg, out object r)) return false;
			if (r is IEnumerator e && !b._destroyed) StartCoroutine(b, e, null);
			return true;
		}

		// Coroutines: the first step runs at once; later steps as their yield allows (see Coroutine.Ready).
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
		{
			if (!owner._go._activeInHierarchy || owner._destroyed)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { _owner = owner, _routine = routine, _name = name };
			Coroutines.Add(c);
			Step(c);
			return c;
		}
		static void Step(Coroutine c)
		{
			bool more;
			try { more = c._routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more) { c._done = true; return; }
			c._wait = c._routine.Current;
			c._frame = Time.frameCount;
			if (c._wait is WaitForSeconds w) c._until = Time.time + w._seconds;
		}

		// Serialisation helpers shared by Instantiate and the prefab loader.
		static readonly Dictionary<Type, List<FieldInfo>> _copied = new Dictionary<Type, List<FieldInfo>>();
		internal static List<FieldInfo> CopiedFields(Type type)
		{
			if (_copied.TryGetValue(type, out List<FieldInfo> list)) return list;
			list = new List<FieldInfo>();
			// Every writable instance field is copied here, private ones and those of any field
			// type included, apart from NonSerialized and delegate fields. Unity's Instantiate
			// carries over only serialized fields: public ones and those marked SerializeField, of
			// types it can serialise.
			for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType)) list.Add(f);
			return _copied[type] = list;
		}
		// Unity serialises public strings, so they start as "".
		internal static void BlankStrings(Component c)
		{
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
				if (f.FieldType == typeof(string) && !f.IsInitOnly && f.GetValue(c) == null) f.SetValue(c, "");
		}
	}

	public static class Time
	{
		static double _time, _real;
		public static float time { get { return (float)_time; } }
		public static float deltaTime { get; private set; }
		/// <summary>
		/// Fixed at a 60th of a second in this stub, while Unity measures the real length of each
		/// frame.
		/// </summary>
		public static float unscaledDeltaTime { get { return 1f / 60f; } }
		/// <summary>
		/// A constant of 1/60 in this stub, while Unity's fixed timestep defaults to 0.02 s and can
		/// be set. With timeScale 1 each frame runs exactly one FixedUpdate. With timeScale 0.5,
		/// deltaTime is 1/120, so FixedUpdate runs every second frame.
		/// </summary>
		internal const float fixedDeltaTime = 1f / 60f;
		public static float realtimeSinceStartup { get { return (float)_real; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance()
		{
			frameCount++;
			// Every frame lasts exactly a 60th of a second of game time, scaled by timeScale.
			// Unity uses the measured frame time instead.
			deltaTime = timeScale / 60f;
			_time += deltaTime;
			// Real time also advances a fixed 60th per frame here, not by the wall clock as in
			// Unity.
			_real += 1.0 / 60.0;
		}
		internal static void Reset()
		{
			_time = _real = 0;
			deltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
	}
}

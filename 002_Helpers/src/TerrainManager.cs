using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using Welderix.Util;

/// <summary>
/// Builds the level's ground from its segments, one mesh per segment on the ground layer, running
/// right and downhill from the world origin. Each segment rolls its ranges from the seeded
/// RoboRandom: length (along x), incline (degrees downhill), width (the spacing of its keypoints,
/// or a pit's width) and height (the rise of its hills, a cliff's drop or a pit's depth). The
/// surface eases between keypoints with a half cosine and is sampled once a unit along x.
/// Objects are placed a segment at a time as the rider comes near, and the tutorials and infos
/// tied to a segment show as the rider reaches it.
/// </summary>
public class TerrainManager : MonoBehaviour
{
	public enum SegmentType
	{
		DEFAULT,
		RAMP,
		LAUNCHER,
		SPRINGER,
		GRIND_SMALL,
		GRIND_LARGE,
		CLIFF,
		PIT_WIDE,
		PIT,
		CAVE,
		ENDING
	}

	const int LAYER_GROUND = 9;
	const float DEPTH_FRONT = -10f;
	const float DEPTH_BACK = 30f;
	const float DEPTH_BOTTOM = 30f;
	const float SPAWN_AHEAD = 150f;
	// A segment's grinds, caves and clouds finish placing over the frames after it, so the next
	// segment waits these frames before it starts.
	const int SPAWN_FRAMES = 10;
	const float INFO_TIME = 3f;

	static TerrainManager _instance;
	public static TerrainManager Instance { get { return _instance; } }

	/// <summary>
	/// The keypoints of the segment being filled with objects, after its start point.
	/// </summary>
	public List<Vector3> TerrainKeypoints { get { return _keypoints[_current]; } }

	Transform _container;
	List<MeshFilter> _pieces = new List<MeshFilter>();
	List<List<Vector3>> _verts = new List<List<Vector3>>();
	List<List<Vector3>> _keypoints = new List<List<Vector3>>();
	int _current;
	int _riderSegment;

	TerrainInfo[] _infos = new TerrainInfo[0];
	string[] _order = new string[0];
	Dictionary<string, TerrainSegment> _segments;

	TutorialPopup[] _popups = new TutorialPopup[0];
	TutorialAnim[] _anims = new TutorialAnim[0];
	// 0 waiting, 1 showing, 2 done
	int[] _popupState = new int[0];
	float[] _popupProgress = new float[0];
	int[] _animShown = new int[0];

	MessageRouter.Handler _messageHandler;

	float RiderX { get { return PlayerController.Instance.playerPhysics.position.x; } }

	void Awake()
	{
		_instance = this;
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<PlayerPhysics.PlayerActionMessage>(OnMessage_PlayerAction);
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	public void createTerrainContainers()
	{
		if (_container != null)
		{
			Destroy(_container.gameObject);
		}
		_container = new GameObject("Terrain").transform;
		_pieces.Clear();
	}

	public void InitializeSegments(TerrainInfo[] infos, string[] order, Dictionary<string, TerrainSegment> segments)
	{
		_infos = infos;
		_order = order;
		_segments = segments;
		LevelReset();
	}

	/// <summary>
	/// An anim shows when its segment is reached, and again on as many later tries of the level as
	/// its segmentRepeats.
	/// </summary>
	public void InitializeTutorial(TutorialPopup[] popups, TutorialAnim[] anims)
	{
		_popups = popups;
		_anims = anims;
		_popupState = new int[popups.Length];
		_popupProgress = new float[popups.Length];
		_animShown = new int[anims.Length];
	}

	/// <summary>
	/// LevelManager has just reset RoboRandom, so the ground is built again the same and its
	/// objects are placed again from the first segment.
	/// </summary>
	public void LevelReset()
	{
		StopAllCoroutines();
		_verts.Clear();
		_keypoints.Clear();
		Vector3 start = Vector3.zero;
		for (int i = 0; i < _order.Length; i++)
		{
			List<Vector3> keys = Keypoints(_segments[_order[i]], start);
			List<Vector3> verts = Surface(start, keys);
			BuildPiece(i, verts);
			_verts.Add(verts);
			_keypoints.Add(keys);
			start = keys[keys.Count - 1];
		}

		_riderSegment = -1;
		Array.Clear(_popupState, 0, _popupState.Length);
		Array.Clear(_popupProgress, 0, _popupProgress.Length);
		StartCoroutine(SpawnSegments());
	}

	List<Vector3> Keypoints(TerrainSegment seg, Vector3 start)
	{
		var keys = new List<Vector3>();
		float length = Mathf.Max(2f, Mathf.Round(RoboRandom.Range(seg.length.x, seg.length.y)));
		float slope = -Mathf.Tan(RoboRandom.Range(seg.incline.x, seg.incline.y) * Mathf.Deg2Rad);
		float width = Mathf.Max(2f, Mathf.Round(RoboRandom.Range(seg.width.x, seg.width.y)));
		float height = RoboRandom.Range(seg.height.x, seg.height.y);
		float endDrop = 0f;
		switch (seg.segmentType)
		{
			// The drop is at the segment's start, where the cliff piece stands.
			case SegmentType.CLIFF:
				keys.Add(Keypoint(start, 1f, slope, 0f));
				keys.Add(Keypoint(start, 2f, slope, -height));
				endDrop = -height;
				break;
			// The pit is in the middle, where the pit piece stands.
			case SegmentType.PIT:
			case SegmentType.PIT_WIDE:
				float mid = Mathf.Round(length * 0.5f), half = Mathf.Max(1f, Mathf.Round(width * 0.5f));
				keys.Add(Keypoint(start, mid - half, slope, 0f));
				keys.Add(Keypoint(start, mid - half + 1f, slope, -height));
				keys.Add(Keypoint(start, mid + half - 1f, slope, -height));
				keys.Add(Keypoint(start, mid + half, slope, 0f));
				break;
			// Every other keypoint is a hilltop.
			default:
				for (float x = width; x < length; x += width)
				{
					keys.Add(Keypoint(start, x, slope, keys.Count % 2 == 0 ? height : 0f));
				}
				break;
		}
		keys.Add(Keypoint(start, length, slope, endDrop));
		return keys;
	}

	Vector3 Keypoint(Vector3 start, float x, float slope, float rise)
	{
		return new Vector3(start.x + x, start.y + x * slope + rise, 0f);
	}

	List<Vector3> Surface(Vector3 start, List<Vector3> keys)
	{
		var verts = new List<Vector3> { start };
		Vector3 a = start;
		foreach (Vector3 b in keys)
		{
			int n = Mathf.RoundToInt(b.x - a.x);
			for (int j = 1; j <= n; j++)
			{
				float t = (1f - Mathf.Cos(Mathf.PI * j / n)) * 0.5f;
				verts.Add(new Vector3(a.x + j, Mathf.Lerp(a.y, b.y, t), 0f));
			}
			a = b;
		}
		return verts;
	}

	/// <summary>
	/// Three vertices a column: the surface's front and back edges and the front's foot. The top
	/// faces up for the rider and the lava, the front faces the camera.
	/// </summary>
	void BuildPiece(int index, List<Vector3> verts)
	{
		if (index == _pieces.Count)
		{
			GameObject piece = new GameObject("Segment" + index);
			piece.layer = LAYER_GROUND;
			piece.transform.parent = _container;
			piece.AddComponent<MeshRenderer>();
			piece.AddComponent<MeshCollider>();
			_pieces.Add(piece.AddComponent<MeshFilter>());
		}

		int n = verts.Count;
		var points = new Vector3[n * 3];
		var uv = new Vector2[n * 3];
		var tris = new int[(n - 1) * 12];
		for (int j = 0; j < n; j++)
		{
			Vector3 v = verts[j];
			points[j * 3] = new Vector3(v.x, v.y, DEPTH_FRONT);
			points[j * 3 + 1] = new Vector3(v.x, v.y, DEPTH_BACK);
			points[j * 3 + 2] = new Vector3(v.x, v.y - DEPTH_BOTTOM, DEPTH_FRONT);
			uv[j * 3] = new Vector2(v.x / 20f, 1f);
			uv[j * 3 + 1] = new Vector2(v.x / 20f, 0f);
			uv[j * 3 + 2] = new Vector2(v.x / 20f, 0f);
			if (j == 0)
			{
				continue;
			}
			int a = (j - 1) * 3, b = j * 3, t = (j - 1) * 12;
			int[] quads = { a, a + 1, b + 1, a, b + 1, b, a + 2, a, b, a + 2, b, b + 2 };
			quads.CopyTo(tris, t);
		}

		Mesh mesh = _pieces[index].mesh;
		mesh.Clear();
		mesh.vertices = points;
		mesh.uv = uv;
		mesh.triangles = tris;
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
		_pieces[index].GetComponent<MeshCollider>().sharedMesh = mesh;
	}

	/// <summary>
	/// Waits a frame first, as the object pools load after the terrain.
	/// </summary>
	IEnumerator SpawnSegments()
	{
		for (int i = 0; i < _verts.Count; i++)
		{
			for (int f = 0; f < SPAWN_FRAMES; f++)
			{
				yield return 0;
			}
			while (RiderX + SPAWN_AHEAD < _verts[i][0].x)
			{
				yield return 0;
			}
			_current = i;
			TerrainSegment seg = _segments[_order[i]];
			ObjectManager.Instance.SpawnSegmentObjects(seg.segmentType, seg.spawnKey, seg.spawnKeyAlt, _verts[i]);
		}
	}

	void Update()
	{
		while (LevelManager.State == LevelManager.LevelState.GAME && _riderSegment + 1 < _verts.Count && RiderX >= _verts[_riderSegment + 1][0].x)
		{
			ReachSegment(++_riderSegment);
		}
	}

	void ReachSegment(int segment)
	{
		foreach (TerrainInfo info in _infos)
		{
			if (info.infoSegment == segment)
			{
				UIManager.Instance.ShowTutorial(info.infoText, INFO_TIME);
			}
		}

		for (int i = 0; i < _anims.Length; i++)
		{
			if (_anims[i].segmentIndex == segment && _animShown[i] <= _anims[i].segmentRepeats)
			{
				_animShown[i]++;
				// The objective is hidden only where a tutorial prompt starts with the anim and
				// shows it again.
				UIManager.Instance.ShowTutorialAnim(_anims[i], Array.Exists(_popups, p => p.segmentStart == segment));
			}
		}

		for (int i = 0; i < _popups.Length; i++)
		{
			TutorialPopup popup = _popups[i];
			if (_popupState[i] == 1 && segment > popup.segmentEnd)
			{
				_popupState[i] = 2;
				UIManager.Instance.HideTutorial();
				PanelTutorial.Instance.DisableTutorial();
			}
			if (_popupState[i] == 0 && segment >= popup.segmentStart && segment <= popup.segmentEnd)
			{
				_popupState[i] = 1;
				UIManager.Instance.ShowTutorial(popup.infoKey, popup.duration, popup.challenge);
			}
		}
	}

	/// <summary>
	/// An action counts toward a showing prompt when its name ends with the challenge's (FLIP
	/// takes BACKFLIP and FRONTFLIP). Each count short of the goal confirms, the goal succeeds.
	/// </summary>
	void OnMessage_PlayerAction(PlayerPhysics.PlayerActionMessage msg)
	{
		for (int i = 0; i < _popups.Length; i++)
		{
			TutorialPopup popup = _popups[i];
			if (_popupState[i] != 1 || popup.challenge == ObjectiveManager.ChallengeType.NULL || !msg.Action.ToString().EndsWith(popup.challenge.ToString()))
			{
				continue;
			}
			_popupProgress[i] += ObjectiveManager.Amount(popup.challenge, msg);
			if (_popupProgress[i] < popup.challengeNum)
			{
				UIManager.Instance.UpdateTutorial(popup.confirmKey, popup.duration, false);
			}
			else
			{
				_popupState[i] = 2;
				UIManager.Instance.UpdateTutorial(popup.successKey, INFO_TIME, true);
			}
		}
	}
}

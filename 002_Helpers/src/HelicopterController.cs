using System.Collections;
using UnityEngine;

/// <summary>
/// The copter that brings the rider in and takes them away. At the start it carries the rider in
/// to hover over the level's start and lets go, which starts the run; at the level's end it hovers
/// over the end marker, picks the rider up there and flies off, which ends the run.
/// </summary>
public class HelicopterController : MonoBehaviour
{
	const float HOVER_HEIGHT = 12f;
	const float FLY_DISTANCE = 40f;
	const float FLY_TIME = 1.5f;
	const float LEAVE_TIME = 2f;

	static HelicopterController _instance;
	public static HelicopterController Instance { get { return _instance; } }

	/// <summary>
	/// From the copter's showing until it has flown off after the drop, or until it is reset after
	/// the pick-up.
	/// </summary>
	public bool CopterActive { get { return _active; } }

	Transform _transform;
	Vector3 _startPos;
	bool _active;

	void Awake()
	{
		_instance = this;
		_transform = transform;
		_startPos = _transform.position;
	}

	public void ShowCopterPregame(Vector3 pos)
	{
		StopAllCoroutines();
		StartCoroutine(Pregame(pos + Vector3.up * HOVER_HEIGHT));
	}

	/// <summary>
	/// The rider rides in the seat (the copter's own transform) from the start, as the lava starts.
	/// </summary>
	IEnumerator Pregame(Vector3 drop)
	{
		_active = true;
		PlayerPhysics player = PlayerController.Instance.playerPhysics;
		_transform.position = drop - Vector3.right * FLY_DISTANCE;
		player.InitializeSession(_transform);
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.COPTER, "CopterIdle", true);
		yield return StartCoroutine(Fly(drop, FLY_TIME));

		player.StartInitialSession();
		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.GAME);
		yield return StartCoroutine(Fly(drop + new Vector3(FLY_DISTANCE, FLY_DISTANCE, 0f), LEAVE_TIME));
		AudioManager.Instance.FadeAudio(AudioManager.SourceType.COPTER, 1f);
		_active = false;
	}

	public void ShowCopterEndgame(Vector3 pos)
	{
		StopAllCoroutines();
		StartCoroutine(Endgame(pos));
	}

	/// <summary>
	/// The pick-up waits for the rider to ride (not bail or die) past the marker in play.
	/// </summary>
	IEnumerator Endgame(Vector3 pos)
	{
		_active = true;
		_transform.position = pos + Vector3.up * HOVER_HEIGHT;
		PlayerPhysics player = PlayerController.Instance.playerPhysics;
		while (LevelManager.State != LevelManager.LevelState.GAME || !player.canEnd || player.position.x < pos.x)
		{
			yield return 0;
		}

		LevelManager.Instance.AttemptStateChange(LevelManager.LevelState.ENDGAME);
		LavaController.Instance.StartLavaEndGame();
		player.EndSession(_transform);
		yield return StartCoroutine(Fly(_transform.position + new Vector3(FLY_DISTANCE, FLY_DISTANCE, 0f), LEAVE_TIME));
		AudioManager.Instance.FadeAudio(AudioManager.SourceType.COPTER_ALT, 1f);
		LevelManager.Instance.AttemptLevelEnd();
	}

	IEnumerator Fly(Vector3 to, float time)
	{
		Vector3 from = _transform.position;
		for (float t = 0f; t < time; t += Time.deltaTime)
		{
			_transform.position = Vector3.Lerp(from, to, t / time);
			yield return 0;
		}
		_transform.position = to;
	}

	/// <summary>
	/// A rider still in the seat is let go; the player's own reset then places them.
	/// </summary>
	public void ResetCopter()
	{
		StopAllCoroutines();
		_active = false;
		Transform rider = PlayerController.Instance.playerPhysics.transform;
		if (rider.parent == _transform)
		{
			rider.parent = null;
		}
		_transform.position = _startPos;
		AudioManager.Instance.StopAudio(AudioManager.SourceType.COPTER);
		AudioManager.Instance.StopAudio(AudioManager.SourceType.COPTER_ALT);
	}
}

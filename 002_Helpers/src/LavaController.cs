/*
 * Moves a lava trail along the x axis behind the player. It follows the terrain by raycasting down
 * each frame and closes in when AdjustLavaSpeed counts hits. InitializeLava sets the base speed
 * and trailing distance. The public start, stop, reset and death methods switch the state that
 * LateUpdate dispatches on. ACTIVE chases a point TargetDist behind the player; DEATH and ENDGAME
 * speed up until the lava passes the camera, then IDLE only scrolls the material. Start reads
 * PlayerController.Instance, so the player controller must already be set up.
 */
using UnityEngine;
using System.Collections;

using Random = UnityEngine.Random;

public class LavaController : MonoBehaviour
{
	public enum LavaState
	{
		INACTIVE,
		ACTIVE,
		DEATH,
		ENDGAME,
		IDLE,
	}

	// Constants
	const float LAVA_TIME_UPDATE = 0.5f;
	const float LAVA_TIME_BONK = 8.5f;
	const float LAVA_TIME_BONK_DIFF = 2.0f;
	const float LAVA_DIST_SFX = 35.0f;
	const float LAVA_DIST_RESET = 50.0f;
	const float LAVA_DIST_BONK = 14.0f;
	const float LAVA_SPEED_BONK = 1.25f;
	const float LAVA_SPEED_DEATH = 50.0f;
	const float LAVA_SPEED_DEATH_ACCEL = 100.0f;

	// Public members
	public float BonkDist { get { return LAVA_DIST_BONK + 1.0f * GameManager.PersistentData.CurrentWorldIndex; } }
	/// <summary>
	/// Reads 1 at zero distance and 0 at 35 units. The 40 set in StartLavaDeath gives 1 - 40/35 =
	/// -1/7.
	/// </summary>
	public float distFactor { get { return 1.0f - _diff / LAVA_DIST_SFX; } }
	/// <summary>
	/// Subtracting _bonkDist moves the chase point closer to the player as hits accumulate.
	/// </summary>
	public float TargetDist { get { return _targetDist - _bonkDist; } }

	// Serialized members
	public GameObject lavaVFX;

	// Private members
	Vector3 startPos;
	Vector3 stopPos;
	LavaState _state = LavaState.IDLE;
	Vector3 rayOffset = new Vector3(0.0f, 100.0f, 0.0f);
	bool withinRange;
	bool withinRangeSFX; 
	/// <summary>
	/// Starts true, so the first StartLava uses the short trail and the fixed lerp rate until
	/// RestartLavaSlow clears it.
	/// </summary>
	bool restarting = true;
	float _targetDist;
	float speedStart;
	float speedIncrease;
	float speedBonkIncrease;
	float speedBailIncrease;
	float distanceMin;
	float _speedPrev;
	float _speed;
	float _diff;
	int _bonkCount;
	float _bonkDist;
	float _bonkTimer;
	float _bonkLast;
	Material _lavaMat;
	float _velocity;
	Transform _transform;
	TrailRenderer _trailRenderer;
	ParticleSystem _particle;
	PlayerPhysics _player;
	float _startWidth;
	float _endWidth;

	// Messaging
	private Welderix.Util.MessageRouter.Handler _messageHandler;

	// Singleton
	static LavaController _instance;
	public static LavaController Instance { get { return _instance; } }
	// **************************************************
	// Initialization
	// **************************************************

	void Awake()
	{
		// The last instance to wake becomes the singleton.
		_instance = this;
		_transform = transform;
		startPos = _transform.position;
		// speedStart is zero here unless InitializeLava has already assigned it.
		_speed = speedStart;
		_state = LavaState.IDLE;
		_trailRenderer = GetComponent<TrailRenderer>();
		// The shared material is edited in IDLE, so its offset changes persist; OnDestroy writes a
		// fixed offset back.
		_lavaMat = _trailRenderer.sharedMaterial;
		_particle = GetComponentInChildren<ParticleSystem>();
	}

	void Start()
	{
		_player = PlayerController.Instance.playerPhysics;
		_startWidth = _trailRenderer.startWidth;
		_endWidth = _trailRenderer.endWidth;
	}

	// Set up Lava
	public void InitializeLava(float start, float distance)
	{
		speedStart = start;
		distanceMin = distance;
		// The hard cheat trails at 32.5% of the distance, e.g. 20 becomes 6.5.
		_targetDist = CheatManager.bLavaHard ? distanceMin * 0.325f : distanceMin;
		_speed = speedStart;
	}

	// **************************************************
	// State Control
	// **************************************************
	public void StartLava(bool fullReset)
	{
		// This also cancels LavaWarning and DelayedRestart, which is why LavaWarning is started
		// again below.
		StopAllCoroutines();
		_trailRenderer.time = restarting ? 1.0f : 5.0f;
		_trailRenderer.startWidth = _startWidth;
		_trailRenderer.endWidth = _endWidth;
		lavaVFX.SetActive(true);
		StartCoroutine("LavaWarning");
		// Passing true chases the player; passing false runs the fast death sweep.
		_state = fullReset ? LavaState.ACTIVE : LavaState.DEATH;
		if(restarting) StartCoroutine("RestartLavaSlow");
	}

	public void StopLava()
	{
		StopAllCoroutines();
		stopPos = _transform.position;
		_trailRenderer.time = 0;
		_trailRenderer.startWidth = 0;
		_trailRenderer.endWidth = 0;
		_state = LavaState.INACTIVE;
	    _particle.Clear(true);
		lavaVFX.SetActive(false);
		if(withinRangeSFX) {
			AudioManager.Instance.FadeAudio(AudioManager.SourceType.LAVA, 1.0f);
			withinRangeSFX = false;
		}
	}

	public void LevelReset()
	{
		StopAllCoroutines();
		if(withinRangeSFX) AudioManager.Instance.FadeAudio(AudioManager.SourceType.LAVA, 0.25f);
		withinRangeSFX = false;
		_state = LavaState.INACTIVE;
		_transform.position = startPos;
		_trailRenderer.time = 0;
		_trailRenderer.startWidth = 0;
		_trailRenderer.endWidth = 0;
		_speed = speedStart;
		_targetDist = distanceMin;
		stopPos = startPos;
		withinRange = false;
		restarting = true;
		_bonkLast = 0;
		_bonkCount = 0;
		_bonkDist = 0;
		_bonkTimer = 0;

		// Turns off the player's lava effect, because withinRange is cleared above and LateUpdate
		// would never send the off call.
		_player.ActivateLava(false);
	}

	public void AdjustLavaSpeed(bool bail)
	{
		if(CheatManager.bLavaEasy) return;

		if(CheatManager.bLavaHard) {
			// The hard cheat pins the count at 2 and refreshes the timer on every call.
			_bonkCount = 2;
			_bonkTimer = LAVA_TIME_BONK;
		} else if(UIManager.Instance.StateTutorial > UIManager.TutorialState.CONTROLS_BASIC && (Time.time - _bonkLast) >= LAVA_TIME_BONK_DIFF) { // Let tutorial do some things without adjusting lava
			_bonkCount = Mathf.Clamp(_bonkCount + 1, 0, 3);
			_bonkTimer = LAVA_TIME_BONK;
			_bonkLast = Time.time;
		}
	}

	public void StartLavaDeath(Transform p, bool attach)
	{
		_bonkCount = 0;
		_bonkDist  = 0;
		_bonkTimer = LAVA_TIME_BONK;
		// Saved so RestartLava can resume at the pre-death speed rather than the death speed.
		_speedPrev = _speed;
		stopPos = _transform.position;
		restarting = false;

		StartLava(false);

		if(!withinRangeSFX) {
			AudioManager.Instance.PlayAudioQueued(AudioManager.SourceType.LAVA, "LavaLoop", true, 1.0f, 0.5f, 0.0f, 0.0f, 0.0f);
			withinRangeSFX = true;
		} else {
			// When the loop is already playing, this puts _diff beyond the sound range so
			// distFactor reads below zero.
			_diff = LAVA_DIST_SFX + 5.0f;
		}
		if(attach) {
			p.parent = _transform;
			AudioManager.Instance.PlayAudio(AudioManager.SourceType.LAVA_ALT, "LavaKill", false);
		} else {
			// The kill sound waits until the lava passes the player's x position at the moment of
			// death.
			StartCoroutine("DelayedDeath", p.position.x);
		}
	}

	IEnumerator DelayedDeath(float xPos)
	{
		while(_transform.position.x < xPos) {
			yield return 0;
		}
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.LAVA_ALT, "LavaKill", false);
	}

	public void StartLavaEndGame()
	{
		stopPos = _transform.position;
		_state = LavaState.ENDGAME;
		// An infinite trail time keeps the whole trail visible.
		_trailRenderer.time = Mathf.Infinity;
		if(withinRangeSFX) {
			AudioManager.Instance.FadeAudio(AudioManager.SourceType.LAVA, 1.0f);
			withinRangeSFX = false;
		}
	}

	public void RestartLava(PlayerPhysics player)
	{
		_trailRenderer.time = 0;
		_trailRenderer.startWidth = 0;
		_trailRenderer.endWidth = 0;
	    _particle.Clear(true);
		lavaVFX.SetActive(false);
		_transform.position = stopPos;
		_speed = _speedPrev;
		_state = LavaState.INACTIVE;
		restarting = true;
		if(withinRangeSFX) {
			AudioManager.Instance.FadeAudio(AudioManager.SourceType.LAVA, 0.5f);
			withinRangeSFX = false;
		}
		// Stopping by name first keeps only one polling loop running.
		StopCoroutine("DelayedRestart");
		StartCoroutine("DelayedRestart");
	}

	IEnumerator DelayedRestart()
	{
		// The lava returns only once the player is 50 units past where it stopped, checked once
		// per second.
		float restartPos = stopPos.x + LAVA_DIST_RESET;
		Vector3 pos;
		do {
			yield return new WaitForSeconds(1.0f);
			pos = _player.position;
		} while(pos.x < restartPos);
		StartLava(true);
	}

	IEnumerator RestartLavaSlow()
	{
		// The trail lasts 1 s, then 5 s after 1.5 s; after 3 s the chase switches to the
		// distance-based lerp rate.
		yield return new WaitForSeconds(1.5f);
		_trailRenderer.time = 5;
		yield return new WaitForSeconds(1.5f);
		restarting = false;
	}

	// **************************************************
	// Lava Effects
	// **************************************************
	void LateUpdate()
	{
		// Activate player lava effect if near
		switch(_state) {
		case LavaState.INACTIVE:
			break;
		case LavaState.ACTIVE:
			UpdateVelocity();
			// The player's effect is toggled only on a change of side, so ActivateLava is not
			// called every frame.
			if(_transform.position.x > _player.HipsRB.position.x) {
				if(!withinRange) {
					withinRange = true;
					_player.ActivateLava(true);
				}
			} else if(withinRange) {
				withinRange = false;
				_player.ActivateLava(false);
			}
			break;
		case LavaState.DEATH:
		case LavaState.ENDGAME:
			// Accelerates at 100 units/s², e.g. from 10 it reaches 50 in 0.4 s.
			if(_speed < LAVA_SPEED_DEATH) {
				_speed = Mathf.MoveTowards(_speed, LAVA_SPEED_DEATH, LAVA_SPEED_DEATH_ACCEL * Time.deltaTime);
			}
			UpdateVelocity();
			// Once the lava is 60 units ahead of the camera, the trail is frozen in full and
			// movement stops.
			if(_transform.position.x > (Camera.main.transform.position.x + 60.0f)) {
				_trailRenderer.time = Mathf.Infinity;
				_state = LavaState.IDLE;
			}
			break;
		case LavaState.IDLE:
			if(_lavaMat != null) {
				Vector2 uv = _lavaMat.mainTextureOffset;
				// Scrolls at 5% of the speed and wraps back below 1.
				uv.x += _speed * Time.deltaTime * 0.05f;
				if(uv.x > 1) uv.x--;
				_lavaMat.mainTextureOffset = uv;
			}
			break;
		}
	}

	void UpdateVelocity()
	{
		float dt = Time.deltaTime;
		Vector3 pos = _transform.position;

		// Update bonk timer/distance
		if(_bonkCount > 0) {
			// With no new hit for 8.5 s, one hit is forgotten. Otherwise _bonkDist eases toward
			// BonkDist times the count, e.g. 2 hits in world 0 approach 28.
			_bonkTimer -= dt;
			if(_bonkTimer <= 0) {
				_bonkCount--;
				_bonkTimer = LAVA_TIME_BONK;
				if(_bonkCount <= 0) _bonkDist = 0;
			} else {
				_bonkDist = Mathf.Lerp(_bonkDist, BonkDist * _bonkCount, dt * LAVA_SPEED_BONK);
			}
		}

		// Move towards player
		switch(_state) {
		case LavaState.ACTIVE:
			// The z position is fixed at -3 whatever the player's depth.
			Vector3 newPos = new Vector3(_player.position.x - TargetDist, pos.y, -3.0f);
			// The lava only closes on the target from behind and is never pulled back.
			if((newPos - pos).x > 0) {
				// The factor is the squared gap times dt, and Vector3.Lerp clamps it at 1. A gap
				// of 2 moves 4*dt of the way; a large gap snaps to the target.
				pos = Vector3.Lerp(pos, newPos, (restarting ? 5 : (newPos - pos).sqrMagnitude) * dt);
			}
			break;
		case LavaState.DEATH:
		case LavaState.ENDGAME:
			break;
		}
		
		// Move forward
		pos += new Vector3(_speed, 0, 0) * dt;
		RaycastHit hit;
		// Casts 1000 units down from 100 above against layer mask 512. On a miss, y and rotation
		// keep their previous values.
		if(Physics.Raycast(pos + rayOffset, Vector3.down, out hit, 1000, 512)) {
			pos.y = hit.point.y;
			// The cross product with forward gives the slope direction, so the lava faces along
			// the ground with its up along the normal.
			Vector3 tangent = Vector3.Cross(Vector3.forward, hit.normal);
			_transform.rotation = Quaternion.LookRotation(tangent.normalized, hit.normal);
		}
		_transform.position = pos;
	}

	IEnumerator LavaWarning()
	{
		while(true) {
			yield return new WaitForSeconds(LAVA_TIME_UPDATE);
			if(_state == LavaState.ACTIVE) {
				// Distance is taken from the player's transform, not the hips body used in
				// LateUpdate.
				_diff = _player.transform.position.x - _transform.position.x;
				// Both comparisons are strict, so at exactly 35 units the sound is left as it is.
				if(!withinRangeSFX && _diff < LAVA_DIST_SFX) {
					AudioManager.Instance.PlayDistanceBasedAudio(this, AudioManager.SourceType.LAVA, "LavaLoop", 0, 1);
					withinRangeSFX = true;
				} else if(withinRangeSFX && _diff > LAVA_DIST_SFX) {
					AudioManager.Instance.StopAudio(AudioManager.SourceType.LAVA);
					withinRangeSFX = false;
				}
			}
		}
	}

	void OnDestroy()
	{
		if(_lavaMat != null) {
			// Resets the shared material's scroll, since IDLE changes it in place.
			_lavaMat.mainTextureOffset = new Vector2(0f, 0.5f);
		}
	}

}

using UnityEngine;

using ActionType = PlayerPhysics.ActionType;
using LandType = PlayerPhysics.LandType;

using Welderix.Util;

/// <summary>
/// Tracks the level's challenge, its three score goals (the badges) and the coins picked up.
/// A challenge counts the rider's actions toward its goal and is complete on reaching it; the
/// NO_ challenges are limits instead, complete while the count stays below the goal, and running
/// out of NO_TIME time kills the rider.
/// </summary>
public class ObjectiveManager : MonoBehaviour
{
	#region MessageClass

	public class ChallengeObjectiveMessage : Message
	{
		public ChallengeType Challenge;
		public float ChallengeProgress;
		public int ChallengeGoal;
		public bool ChallengeComplete;

		public ChallengeObjectiveMessage( ObjectiveManager sender, ChallengeType challenge, float progress, int goal, bool complete ) : base( new Message.Header( sender ) )
		{
			Challenge = challenge;
			ChallengeProgress = progress;
			ChallengeGoal = goal;
			ChallengeComplete = complete;
		}
	}

	/// <summary>
	/// Sent as the score reaches a score goal: its index (0 to 2) and its value.
	/// </summary>
	public class ScoreObjectiveMessage : Message
	{
		public int ScoreObjectiveIndex;
		public int ScoreObjectiveGoal;

		public ScoreObjectiveMessage( ObjectiveManager sender, int index, int goal ) : base( new Message.Header( sender ) )
		{
			ScoreObjectiveIndex = index;
			ScoreObjectiveGoal = goal;
		}
	}

	#endregion

	/// <summary>
	/// NONE (also read as NULL and DEFAULT) is a level without a challenge.
	/// </summary>
	public enum ChallengeType
	{
		NONE = 0,
		NULL = NONE,
		DEFAULT = NONE,
		JUMP,
		SLAM,
		GRIND,
		GRIND_UPSIDEDOWN,
		GRIND_SWITCH,
		GRIND_SLAM,
		FLIP,
		BACKFLIP,
		FRONTFLIP,
		MULTIFLIP,
		PERFECT_FLIP,
		PERFECT_FRONTFLIP,
		DESTROY,
		DESTROY_SLAM,
		ENEMY,
		ENEMY_SLAM,
		ENEMY_GRIND,
		COLLECT_COIN,
		COLLECT,
		CLOUD,
		AIR_TIME,
		SCORE,
		NO_BAIL,
		NO_TIME,
		NO_JUMP,
		FLAGS,
	}

	const int COIN_VALUE = 1;
	const int COIN2_VALUE = 5;

	static ObjectiveManager _instance;
	public static ObjectiveManager Instance { get { return _instance; } }

	public ChallengeType ChallengeCurrent { get { return _challenge; } }
	public int CoinsCollected { get { return _coins; } }
	public bool NoObjective { get { return _challenge == ChallengeType.NONE; } }
	public bool ChallengeComplete { get { return IsLimit ? _progress < _goal : _progress >= _goal; } }

	bool IsLimit { get { return _challenge == ChallengeType.NO_BAIL || _challenge == ChallengeType.NO_TIME || _challenge == ChallengeType.NO_JUMP; } }

	ChallengeType _challenge;
	int _goal;
	float _progress;
	int[] _scoreGoals = new int[3];
	int _scoreGoalIndex;
	int _coins;

	MessageRouter.Handler _messageHandler;

	void Awake()
	{
		_instance = this;
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<PlayerPhysics.PlayerActionMessage>( OnMessage_PlayerAction );
		_messageHandler.AddHandler<PlayerPhysics.StateChangeMessage>( OnMessage_PlayerStateChange );
		_messageHandler.AddHandler<ScoreManager.ScoreUpdateMessage>( OnMessage_ScoreUpdate );
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	public void InitializeObjectives( ChallengeType type, int goal, int[] scoreGoals )
	{
		_challenge = type;
		_goal = goal;
		scoreGoals.CopyTo( _scoreGoals, 0 );
		ResetObjectives();
	}

	public void ResetObjectives()
	{
		_progress = 0f;
		_scoreGoalIndex = 0;
		_coins = 0;
	}

	public void GetObjectives( out ChallengeType type, out int progress, out int goal )
	{
		type = _challenge;
		progress = (int)_progress;
		goal = _goal;
	}

	/// <summary>
	/// Fills thresholds with the three score goals and score with the current score.
	/// </summary>
	public void GetResults( ref int[] thresholds, ref int score )
	{
		_scoreGoals.CopyTo( thresholds, 0 );
		score = ScoreManager.Instance.Score;
	}

	/// <summary>
	/// Whether an action counts toward the challenge. Challenges not listed count the action of
	/// the same name (JUMP, SLAM, GRIND_UPSIDEDOWN, GRIND_SWITCH, GRIND_SLAM, BACKFLIP, FRONTFLIP,
	/// DESTROY_SLAM, COLLECT, CLOUD, AIR_TIME).
	/// </summary>
	bool Counts( ActionType action, float amount, LandType land )
	{
		bool flip = action == ActionType.BACKFLIP || action == ActionType.FRONTFLIP;
		switch( _challenge )
		{
			case ChallengeType.NONE:				return false;
			case ChallengeType.FLIP:				return flip;
			case ChallengeType.MULTIFLIP:			return flip && amount >= 2f;
			case ChallengeType.PERFECT_FLIP:		return flip && land == LandType.PERFECT;
			case ChallengeType.PERFECT_FRONTFLIP:	return action == ActionType.FRONTFLIP && land == LandType.PERFECT;
			case ChallengeType.GRIND:				return action == ActionType.GRIND || action == ActionType.GRIND_UPSIDEDOWN;
			case ChallengeType.DESTROY:				return action == ActionType.DESTROY || action == ActionType.DESTROY_SLAM;
			case ChallengeType.ENEMY:				return action >= ActionType.ENEMY && action <= ActionType.ENEMY_GRIND_SLAM;
			case ChallengeType.ENEMY_SLAM:			return action == ActionType.ENEMY_SLAM || action == ActionType.ENEMY_GRIND_SLAM;
			case ChallengeType.ENEMY_GRIND:			return action == ActionType.ENEMY_GRIND || action == ActionType.ENEMY_GRIND_SLAM;
			case ChallengeType.COLLECT_COIN:		return action == ActionType.COLLECT_COIN || action == ActionType.COLLECT_COIN2;
			case ChallengeType.NO_TIME:				return action == ActionType.TIME;
			case ChallengeType.NO_JUMP:				return action == ActionType.JUMP;
			default:								return action.ToString() == _challenge.ToString();
		}
	}

	void OnMessage_PlayerAction( PlayerPhysics.PlayerActionMessage msg )
	{
		if( msg.Action == ActionType.COLLECT_COIN )
		{
			_coins += COIN_VALUE;
		}
		else if( msg.Action == ActionType.COLLECT_COIN2 )
		{
			_coins += COIN2_VALUE;
		}

		if( Counts( msg.Action, msg.ActionAmount, msg.ActionLand ) )
		{
			AddProgress( Amount( _challenge, msg ) );
		}
	}

	/// <summary>
	/// What a counted action adds to a challenge, here and in the tutorial prompts: its amount,
	/// but a multiflip counts once however many flips it holds.
	/// </summary>
	public static float Amount( ChallengeType challenge, PlayerPhysics.PlayerActionMessage msg )
	{
		return challenge == ChallengeType.MULTIFLIP ? 1f : msg.ActionAmount;
	}

	void OnMessage_PlayerStateChange( PlayerPhysics.StateChangeMessage msg )
	{
		if( _challenge == ChallengeType.NO_BAIL && msg.NewState == PlayerPhysics.States.PhysicsState_Bail )
		{
			AddProgress( 1f );
		}
	}

	void OnMessage_ScoreUpdate( ScoreManager.ScoreUpdateMessage msg )
	{
		if( _challenge == ChallengeType.SCORE )
		{
			AddProgress( msg.ScoreTotal - _progress );
		}

		while( _scoreGoalIndex < _scoreGoals.Length && msg.ScoreTotal >= _scoreGoals[_scoreGoalIndex] )
		{
			MessageRouter.Instance.SendMessage( new ScoreObjectiveMessage( this, _scoreGoalIndex, _scoreGoals[_scoreGoalIndex] ) );
			_scoreGoalIndex++;
		}
	}

	/// <summary>
	/// A completed challenge stops counting, so its completion is sent once. Limits keep counting
	/// and are never sent as complete; NO_TIME kills the rider as the time passes the goal (a
	/// continue takes time back off).
	/// </summary>
	void AddProgress( float amount )
	{
		if( !IsLimit && ChallengeComplete )
		{
			return;
		}

		bool wasOver = _progress >= _goal;
		_progress += amount;
		MessageRouter.Instance.SendMessage( new ChallengeObjectiveMessage( this, _challenge, _progress, _goal, !IsLimit && ChallengeComplete ) );

		if( _challenge == ChallengeType.NO_TIME && !wasOver && _progress >= _goal )
		{
			PlayerController.Instance.playerPhysics.ActivateNoObjectiveDeath();
		}
	}
}

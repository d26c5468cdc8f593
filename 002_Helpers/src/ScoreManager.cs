using UnityEngine;

using ActionType = PlayerPhysics.ActionType;
using LandType = PlayerPhysics.LandType;

using Welderix.Util;

/// <summary>
/// Scores the rider's actions. Each action the score panel names (PanelScoreInfo) is worth its
/// points per unit (flip, metre, item), times the landing factor, the multiplier and the gadget
/// bonus. Collection items raise the multiplier by their value up to the cap; a bonk or bail drops
/// it back to 1. The level's flip, grind, enemy and cloud totals are kept for the save's stats.
/// </summary>
public class ScoreManager : MonoBehaviour
{
	#region MessageClass

	public class ScoreUpdateMessage : Message
	{
		public int ScoreTotal;
		public ActionType ScoreAction;
		public LandType ScoreActionLand;
		public int ScoreAdd;
		public int ScoreActionAmt;

		public ScoreUpdateMessage( ScoreManager sender, int total, ActionType action, LandType land, int add, int amount ) : base( new Message.Header( sender ) )
		{
			ScoreTotal = total;
			ScoreAction = action;
			ScoreActionLand = land;
			ScoreAdd = add;
			ScoreActionAmt = amount;
		}
	}

	public class MultiplierUpdateMessage : Message
	{
		public float ScoreMultiplier;

		public MultiplierUpdateMessage( ScoreManager sender, float multiplier ) : base( new Message.Header( sender ) )
		{
			ScoreMultiplier = multiplier;
		}
	}

	#endregion

	const float MULTIPLIER_MAX = 5f;

	const float LAND_PERFECT = 2f;
	const float LAND_POOR = 0.5f;

	static ScoreManager _instance;
	public static ScoreManager Instance { get { return _instance; } }

	public int Score { get { return _score; } }
	public float Multiplier { get { return _multiplier; } }

	/// <summary>
	/// Set by PlayerPhysics from the active gadget: 0.25 adds a quarter to every score.
	/// </summary>
	public float GadgetScoreIncreasePercentage { get; set; }
	/// <summary>
	/// Set by PlayerPhysics from the active gadget: added to the multiplier's cap.
	/// </summary>
	public float GadgetMultiplierMax { get; set; }

	int _score;
	float _multiplier = 1f;

	int _flips;
	float _grindMeters;
	int _enemies;
	int _clouds;

	MessageRouter.Handler _messageHandler;

	void Awake()
	{
		_instance = this;
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<PlayerPhysics.PlayerActionMessage>( OnMessage_PlayerAction );
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	/// <summary>
	/// Points for one unit of an action; 0 for actions that don't score.
	/// </summary>
	static int GetPoints( ActionType action )
	{
		switch( action )
		{
			case ActionType.BACKFLIP:
			case ActionType.FRONTFLIP:			return 500;
			case ActionType.GRIND:				return 10;
			case ActionType.GRIND_UPSIDEDOWN:	return 20;
			case ActionType.DESTROY:			return 250;
			case ActionType.DESTROY_SLAM:		return 400;
			case ActionType.ENEMY:				return 300;
			case ActionType.ENEMY_SLAM:
			case ActionType.ENEMY_GRIND:		return 500;
			case ActionType.ENEMY_GRIND_SLAM:	return 750;
			case ActionType.COLLECT_COIN:		return 10;
			case ActionType.COLLECT_COIN2:		return 50;
			case ActionType.COLLECT:			return 100;
			case ActionType.CLOUD:				return 200;
			default:							return 0;
		}
	}

	void OnMessage_PlayerAction( PlayerPhysics.PlayerActionMessage msg )
	{
		CountStats( msg.Action, msg.ActionAmount );

		int points = GetPoints( msg.Action );
		if( points == 0 )
		{
			return;
		}

		float land = msg.ActionLand == LandType.PERFECT ? LAND_PERFECT : ( msg.ActionLand == LandType.POOR ? LAND_POOR : 1f );
		int add = Mathf.RoundToInt( points * msg.ActionAmount * land * _multiplier * ( 1f + GadgetScoreIncreasePercentage ) );
		_score += add;
		MessageRouter.Instance.SendMessage( new ScoreUpdateMessage( this, _score, msg.Action, msg.ActionLand, add, (int)msg.ActionAmount ) );

		if( msg.Action == ActionType.COLLECT )
		{
			float multiplier = Mathf.Min( _multiplier + msg.ActionAmount, MULTIPLIER_MAX + GadgetMultiplierMax );
			if( multiplier > _multiplier )
			{
				SetMultiplier( multiplier );
			}
		}
	}

	void CountStats( ActionType action, float amount )
	{
		switch( action )
		{
			case ActionType.BACKFLIP:
			case ActionType.FRONTFLIP:			_flips += (int)amount;		break;
			case ActionType.GRIND:
			case ActionType.GRIND_UPSIDEDOWN:	_grindMeters += amount;		break;
			case ActionType.ENEMY:
			case ActionType.ENEMY_SLAM:
			case ActionType.ENEMY_GRIND:
			case ActionType.ENEMY_GRIND_SLAM:	_enemies += (int)amount;	break;
			case ActionType.CLOUD:				_clouds += (int)amount;		break;
		}
	}

	void SetMultiplier( float multiplier )
	{
		_multiplier = multiplier;
		MessageRouter.Instance.SendMessage( new MultiplierUpdateMessage( this, _multiplier ) );
	}

	public void ResetMultiplier()
	{
		if( _multiplier > 1f )
		{
			SetMultiplier( 1f );
		}
	}

	public void ResetScore()
	{
		_score = 0;
		_multiplier = 1f;
	}

	/// <summary>
	/// Adds the totals counted since the last call to the save's stats. Whole grind metres are
	/// posted; the part metre waits for the next call.
	/// </summary>
	public void UpdateStats()
	{
		int grinds = (int)_grindMeters;
		GameManager.SaveData.UpdateLevelStats( _flips, grinds, _enemies, _clouds );
		_flips = 0;
		_grindMeters -= grinds;
		_enemies = 0;
		_clouds = 0;
	}
}

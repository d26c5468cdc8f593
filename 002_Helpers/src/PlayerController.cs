using UnityEngine;
using System.Collections;

using Welderix.Util;

/// <summary>
/// Turns screen touches into the rider's actions, as the control hints show them. On the ground a
/// left tap jumps and a right hold slides (on a rail it switches the grind). In the air a left hold
/// backflips, a right hold frontflips and holding both slams; a left tap just after rolling off an
/// edge is still a jump. The equipped gadget is put on when its timer runs out.
/// </summary>
public class PlayerController : MonoBehaviour
{
	static PlayerController _instance;
	public static PlayerController Instance { get { return _instance; } }

	public PlayerPhysics playerPhysics;

	bool _leftHeld;
	bool _rightHeld;
	bool _sliding;
	bool _rotating;

	MessageRouter.Handler _messageHandler;

	void Awake()
	{
		_instance = this;
		playerPhysics = GetComponent<PlayerPhysics>();
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<PlayerPhysics.PlayerGadgetItemMessage>( OnMessage_PlayerGadgetItem );
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	/// <summary>
	/// Touches on the left half of the screen are left, the rest right. Presses count only in play;
	/// releases always do, so nothing stays held.
	/// </summary>
	void Update()
	{
		for( int i = 0; i < Input.touchCount; i++ )
		{
			Touch touch = Input.GetTouch( i );
			bool left = touch.position.x < Screen.width * 0.5f;
			switch( touch.phase )
			{
				case TouchPhase.Began:
					if( LevelManager.State == LevelManager.LevelState.GAME )
					{
						Press( left );
					}
					break;
				case TouchPhase.Ended:
				case TouchPhase.Canceled:
					Release( left );
					break;
			}
		}
	}

	void Press( bool left )
	{
		if( left )
		{
			_leftHeld = true;
		}
		else
		{
			_rightHeld = true;
		}

		switch( playerPhysics.State )
		{
			case PlayerPhysics.States.PhysicsState_Ground:
				if( left )
				{
					playerPhysics.Ollie();
				}
				else
				{
					playerPhysics.ActivateSlide( true );
					_sliding = true;
				}
				break;
			case PlayerPhysics.States.PhysicsState_Air:
				if( _leftHeld && _rightHeld )
				{
					playerPhysics.ActivateRotation( false );
					_rotating = false;
					playerPhysics.ActivateSlamDown( true, false );
				}
				else if( left && playerPhysics.canLateJump )
				{
					playerPhysics.Ollie();
				}
				else
				{
					playerPhysics.ActivateRotation( true, left );
					_rotating = true;
				}
				break;
		}
	}

	void Release( bool left )
	{
		if( left )
		{
			_leftHeld = false;
		}
		else
		{
			_rightHeld = false;
			if( _sliding )
			{
				playerPhysics.ActivateSlide( false );
				_sliding = false;
			}
		}
		if( _rotating )
		{
			playerPhysics.ActivateRotation( false );
			_rotating = false;
		}
		playerPhysics.ActivateSlamDown( false, false );
	}

	/// <summary>
	/// The gadget message starts the gadget's timer (as the HUD's item timer shows it); a reset
	/// message stops it.
	/// </summary>
	void OnMessage_PlayerGadgetItem( PlayerPhysics.PlayerGadgetItemMessage msg )
	{
		StopCoroutine( "DelayedActivateItem" );
		if( !msg.ResetGadget )
		{
			StartCoroutine( "DelayedActivateItem", msg );
		}
	}

	IEnumerator DelayedActivateItem( PlayerPhysics.PlayerGadgetItemMessage msg )
	{
		yield return new WaitForSeconds( msg.Duration );
		if( playerPhysics.ActiveGadgetType == PlayerPhysics.ItemFlags.None && playerPhysics.canTrigger )
		{
			playerPhysics.ActivateItem( msg.Gadget );
		}
	}
}

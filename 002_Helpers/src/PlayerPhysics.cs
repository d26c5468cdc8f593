/*
 * Runs the rider's movement as a finite state machine whose Idle, Ground, Air, Bail and Death
 * states are nested classes acting on the owning component through Owner. In GAME or GAME_START
 * each Update calls DoPhysics, which records the old position and runs the current state's
 * Execute. Ground and Air integrate velocity, cap speed, raycast for collisions and report the
 * next state from Transition, while StartBail, StartDeath, StartSession, ForceToGround and Reset
 * change state from outside. Rider status lives in two bit sets, physics flags and death flags,
 * and static gadget modifiers are rebuilt by setGadgetVariables whenever the equipped item
 * changes. State changes, tricks, grinds, hits and elapsed time are broadcast as the three nested
 * message types, and audio, effects, camera and score are driven from the same calls.
 */
using UnityEngine;
using System.Collections;

using ActionType = PlayerPhysics.ActionType;
using LandType = PlayerPhysics.LandType;
using ItemFlags = PlayerPhysics.ItemFlags;
using PhysicsStateFlags = PlayerPhysics.PhysicsStateFlags;
using DeathFlags = PlayerPhysics.DeathFlags;

using SourceType = AudioManager.SourceType;

using Welderix.Util;

public class PlayerPhysics : MonoBehaviour
{
	#region MessageClass

	/// <summary>
	/// Sent from each physics state's Enter. It carries the state being entered and the value left
	/// in _previousState by the state that just exited, so listeners can react to one particular
	/// transition such as Air to Ground.
	/// </summary>
	public class StateChangeMessage : Message
	{
		public States NewState;
		public States PrevState;

		public StateChangeMessage( PlayerPhysics sender, States newState, States prevState ) : base( new Message.Header( sender ) )
		{
			NewState = newState;
			PrevState = prevState;
		}

		/// <summary>
		/// Only the new state appears in the text form, so a log shows where the rider went but not
		/// where from.
		/// </summary>
		public override string ToString()
		{
			return NewState.ToString();
		}
	}

	/// <summary>
	/// ActionAmount means different things per action: a flip count for BACKFLIP and FRONTFLIP, the
	/// grind distance for GRIND and GRIND_UPSIDEDOWN, whole seconds for AIR_TIME and TIME
	/// (ContinueSession sends -8 for TIME), and 1 for single events. ActionLand is filled only for
	/// flips.
	/// </summary>
	public class PlayerActionMessage : Message
	{
		public ActionType Action;
		public float ActionAmount;
		public LandType ActionLand;

		public PlayerActionMessage( PlayerPhysics sender, ActionType action, float amount, LandType land = LandType.NULL ) : base( new Message.Header( sender ) )
		{
			Action = action;
			ActionAmount = amount;
			ActionLand = land;
		}
	}

	/// <summary>
	/// Names the gadget to equip and the wait before it; ResetGadget true is sent only by
	/// ResetItems when the current gadget is stripped.
	/// </summary>
	public class PlayerGadgetItemMessage : Message
	{
		public ItemFlags Gadget;
		public float Duration;
		public bool ResetGadget;

		public PlayerGadgetItemMessage( PlayerPhysics sender, ItemFlags gadget, float duration, bool reset = false ) : base( new Message.Header( sender ) )
		{
			Gadget = gadget;
			Duration = duration;
			ResetGadget = reset;
		}
	}
	
	#endregion

	#region Enums

	/// <summary>
	/// GlobalState_Active is configured as the machine's global state in Start; the others are
	/// physics states, one active at a time.
	/// </summary>
	public enum States
	{
		NullState = 0,
		GlobalState_Active,
		PhysicsState_Idle,
		PhysicsState_Ground,
		PhysicsState_Air,
		PhysicsState_Bail,
		PhysicsState_Death
	}
	/// <summary>
	/// Each value is a bit index into _stateFlags (bit 1 &lt;&lt; value), so several can hold at
	/// once, such as Ollie with Jumping or Grinding with GrindingUpsideDown. Thirteen members fit
	/// easily in an int.
	/// </summary>
	public enum PhysicsStateFlags
	{
		Ollie = 0,
		Jumping,
		Grinding,
		GrindingUpsideDown,
		Tricking,
		TrickingLeft,
		TrickingRight,
		Boosting,
		Slamming,
		Cooldown,
		Sliding,
		Launching,
		Cave
	}
	/// <summary>
	/// Landing grade that AddSpeedBoost picks from the cosine between the rider's up vector and the
	/// surface normal, then sends with flip messages.
	/// </summary>
	public enum LandType
	{
		NULL = 0,
		BAIL,
		POOR,
		OK,
		PERFECT
	}
	/// <summary>
	/// Bit indices into _deathFlags. Lava and Pit decide how a death begins and ends; NoObjective
	/// marks a death caused by failing the objective.
	/// </summary>
	public enum DeathFlags
	{
		Lava = 0,
		Pit,
		NoObjective
	}
	public enum ActionType
	{
		NULL = 0,
		JUMP,
		SLAM,
		PURCHASE,
		AIR_TIME,
		BACKFLIP,
		FRONTFLIP,
		GRIND,
		GRIND_UPSIDEDOWN,
		GRIND_SWITCH,
		GRIND_SLAM,
		DESTROY,
		DESTROY_SLAM,
		ENEMY,
		ENEMY_SLAM,
		ENEMY_GRIND,
		ENEMY_GRIND_SLAM,
		COLLECT_COIN,
		COLLECT_COIN2,
		COLLECT,
		CLOUD,
		NO_BAIL,
		TIME,
	}
	/// <summary>
	/// None is -1 so it never matches a real item; the others are cast to int as item indices in
	/// ActivateItem and looked up for upgrade levels.
	/// </summary>
	public enum ItemFlags
	{
		None = -1,
		BailShield = 0,
		Magnet,
		GrindBooster,
		SnowMobile,
		FlipBooster,
		Glider,
		SlamBooster,
		GoldBoard,
		ATV,
	}
	#endregion

	#region States

	/// <summary>
	/// Does nothing per frame; it only fills the machine's global slot.
	/// </summary>
	private class GlobalState_Active : FSMState<PlayerPhysics, States>
	{
		public override void Enter() {}
		public override void Execute() {}
		public override void Exit() {}
	}
	private class PhysicsState_Idle : FSMState<PlayerPhysics, States>
	{
		private RaycastHit hitInfo;

		public override void Enter()
		{
			MessageRouter.Instance.SendMessage( new StateChangeMessage( Owner, States.PhysicsState_Idle, Owner._previousState ) );
		}
		// A rider put back on the ground in play (respawn, continue, tutorial's end) rides on.
		public override void Execute()
		{
			if( LevelManager.State == LevelManager.LevelState.GAME ) Owner.StartSession();
		}
		public override void Exit ()
		{
			// Every state's Exit writes its own id into _previousState; the next Enter reads it
			// for its StateChangeMessage and, in Ground, to decide whether landing effects play.
			Owner._previousState = States.PhysicsState_Idle;
		}
	}
	/// <summary>
	/// Runs while on a surface or rail. Each frame it applies slope gravity and auto-acceleration,
	/// clamps speed, moves, sweeps for forward collisions and snaps to the ground; Transition
	/// reports Air once SnapToGround loses contact.
	/// </summary>
	private class PhysicsState_Ground : FSMState<PlayerPhysics, States>
	{
		/// <summary>
		/// _distanceGrind sums x travelled on a rail since the last GRIND message;
		/// _distanceGrindLast is the x position at the previous frame.
		/// </summary>
		private float _distanceGrind;
		private float _distanceGrindLast;
		private float slope;
		private float targetSlope;
		/// <summary>
		/// The only value Transition reads; SnapToGround clears it when the surface is lost.
		/// </summary>
		private bool _isOnGround = true;

		public override void Enter()
		{
			// The state object is reused for every landing, so contact and lean are reset here; a
			// stale false would send the rider straight back to Air.
			_isOnGround = true;
			_distanceGrind = 0f;

			targetSlope = 0f;
			slope = 0f;
			
			Owner._triggerGrindDrop = false;

			bool grinding = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) || Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown );
			bool slamming = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming );
			bool prevAir = Owner._previousState == States.PhysicsState_Air;

			bool boosting = false;

			// A launcher or springer request made while not grounded only set triggerLauncher; on
			// landing it fires at once and the rest of Enter is skipped, so no landing effects,
			// landing boost or StateChangeMessage happen for that touch.
			if( Owner.triggerLauncher )
			{
				Owner.ActivateLauncher( Owner.launcherHeight );
				Owner.triggerLauncher = false;
				return;
			}

			// The Air state's collision sets the grinding flags before this Enter runs, so a rail
			// landing takes this branch.
			if( grinding )
			{
				_distanceGrindLast = Owner.position.x;
				switch(Owner._activeGadgetType)
				{
					case ItemFlags.GrindBooster:
						// Each rail landing with the GrindBooster adds 0.5 to the pending boost;
						// the check further down turns Boosting on whenever _speedBoost is above
						// zero.
						Owner._speedBoost += PlayerPhysics.GRINDBOOSTER_VALUE;
						EffectsManager.Instance.PlayEffect( true, "Electricity", Owner._transform, new Vector3(0f,0f,0f) );
						break;
					case ItemFlags.GoldBoard:
						EffectsManager.Instance.PlayEffect( true, "GoldBoard_Burst", Owner._transform, new Vector3(0f,0f,0f) );
						break;
					default:
						EffectsManager.Instance.PlayEffect( true, "Spark", Owner._transform, new Vector3(0f,0f,0f) );
						break;
				}

				if( slamming )
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( Owner, ActionType.GRIND_SLAM, 1f ) );
				}
			}
			else
			{
				if( boosting )
				{
					EffectsManager.Instance.PlayEffect( true, "Boost",Owner.HipsRB.transform, Vector3.zero );
				}
				
				// Ground trail by gadget: BailShield, Magnet and FlipBooster get none, the
				// GrindBooster trail hangs off the rider, and the ATV uses a lower, further-back
				// offset than the default board trail.
				switch( Owner._activeGadgetType )
				{
				case ItemFlags.BailShield:
				case ItemFlags.Magnet:
				case ItemFlags.FlipBooster:
					break;
				case ItemFlags.GrindBooster:
					EffectsManager.Instance.PlayEffect(true, "GrindBooster_Trail", Owner._transform, new Vector3(-1.41f,0.243f,-0.721f),Quaternion.identity);
					break;
				case ItemFlags.ATV:
					EffectsManager.Instance.PlayEffect( true, "Snow_Trail", Owner.BoardRB.transform, new Vector3(0f,-0.7f,-1.1f), Quaternion.Euler( 250f, 0f, 0f ) );
					break;
				default:
					EffectsManager.Instance.PlayEffect( true, "Snow_Trail", Owner.BoardRB.transform, new Vector3(0f,-0.1f,-0.65f), Quaternion.Euler( 250f, 0f, 0f ) );
					break;
				}

				// Landing effects play only when arriving from Air, so entries from Idle or a
				// respawn show none.
				if( prevAir )
				{
					if( slamming )
					{
						if( Owner._activeGadgetType == ItemFlags.SlamBooster )
						{
							EffectsManager.Instance.PlayEffect( true, "Fist_Vortex", Owner.position, Quaternion.Euler( Owner.displayNormal ) );
						}
						else
						{
							EffectsManager.Instance.PlayEffect( true, "Slam_Landing", Owner.position, Quaternion.Euler( Owner.displayNormal ) );
						}
					}	
					else
					{
						EffectsManager.Instance.PlayEffect( true, "Snow_Landing", Owner.position );
					}
					
				}
			}
			

			// A normal with positive x tilts toward the direction of travel, i.e. a downhill face;
			// landing on one steeper than 0.3 adds 0.2 boost. firstDrop suppresses this once for
			// the opening drop and is cleared on that landing.
			if( Owner.currentNormal.x > PlayerPhysics.LAND_BOOST_ANGLE && !Owner.firstDrop )
			{
				Owner._speedBoost += PlayerPhysics.LAND_BOOST_ADD;
				
				if( slamming )
				{
					if( Owner.velocity.y < PlayerPhysics.SLAM_BOOST_THRESHOLD )
					{
						// Slam bonus grows with fall speed: InverseLerp gives 1 at -20 and 0 at
						// -125, so slamT is 0 at -20 (bonus 0.2) and 1 at -125 (bonus 0.2 + 0.5 =
						// 0.7); at -72.5 the bonus is 0.45.
						float slamT = 1f - Mathf.InverseLerp( PlayerPhysics.SPEED_MAX_SLAM, PlayerPhysics.SLAM_BOOST_THRESHOLD, Owner.velocity.y );
						Owner._speedBoost += PlayerPhysics.SLAM_BOOST_ADD_MIN + PlayerPhysics.SLAM_BOOST_ADD_MAX * slamT;
					}
					
				}
			}
			else if( Owner.firstDrop )
			{
				Owner.firstDrop = false;
			}

			if( slamming )
			{
				// Slam landings set off trigger objects within 8 plus the gadget radius bonus (8 +
				// 15 = 23 at SlamBooster level 3), end the slam instantly and shake the camera,
				// harder with the SlamBooster.
				Owner.RemoteActivateObjects( PlayerPhysics.OBJECT_ACTIVATE_SLAM + PlayerPhysics.gadgetSlamRadiusIncrease, false );
				Owner.ActivateSlamDown( false, true );
				switch( Owner._activeGadgetType )
				{
					case ItemFlags.SlamBooster:
						MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_SLAM_FIST ) );
						break;
					default:
						MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_SLAM ) );
						break;
				}
				
			}
			// Any boost collected from the landing bonuses above switches boosting on;
			// UpdateSpeedBoost then drains it.
			if( Owner._speedBoost > 0 )
			{
				boosting = true;
				Owner.ActivateBoost( true );
			}
			// Contact ends any trick spin input.
			Owner.ActivateRotation( false );

			// Rail landings start a looping grind sound chosen by gadget; other landings from Air
			// play a landing hit and a speed-based ground loop; any other entry, such as from
			// Idle, only starts the quiet ground loop.
			if( grinding )
			{
				switch( Owner._activeGadgetType )
				{
					case ItemFlags.SnowMobile:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_SMobile", false, 1f );
						string grindLoop = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) ?  "Grind_SMobile_Up" : "Grind_SMobile";
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, grindLoop, true, 1f );
						break;
					case ItemFlags.Magnet:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting )? "Land_Boost" : "Land", false, 1f );
						AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Magnet_Ground", 0.25f, 0f, 0.4f, 1f );
						break;
					case ItemFlags.FlipBooster:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_Spinner", false, 1f );
						AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Spinner_Ground", 0.5f, 0.1f, 0.5f, 1f );
						break;
					case ItemFlags.GoldBoard:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_Sleigh", false, 1f );
						AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Sleigh_Ground", 0.5f, 0.1f, 0.5f, 1f );
						break;
					case ItemFlags.ATV:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "ATV_Land", false, 1f );
						AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "ATV_Ground", 0.75f, 0.25f, 0.5f, 1f );
						break;
					case ItemFlags.GrindBooster:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, "Grind_BArm", true, 1f );
						break;
					default:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, "Grind_On", true, 1f );
						break;

				}
			}
			else if( prevAir )
			{
				switch( Owner._activeGadgetType )
				{
				case ItemFlags.SnowMobile:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_SMobile", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Ground_SMobile", 0.75f, 0.25f, 0.2f, 1f );
					break;
				case ItemFlags.Magnet:
				case ItemFlags.GrindBooster:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting )? "Land_Boost" : "Land", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Magnet_Ground", 0.25f, 0f, 0.4f, 1f );
					break;
				case ItemFlags.BailShield:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting )? "Boost_Suit" : "Land", false, 1f );
					break;
				case ItemFlags.FlipBooster:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_Spinner", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Spinner_Ground", 0.5f, 0.1f, 0.5f, 1f );
					break;
				case ItemFlags.GoldBoard:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Land_Sleigh", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Sleigh_Ground", 0.75f, 0.25f, 0.5f, 1f );
					break;
				case ItemFlags.ATV:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "ATV_Land", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "ATV_Ground", 0.75f, 0.25f, 0.5f, 1f );
					break;
				default:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting )? "Land_Boost" : "Land", false, 1f );
					AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Ground", 0.5f, 0.25f, 0.2f, 1f );
					break;
				}
			}
			else
			{
				AudioManager.Instance.PlaySpeedBasedAudio( Owner, SourceType.PLAYER_STATE, "Ground", 0.1f, 0f, 0.2f, 1f );
			}
			
			// Sent last, so listeners see the landing's flags and boost already applied.
			MessageRouter.Instance.SendMessage( new StateChangeMessage( Owner, States.PhysicsState_Ground, Owner._previousState ) );
		}
		/// <summary>
		/// Order matters: velocity is integrated and clamped before the move, the forward sweep
		/// covers oldPosition (set by DoPhysics) to the new position, and the ground snap runs last
		/// so each frame ends either on a surface or marked airborne.
		/// </summary>
		public override void Execute()
		{
			// Lava kills on the ground only when not on a rail and not in a cave.
			if( Owner.IsDeathFlagSet( DeathFlags.Lava ) && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Cave ) )
			{
				Owner.StartDeath( Owner.position );
				return;
			}
			// A springer request that arrives while already grounded is dropped here rather than
			// fired; only one pending at Enter launches.
			if( Owner.triggerLauncher )
			{
				Owner.triggerLauncher = false;
			}
			UpdateVelocity();
			Owner.UpdateSpeedBoost();

			// The recharge timer only runs after a gadget loss or equip has switched
			// gadgetRecharge on.
			if( PlayerPhysics.gadgetRecharge )
			{
				Owner.UpdateBailRechargeTimer( Owner._deltaTime );
			}

			// Speed is capped before the move, so the step below never uses an over-limit
			// velocity.
			LimitGroundSpeed();

			Owner.position += Owner.velocity * Owner._deltaTime;
			
			HandleForwardCollision();
			SnapToGround();

			if( Owner.leanAnim )
			{
				Lean();
			}
			else
			{
				targetSlope = 0f;
				slope = 0f;
			}
	

			// After a snap the velocity is realigned along the surface; Launching skips this so
			// upward launch speed survives into the Air state.
			if( _isOnGround && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Launching ) )
			{
				RemoveSidewaysVelocity();
			}
		}
		/// <summary>
		/// Grind flags are cleared on every exit, so the next state never sees a stale grind.
		/// </summary>
		public override void Exit()
		{
			targetSlope = 0f;
			slope = 0f;

			if( !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
			{
				switch (Owner._activeGadgetType)
				{
				case ItemFlags.GrindBooster:
					EffectsManager.Instance.StopEffect(true, "GrindBooster_Trail", true);
					break;
				case ItemFlags.ATV:
					Owner._activeGadget.PlayEffect( false );
				break;
				}
				// Leaving plain ground starts the late-jump window now.
				Owner._wentAirborneTime = Time.time;
			}
			else
			{
				if( Owner._activeGadgetType == ItemFlags.GrindBooster )
				{
					Owner._uni.animation.Play( "Uni_Grind_Exit" );
				}
				// Leaving a rail backdates the takeoff by 0.15, so the late-jump window off a rail
				// is 0.35 - 0.15 = 0.2 seconds.
				Owner._wentAirborneTime = Time.time - PlayerPhysics.OLLIE_LATE_TIME_GRIND_DIFF;

				switch( Owner._activeGadgetType )
				{
				case ItemFlags.GrindBooster:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_STATE, "Grind_BArm_Off", false, 1f );
					EffectsManager.Instance.StopEffect( true, "Electricity", true );
					break;
				default:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_STATE, "Grind_Off", false, 1f );
					EffectsManager.Instance.StopEffect( true, "Spark", true );
					break;
				}
			}
			

			Owner._previousState = States.PhysicsState_Ground;
			Owner.SetPhysicsStateFlag( PhysicsStateFlags.Grinding, false );
			Owner.SetPhysicsStateFlag( PhysicsStateFlags.GrindingUpsideDown, false );

			EffectsManager.Instance.StopEffect( true, "Snow_Trail", true );
			EffectsManager.Instance.StopEffect( true, "SafetyGear_Snow_Trail", true );
			EffectsManager.Instance.StopEffect( true, "Spark", true );
		}
		public override States Transition(out TransitionType type)
		{
			type = TransitionType.TRANS_NORMAL;
			return _isOnGround? States.PhysicsState_Ground : States.PhysicsState_Air;
		}

		/// <summary>
		/// Builds a tangential acceleration from gravity projected onto the surface plane plus the
		/// auto-acceleration along travel, then adds accel times dt to velocity.
		/// </summary>
		private void UpdateVelocity()
		{
			Vector3 accel = new Vector3( 0f, GRAVITY_GROUND_DEFAULT, 0f );
			if( Owner.velocity.y > 0f )
			{
				accel.y *= Mathf.Min( 0f, GRAVITY_GROUND_UPHILLSCALE );
			}
			accel = MathUtil.ProjectToPlane( accel, Owner.currentNormal );
			
			bool boosting = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting );
			bool grinding = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding );

			// Kick keeps ramping the drive while below the cap that applies: boosting under
			// SPEED_MAXMAX, boosting on a rail under the grind cap, grinding under 25 plus the
			// grind bonus, or any state under 15 plus the gadget speed bonus. Otherwise the drive
			// is cut to zero at once.
			if( boosting && Owner.velocity.x < Owner.SPEED_MAXMAX || boosting && grinding && Owner.velocity.x < Owner.SPEED_MAXMAX_GRIND || grinding && Owner.velocity.x < SPEED_AVG_GRIND + gadgetGrindSpeedIncrease || Owner.velocity.x < SPEED_AVG + gadgetSpeedIncrease )
			{
				Owner.Kick();
			}
			else
			{
				Owner.autoAccelRate = 0f;
			}
			
			// Uses the travel direction above speed 1 and the surface forward otherwise, so a
			// rider at a standstill is still pushed along the slope.
			accel += ( Owner.speed > 1f ? Owner.velocity.normalized : Owner.currentForward ) * Owner.autoAccelRate;
			// The drive decays by 35 percent per second; at dt 0.016 it keeps about 99.4 percent
			// each frame.
			Owner.autoAccelRate *= 1f - AUTOACCEL_RATE_DECAY * Owner._deltaTime;

			Owner.velocity += accel * Owner._deltaTime;
		}
		/// <summary>
		/// Clamps only the horizontal part of velocity; y is set aside and restored. Boosting uses
		/// the hard caps. Without boost or cooldown, speed over 28 plus the gadget bonus is cut to
		/// the cap. With cooldown, speed is held under the hard cap and bled toward 28 by friction.
		/// Below the normal cap, friction pulls speed toward 15 and a minimum floor applies.
		/// </summary>
		private void LimitGroundSpeed()
		{
			Vector3 vel = Owner.velocity;
			float relativeUpwardSpeed = vel.y;
			vel.y = 0f;
			float speed = vel.magnitude;

			bool boosting = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting );
			bool grinding = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding );

			bool cooldown = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Cooldown );
			
			if( boosting )
			{
				if( !grinding )
				{
					if( speed > Owner.SPEED_MAXMAX )
					{
						speed = Owner.SPEED_MAXMAX;
						vel = vel.normalized * speed;
					}
				}
				else
				{
					if( speed > Owner.SPEED_MAXMAX_GRIND )
					{
						speed = Owner.SPEED_MAXMAX_GRIND;
						vel = vel.normalized * speed;
					}
				}
			}
			else
			{
				if( speed > SPEED_MAX + gadgetSpeedIncrease && !cooldown )
				{
					if( !grinding )
					{
						if( speed > SPEED_MAX + gadgetSpeedIncrease  )
						{
							speed = SPEED_MAX + gadgetSpeedIncrease;
							vel = vel.normalized * speed;
						}
					}
					else
					{
						if( speed > SPEED_MAX + gadgetGrindSpeedIncrease  )
						{
							speed = SPEED_MAX + gadgetGrindSpeedIncrease;
							vel = vel.normalized * speed;
						}
					}
				}
				else if( speed > SPEED_MAX + gadgetSpeedIncrease && cooldown )
				{
					if( !grinding )
					{
						if( speed > Owner.SPEED_MAXMAX )
						{
							speed = Owner.SPEED_MAXMAX;
							vel = vel.normalized * speed;
						}
					}
					else
					{
						if( speed > Owner.SPEED_MAXMAX_GRIND )
						{
							speed = Owner.SPEED_MAXMAX_GRIND;
							vel = vel.normalized * speed;
						}
					}
					
					// Cooldown friction is negative, so decel opposes motion: at 40 on the ground
					// the overage 12 times -1.5 times 0.016 is about -0.29 per frame.
					float maxSpeedOverage = speed - SPEED_MAX;
					float decel = 0f;
					decel = maxSpeedOverage * ( grinding? FRICTION_COOLDOWN_GRIND : FRICTION_COOLDOWN_GROUND ) * Owner._deltaTime;
					vel += vel.normalized * decel;
				}
				else
				{
					// Dropping under the normal cap ends the cooldown.
					if( cooldown )
					{
						Owner.SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, false );
					}
					if( !grinding )
					{
						if( speed > ( SPEED_AVG + gadgetSpeedIncrease ) )
						{
							// The test includes the gadget bonus but the overage is measured from
							// plain 15; at speed 20 with no gadget that is 5 times -0.05 times
							// 0.016, or -0.004 per frame.
							float overage = speed - SPEED_AVG;
							float decel = overage * FRICTION_GROUND * Owner._deltaTime;
							vel += vel.normalized * decel;
						}
						else if( speed < ( SPEED_MIN + gadgetSpeedIncrease ) )
						{
							// With SPEED_MIN 0 and no gadget this floor never raises speed; with
							// SnowMobile level 1 (+10) the rider never rolls below 10.
							speed = SPEED_MIN + gadgetSpeedIncrease;
							vel = vel.normalized * speed;
						}
					}
					else
					{
						if( speed > ( SPEED_AVG + gadgetGrindSpeedIncrease) )
						{
							float overage = speed - SPEED_AVG;
							float decel = overage * FRICTION_GRIND * Owner._deltaTime;
							vel += vel.normalized * decel;
						}
						else if( speed < ( SPEED_MIN + gadgetGrindSpeedIncrease ) )
						{
							speed = SPEED_MIN + gadgetGrindSpeedIncrease;
							vel = vel.normalized * speed;
						}
					}
				
				}
			}
			

			// Restoring y means clamping never changes climb or fall speed.
			vel.y = relativeUpwardSpeed;
			Owner.velocity = vel;

			// Magnitude exceeding x by more than 10 means a large vertical or sideways component,
			// such as a steep drop, which starts the cooldown regime.
			if( vel.magnitude > vel.x + 10 && !cooldown )
			{
				Owner.SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, true );
			}

			// Rail distance is counted along x and sent once it passes 1; the whole sum is sent,
			// so a frame ending at 1.3 sends 1.3.
			if( grinding )
			{
				_distanceGrind += Owner.position.x - _distanceGrindLast;
				if( _distanceGrind > PlayerPhysics.METERS_PER_POINT )
				{
					if( !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( Owner, ActionType.GRIND, _distanceGrind ) );
						// Subtracting the value from itself zeroes the counter, so a remainder
						// past one metre is not carried over.
						_distanceGrind -= _distanceGrind;
					}
					else
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( Owner, ActionType.GRIND_UPSIDEDOWN, _distanceGrind ) );
						_distanceGrind -= _distanceGrind;
					}
				}
				_distanceGrindLast = Owner.position.x;
			}
		}
		/// <summary>
		/// Keeps the same speed but points it along currentForward, so any drift out of the track
		/// plane or into the surface is removed. Near zero speed velocity is left as is.
		/// </summary>
		private void RemoveSidewaysVelocity()
		{
			float speed = Owner.speed;
			if( speed > float.Epsilon )
			{
				Owner.velocity = Owner.currentForward * speed;
			}
		}
		/// <summary>
		/// Sweeps from last to current position, lifted 0.206 along the normal (or 0.412 the other
		/// way when grinding upside down) and extended 0.254 ahead; a skateable hit pins the rider
		/// just off it and a steep one bails. A second sweep on the trigger mask sets off
		/// TriggeredObjects, and a sliding ATV casts far ahead for hazards and enemies.
		/// </summary>
		private void HandleForwardCollision()
		{
			Vector3 delta = Owner.currentNormal * COLLISION_FORWARD_HEIGHT * ( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) ? -2 : 1 );
			Vector3 start = Owner.oldPosition + delta;
			Vector3 end = Owner.position + delta + ( Vector3.Normalize( Owner.position - Owner.oldPosition ) * COLLISION_FORWARD_LENGTH );
			Vector3 dir = end - start;

			RaycastHit hitInfo;

			if( Physics.Raycast( start, dir.normalized, out hitInfo, dir.magnitude, COLLISION_MASK_DEFAULT ) )
			{
				if( Owner.IsSkateable( hitInfo.point, hitInfo.normal ) )
				{
					Owner.position = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
				}
				else
				{
					Owner.StartBail( hitInfo.normal );
				}
			}
			// Rail grinds without the GrindBooster shift the trigger sweep 1.5 up, or 1.5 down
			// when upside down, so objects on the rail's far side are reached.
			if( !( Owner._activeGadgetType == ItemFlags.GrindBooster ) )
			{
				if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
				{
					Vector3 grindCenter = new Vector3( 0, -1.5f, 0 );
					start += grindCenter;
					end += grindCenter;
					dir = end - start;
				}
				else if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) )
				{
					Vector3 grindCenter = new Vector3( 0, 1.5f, 0 );
					start += grindCenter;
					end += grindCenter;
					dir = end - start;
				}
			}
			
			if( Physics.Raycast( start, dir.normalized, out hitInfo, dir.magnitude, COLLISION_MASK_TRIGGER ) )
			{
				TriggeredObject t = hitInfo.collider.gameObject.GetComponent<TriggeredObject>();
				if( t )
				{
					t.ActivateObject( Owner, hitInfo.normal );
				}
			}
			if( Owner._activeGadgetType == ItemFlags.ATV )
			{
				if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Sliding ) )
				{
					// The ATV ray starts from the lifted start but ends at the unlifted position
					// plus 12 along the motion.
					end = Owner.position + ( Vector3.Normalize( Owner.position - Owner.oldPosition ) * COLLISION_FORWARD_LENGTH_ATV );
					dir = end - start;
					if( Physics.Raycast( start, dir.normalized, out hitInfo, dir.magnitude, COLLISION_MASK_TRIGGER ) )
					{
						Hazard h = hitInfo.collider.gameObject.GetComponent<Hazard>();
						// Hazards other than JUMP are set off; when the hit has no such hazard, an
						// Enemy on the same object is tried instead.
						if( h && h.type != Hazard.HazardType.JUMP )
						{
							h.ActivateObject( Owner, hitInfo.normal );
						}
						else
						{
							Enemy e = hitInfo.collider.gameObject.GetComponent<Enemy>();
							if( e )
							{
								e.ActivateObject( Owner, hitInfo.normal );
							}
						}

					}
				}
			}
		}
		/// <summary>
		/// Casts down along the normal from 3 above over 5 units. A steep hit only pushes the rider
		/// out if he sank into it. A skateable hit keeps contact unless the surface bends away by
		/// more than 45 degrees at a crest or the rider is further above it than the allowed snap
		/// gap; on contact the rider sits 0.033 above the hit and takes its normal.
		/// </summary>
		private void SnapToGround()
		{
			// An enemy contact while grinding sets _triggerGrindDrop; here it forces Air without
			// probing, and the Air sweep refuses rails until a non-rail contact clears the flag.
			if( Owner._triggerGrindDrop )
			{
				_isOnGround = false;
				return;
			}
			bool isOnGround = false;

			Vector3 currentForward, snapToForward, delta;
			float distToGround, groundDot, normalToForwardDot, snapAngle, snapAngleMin;
			RaycastHit hitInfo;
			if( Physics.Raycast( Owner.position + Owner.currentNormal * COLLISION_GROUND_HEIGHT, Owner.currentNormal * -1, out hitInfo, COLLISION_GROUND_LENGTH, COLLISION_MASK_DEFAULT ) )
			{
				delta = Owner.position - hitInfo.point;
				distToGround = delta.magnitude;
				// groundDot is the rider's height above the hit along the current normal; zero or
				// less means he has sunk into the surface.
				groundDot = Vector3.Dot( Owner.currentNormal, delta );
				
				if( !Owner.IsSkateable( hitInfo.point, hitInfo.normal ) )
				{
					if( groundDot < float.Epsilon )
					{
						Owner.position = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
					}
				}
				else
				{
					isOnGround = true;
					
					currentForward = Owner.currentForward;
					
					// Positive means the new surface tilts away ahead, as when riding over a
					// crest.
					normalToForwardDot = Vector3.Dot( hitInfo.normal, currentForward );
					snapToForward = currentForward;
		
					// The same forward vector rotated into the hit plane and the current plane;
					// their dot is the cosine of the bend between the two surfaces.
					currentForward = MathUtil.RotateToPlane( currentForward, hitInfo.normal );
					snapToForward = MathUtil.RotateToPlane( snapToForward, Owner.currentNormal );
		
					snapAngle = Vector3.Dot( currentForward, snapToForward );
					
					// A crest bending away by more than 45 degrees (cosine under about 0.707) lets
					// the rider fly off instead of sticking; bends of 90 degrees or more, with a
					// dot of zero or less, do not take this branch.
					if( normalToForwardDot > 0f && snapAngle > 0f && snapAngle < Mathf.Cos( COLLISION_GROUND_STICKANGLE * Mathf.Deg2Rad ) )
					{
						isOnGround = false;
						if( groundDot < float.Epsilon )
						{
							Owner.position = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
						}
					}
					else
					{
						// The allowed gap grows with frame distance times the tangent of the bend:
						// moving 0.5 over a 30-degree crest gives 0.5 times 0.577, about 0.29,
						// raised to the 0.3 minimum. A rider higher than that leaves the ground.
						if( groundDot > 0f )
						{
							// Clamped because rounding can push the dot just past plus or minus 1,
							// where Acos returns NaN.
							if( snapAngle < -1f )
							{
								snapAngle = -1f;
							}
							else if( snapAngle > 1f )
							{
								snapAngle = 1f;
							}
							snapAngleMin = Mathf.Acos( snapAngle );
							delta = Owner.position - Owner.oldPosition;
				
							float snapDistanceLow = delta.magnitude * Mathf.Tan( snapAngleMin );

							float snapDistanceLowMin = COLLISION_GROUND_SNAPDIST;
							if( snapDistanceLow < snapDistanceLowMin )
							{
								snapDistanceLow = snapDistanceLowMin;
							}
							if( distToGround > snapDistanceLow )
							{
								isOnGround = false;
							}
						}
						
						if( isOnGround )
						{
							Owner.currentNormal = hitInfo.normal;
						}
					}
				}

				if( isOnGround )
				{
					Owner.position = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
					Owner.UpdateDisplayNormal();
				}
			}

			_isOnGround = isOnGround;
		}

		/// <summary>
		/// Maps forward tilt into 0 to 1, with 0.5 for level and 1 for facing straight up, and
		/// hands it to the animator; SmoothStep with t of 1 yields targetSlope exactly.
		/// </summary>
		private void Lean()
		{
			targetSlope = Vector3.Dot( Owner.transform.forward, Vector3.up ) / 2 + .5f;
			slope = Mathf.SmoothStep( slope, targetSlope, 1f );
			Owner._anim.Set_Lean_Angle( slope );
		}
	}
	/// <summary>
	/// Ballistic flight: position follows constant-acceleration kinematics, trick input spins the
	/// transform and totals rotation, glider time and air speed caps apply, and the collision sweep
	/// chooses landing, grind, cave bounce or bail, clearing _isInAir for Transition.
	/// </summary>
	private class PhysicsState_Air : FSMState<PlayerPhysics, States>
	{
		/// <summary>
		/// Target Euler angles the rider drifts toward when not tricking; it starts at (0, 90, 0),
		/// the run orientation, and its x climbs at 35 degrees per second.
		/// </summary>
		private Vector3 _autoRotation;
		private Vector3 _autoRotationSpeed = new Vector3( TRICK_ROTATE_AUTO, 0, 0 );
		/// <summary>
		/// Signed degrees turned this flight; AddSpeedBoost turns it into whole flips on landing.
		/// </summary>
		private float _totalRot;
		private float _airTime;
		private bool _isInAir = true;

		public override void Enter()
		{
			_isInAir = true;
			_totalRot = 0;
			_autoRotation = new Vector3(0f, 90f, 0f);
			_airTime = 0f;
			Owner.gliderTimeTracker = 0f;
			// TRICK_ROTATE_RATE is -250 and the start bonus is -75 for heavy vehicles or -25 for
			// light ones, giving starting rates of -175 and -225 degrees per second.
			Owner.RotateRate = TRICK_ROTATE_RATE - gadgetRotationStartIncrease;

			MessageRouter.Instance.SendMessage( new StateChangeMessage( Owner, States.PhysicsState_Air, Owner._previousState ) );

			// Leaving the ground with no ollie or jump, such as rolling off a crest, counts as an
			// automatic ollie, which is what lets canLateJump grant a jump within 0.35 seconds.
			if( !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Ollie ) && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Jumping ) )
			{
				//not ollie or jump, so ollie
				Owner._anim.Play_Ollie( false, Owner._previousState == States.PhysicsState_Idle );
				Owner.SetPhysicsStateFlag( PhysicsStateFlags.Ollie, true );
				AudioManager.Instance.StopAudio( SourceType.PLAYER_STATE );

				if( Owner._activeGadgetType == ItemFlags.Glider && !Owner._gliderOpen )
				{
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_STATE, "Fly", false, 1f);
					EffectsManager.Instance.PlayEffect(true, "Glider_Trail", Owner.HipsRB.transform,new Vector3(0f,0f,0f));
					Owner._glider.animation.Play( "Glider_Open" );
					Owner._gliderOpen = true;
				}
			}
			if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Sliding ) )
			{
				Owner.ActivateSlide( false );
			}
		}
		public override void Execute()
		{
			// Launching is only needed until the first air frame, where it is cleared.
			if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Launching )  )
			{
				Owner.SetPhysicsStateFlag( PhysicsStateFlags.Launching, false );
			}


			Owner.UpdateSpeedBoost();
			if( PlayerPhysics.gadgetRecharge )
			{
				Owner.UpdateBailRechargeTimer( Owner._deltaTime );
			}
			Vector3 accel = new Vector3(0f, Owner.airGravity, 0f);

			// An open glider replaces gravity with -10.5 unless slamming.
			if( Owner._gliderOpen && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
			{
				accel = new Vector3(0f, GLIDER_GRAVITY, 0f);
			}

			// Position uses p + v·dt + ½·a·dt² with the velocity from before this frame's
			// acceleration, which is exact for constant acceleration.
			Owner.position += Owner.velocity*Owner._deltaTime + accel * (0.5f * Owner._deltaTime * Owner._deltaTime);

			Vector3 v = Owner.velocity;
			v+=accel*Owner._deltaTime;
			
			// Fall speed never exceeds 125 downward.
			if( v.y < SPEED_MAX_SLAM )
			{
				v.y = SPEED_MAX_SLAM;
			}
			
			// A SlamBooster slam forces an upright normal and skips all rotation.
			if( Owner._activeGadgetType == ItemFlags.SlamBooster && Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
			{
				Owner.displayNormal = Vector3.up;
				Owner.currentNormal = Vector3.up;
				Owner.UpdateDisplayNormal();
			}
			else
			{
				float rotAmount;
				if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.TrickingLeft ) )
				{
					// Rotation is about local x; rates are negative, so left spins at RotateRate
					// and right at its negation.
					rotAmount = Owner.RotateRate * Owner._deltaTime;
	
					Owner._transform.Rotate(new Vector3(1f,0f,0f), rotAmount);
					_totalRot += rotAmount;
					// The rate keeps gaining the increment each frame until it reaches -500 minus
					// the gadget maximum: with no gadget it grows by -5 per frame from -250 to
					// -500; FlipBooster level 3 adds -20 per frame up to -625.
					if( Owner.RotateRate > TRICK_ROTATE_RATE_MAX - gadgetRotationIncreaseMax )
					{
						Owner.RotateRate += TRICK_ROTATE_RATE_INCREMENT - gadgetRotationIncrease;
					}
				}
				else if( Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.TrickingRight ) )
				{
					rotAmount = Owner.RotateRate * Owner._deltaTime * -1f;
			
					Owner._transform.Rotate(new Vector3(1f,0f,0f), rotAmount);
					_totalRot += rotAmount;
					if( Owner.RotateRate > TRICK_ROTATE_RATE_MAX - gadgetRotationIncreaseMax )
					{
						Owner.RotateRate += TRICK_ROTATE_RATE_INCREMENT - gadgetRotationIncrease;
					}
				}
				else
				{
					// Untouched, the rider slerps toward the auto-rotation target and _totalRot
					// grows by 35 degrees per second, so a long flight can add flips on its own.
					_autoRotation += _autoRotationSpeed * Owner._deltaTime;
					Owner._transform.rotation = Quaternion.Slerp(Owner._transform.rotation, Quaternion.Euler(_autoRotation), TRICK_ROTATE_RESET_RATE * Owner._deltaTime);
					_totalRot += TRICK_ROTATE_AUTO * Owner._deltaTime;
					// Without trick input a rate beyond the start rate eases back by 5 per frame.
					if( Owner.RotateRate < TRICK_ROTATE_RATE - gadgetRotationStartIncrease )
					{
						Owner.RotateRate -= TRICK_ROTATE_RATE_INCREMENT;
					}
				}
			}

			// The glider opens once falling while glide time remains, and closes when
			// gliderTimeTracker passes gliderTimeMax (2 to 3 seconds by level).
			if( Owner._activeGadgetType == ItemFlags.Glider && !Owner._gliderOpen )
			{
				if( Owner.velocity.y < 0 && Owner.gliderTimeTracker < Owner.gliderTimeMax )
				{
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_STATE, "Fly", false, 1f);
					EffectsManager.Instance.PlayEffect(true, "Glider_Trail", Owner.HipsRB.transform,new Vector3(0f,0f,0f));
					Owner._glider.animation.Play( "Glider_Open" );
					Owner._anim.Play_Glider( true );
					Owner._gliderOpen = true;
				}
			}
			else if( Owner._activeGadgetType == ItemFlags.Glider && Owner._gliderOpen )
			{
				Owner.gliderTimeTracker += Owner._deltaTime;
				if( Owner.gliderTimeTracker > Owner.gliderTimeMax  )
				{
					AudioManager.Instance.FadeAudio( SourceType.PLAYER_ITEM, AUDIO_FADETIME );
					EffectsManager.Instance.StopEffect(true, "Glider_Trail", true);
					Owner._glider.animation.Play( "Glider_Close" );
					Owner._anim.Play_Glider( false );
					Owner._gliderOpen = false;
				}
			}
			
			bool boosting = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting );
			bool cooldown = Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Cooldown );

			if( boosting && Owner.speed < Owner.SPEED_MAXMAX )
			{
				accel += ( Owner.speed > 1f ? Owner.velocity.normalized : Owner.currentForward ) * Mathf.Lerp( Owner.autoAccelRate, ACCELERATION_BOOSTING, AUTOACCEL_RATE_BOOSTING * Owner._deltaTime );
			}
			// Air caps on x. Boosting only clips speed past both hard caps. Otherwise x above the
			// hard cap is clipped, then either bled toward 28 at -1.5 per second of overage during
			// cooldown or snapped to 28 plus the gadget bonus; between 15 plus the bonus and the
			// cap, air friction of -0.2 of the overage above 15 applies.
			if( boosting )
			{	
				if( v.x > Owner.SPEED_MAXMAX && v.x > Owner.SPEED_MAXMAX_GRIND )
				{
					if( gadgetSpeedIncrease > gadgetGrindSpeedIncrease )
					{
						v.x = Owner.SPEED_MAXMAX;
					}
					else
					{
						v.x = Owner.SPEED_MAXMAX_GRIND;
						float maxSpeedOverage = v.x - SPEED_AVG;
						float decel = 0f;
						decel = maxSpeedOverage * FRICTION_AIR * Owner._deltaTime;
						v.x += (v.normalized).x * decel;
					}
				}
			}
			else
			{
				if( v.x > Owner.SPEED_MAXMAX )
				{
					if( v.x > Owner.SPEED_MAXMAX )
					{
						v.x = Owner.SPEED_MAXMAX;
					}
					if( cooldown )
					{
						float maxSpeedOverage = v.x - SPEED_MAX;
						float decel = maxSpeedOverage * FRICTION_COOLDOWN_AIR * Owner._deltaTime;
						v.x += (v.normalized).x * decel;
					}
					else
					{
						v.x = PlayerPhysics.SPEED_MAX + PlayerPhysics.gadgetSpeedIncrease;
					}
				}
				else if( v.x > SPEED_AVG + gadgetSpeedIncrease && !boosting )
				{
					float maxSpeedOverage = v.x - SPEED_AVG;
					float decel = maxSpeedOverage * FRICTION_AIR * Owner._deltaTime;
					v.x += (v.normalized).x * decel;
				}
			}
			
			// AIR_TIME is sent once per full second aloft; subtracting 1 keeps the fraction, so
			// 1.3 seconds leaves 0.3.
			_airTime += Owner._deltaTime;
			if( _airTime > 1f )
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( Owner, ActionType.AIR_TIME, 1f ) );
				_airTime--;
			}

			Owner.velocity = v;
			
			HandleForwardCollision();
		}
		public override void Exit()
		{
			Owner._previousState = States.PhysicsState_Air;
			
			// copterEnd is set by EndSession with a copter; leaving Air then scores the spin, with
			// landing quality from the y of the normal saved at that moment.
			if( Owner.copterEnd )
			{
				float dot = Vector3.Dot( new Vector3( 0f, 1f, 0f), Owner.copterEndNormal );
				Owner.AddSpeedBoost( _totalRot, dot, true );
			}

			if( Owner._activeGadgetType == ItemFlags.Glider && Owner._gliderOpen )
			{
				AudioManager.Instance.FadeAudio( SourceType.PLAYER_ITEM, AUDIO_FADETIME );
				EffectsManager.Instance.StopEffect(true, "Glider_Trail", true);
				Owner._glider.animation.Play( "Glider_Close" );
				Owner._gliderOpen = false;
			}
			EffectsManager.Instance.StopEffect( true, "FlipBooster", false );
			EffectsManager.Instance.StopEffect( true, "Fist_Slam", true );
		}
		public override States Transition(out TransitionType type)
		{
			type = TransitionType.TRANS_NORMAL;
			return _isInAir? States.PhysicsState_Air : States.PhysicsState_Ground;
		}

		/// <summary>
		/// Sweeps from oldPosition to position plus 0.254 ahead, first over trigger objects, then
		/// over solids. A solid hit decides the outcome: rails are passed while rising or while a
		/// grind drop is pending; otherwise the rider is placed on the hit and judged by surface
		/// steepness and by how upright he is against it.
		/// </summary>
		private void HandleForwardCollision()
		{
			Vector3 dir = Vector3.Normalize( Owner.position - Owner.oldPosition );
			
			Vector3 start = Owner.oldPosition;
			Vector3 end = Owner.position + dir * COLLISION_FORWARD_LENGTH;
			Vector3 delta = end - start;

			RaycastHit hitInfo;

			if( Physics.Raycast(start, delta.normalized, out hitInfo, delta.magnitude, COLLISION_MASK_TRIGGER ) )
			{
				TriggeredObject t = hitInfo.collider.gameObject.GetComponent<TriggeredObject>();
				if( t )
				{
					t.ActivateObject( Owner, hitInfo.normal );
				}
			}
			
			if( Physics.Raycast(start, delta.normalized, out hitInfo, delta.magnitude, COLLISION_MASK_DEFAULT ) )
			{
				bool grind = hitInfo.collider.gameObject.layer == LAYER_GRIND;
				bool cave = hitInfo.collider.gameObject.layer == LAYER_CAVE;
				
				// Rising through a rail is ignored so rails can be reached from below.
				if( grind && Owner.velocity.y > 0f )
				{
					return;
				}
				if( grind && Owner._triggerGrindDrop )
				{
					Welderix.Util.Debug.Log("do not snap to grind", Welderix.Util.Debug.Channel.Simulation);
				}
				else
				{
					Vector3 hitPos = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;

					// Any real contact clears a pending grind drop.
					Owner._triggerGrindDrop = false;
					Owner.position = hitPos;
					
					float normalDot = Vector3.Dot( hitInfo.normal, Owner.currentNormal );
					
					// A surface steeper than 65 degrees from flat (normal y under about 0.423)
					// cannot be landed on: caves damp upward speed, rail edges are ignored, and
					// anything else bails.
					if( !Owner.IsSkateable( hitInfo.point, hitInfo.normal) || ( normalDot < 0.8f && hitInfo.normal.y < Mathf.Cos( COLLISION_NONSKATEABLE_ANGLE * Mathf.Deg2Rad ) ) )
					{
						if( cave )
						{
							if( Owner._velocity.y > 0f )
							{
								// Upward speed becomes a tenth of it downward, so 8 becomes -0.8.
								Owner._velocity.y = -Owner.velocity.y * 0.1f;
							}
						}
						else if( !grind )
						{
							Owner.StartBail( hitInfo.normal );
						}
					}
					else
					{				
						// Cosine between the rider's up and the surface normal: 1 is square-on,
						// and the 0.45 safe limit is about 63 degrees, lowered by the gyroscope
						// bonus (and by 0.5 in the basic tutorial).
						float flyAngle = Vector3.Dot(hitInfo.normal, Owner._transform.up);
						// Rail contact always grinds; upright enough gives a normal grind,
						// otherwise upside down.
						if( grind )
						{
							//grind
							_isInAir = false;
							Owner._speedBoost += gadgetGrindBoostIncrease;
							Owner.AddSpeedBoost(_totalRot, flyAngle, false, true);
							
							Owner.SetPhysicsStateFlag( PhysicsStateFlags.Ollie, false );
							Owner.SetPhysicsStateFlag( PhysicsStateFlags.Jumping, false );
							Owner.SetPhysicsStateFlag( PhysicsStateFlags.Grinding, true );
							
							if( flyAngle > TRICK_ROTATE_SAFE - gadgetRotateSafeIncrease )
							{
								Owner._anim.Play_Grind( false );
								Owner.SetPhysicsStateFlag( PhysicsStateFlags.GrindingUpsideDown, false );
								if( Owner._activeGadgetType == ItemFlags.GrindBooster )
								{
									Owner._uni.animation.Play( "Uni_Grind_Entry" );
								}
							}
							else
							{
								Owner._anim.Play_Grind( true );
								Owner.SetPhysicsStateFlag( PhysicsStateFlags.GrindingUpsideDown, true );
								if( Owner._activeGadgetType == ItemFlags.GrindBooster )
								{
									Owner._uni.animation.Play( "Uni_Grind_Entry" );
								}
							}
							// SlamVelocityAdd holds the forward speed taken away when the slam
							// began; contact gives it back once.
							if( Owner.SlamVelocityAdd > 0f )
							{
								Owner.velocity = new Vector3( Owner.velocity.x + Owner.SlamVelocityAdd, Owner.velocity.y, Owner.velocity.z );
								Owner.SlamVelocityAdd = 0f;
							}
							// The surface-projected velocity replaces the current one only if it
							// raises forward speed, so dropping onto a downslope turns fall speed
							// into forward speed.
							Vector3 groundVel = MathUtil.ProjectToPlane( Owner.velocity, hitInfo.normal );
							if( groundVel.x > Owner.velocity.x )
							{
								Owner.velocity = groundVel;
							}
							
							Owner.displayNormal = hitInfo.normal;
							Owner.currentNormal = hitInfo.normal;
							Owner.UpdateDisplayNormal();

						}
						else
						{
							// Cave is decided by each landing surface, and it gates lava deaths in
							// the Ground and Bail states.
							Owner.SetPhysicsStateFlag( PhysicsStateFlags.Cave, hitInfo.collider.gameObject.layer == LAYER_CAVE );
							// A normal landing needs flyAngle over the safe limit, except that a
							// SlamBooster slam always lands.
							if( flyAngle > TRICK_ROTATE_SAFE - gadgetRotateSafeIncrease || ( Owner.ActiveGadgetType == ItemFlags.SlamBooster && Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) ) )
							{
								//land
								_isInAir=false;
								Owner.AddSpeedBoost(_totalRot, flyAngle, false );

								Owner.SetPhysicsStateFlag( PhysicsStateFlags.Ollie, false );
								Owner.SetPhysicsStateFlag( PhysicsStateFlags.Jumping, false );
								Owner.SetPhysicsStateFlag( PhysicsStateFlags.Launching, false );

								if( Owner.SlamVelocityAdd > 0f )
								{
									Owner.velocity = new Vector3( Owner.velocity.x + Owner.SlamVelocityAdd, Owner.velocity.y, Owner.velocity.z );
									Owner.SlamVelocityAdd = 0f;
								}
								
								Vector3 groundVel = MathUtil.ProjectToPlane( Owner.velocity, hitInfo.normal );
								if( groundVel.x > Owner.velocity.x )
								{
									Owner.velocity = groundVel;
								}
								
								Owner.displayNormal = hitInfo.normal;
								Owner.currentNormal = hitInfo.normal;
								Owner.UpdateDisplayNormal();
							}
							else if( bailShieldActive )
							{
								if( Owner.SlamVelocityAdd > 0f )
								{
									Owner.velocity = new Vector3( Owner.velocity.x + Owner.SlamVelocityAdd, Owner.velocity.y, Owner.velocity.z );
									Owner.SlamVelocityAdd = 0f;
								}
								_totalRot = 0;
								
								Vector3 groundVel = MathUtil.ProjectToPlane( Owner.velocity, hitInfo.normal );
								if( groundVel.x > Owner.velocity.x )
								{
									Owner.velocity = groundVel;
								}
								
								Owner.displayNormal = hitInfo.normal;
								Owner.currentNormal = hitInfo.normal;
								Owner.UpdateDisplayNormal();
								
								Owner.DeactivateItem( ItemFlags.BailShield );
								Owner._activeGadgetType = ItemFlags.None;
								bailShieldActive = false;
								gadgetRecharge = true;
								Owner.setGadgetVariables();
								EffectsManager.Instance.PlayEffect( true, "ItemPickUp_Smash", Owner._transform.position + new Vector3(0f, 1f, -5f) );
								AudioManager.Instance.PlayAudio(SourceType.PLAYER_ITEM, "BArm_Explode", false, 1f );
							}
							else
							{
								Owner.StartBail( hitInfo.normal );
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// Ragdoll phase. Enter lifts the rider, strips items, enables ragdoll and kicks the hips;
	/// Execute counts down 1.75 seconds and then calls Reset once, which respawns and changes
	/// state. Lava during the ragdoll kills outside caves.
	/// </summary>
	private class PhysicsState_Bail : FSMState<PlayerPhysics, States>
	{
		private float bailTimer;
		private bool bailEnding;

		public override void Enter()
		{
			Owner.position += new Vector3( 0, 2, 0 );
			bailTimer = PlayerPhysics.BAIL_TIMER;
			bailEnding = false;

			MessageRouter.Instance.SendMessage( new StateChangeMessage( Owner, States.PhysicsState_Bail, Owner._previousState ) );
			// A bail always strips the gadget; Reset later re-announces it.
			Owner.ResetItems( true );

			Owner.EnableRagdollPhysics( true );
			Owner._anim.ResetItemAnims();
			Owner.BoostTrail.enabled = false;

			if( Owner.HipsRB != null )
			{
				// Mostly forward push plus the normalized mix of a little up and the hit normal;
				// for a wall normal of (-1, 0, 0) the result is about (0.36, 0.45, 0) before the
				// scale of 60.
				Vector3 forceDir = (Vector3.right * 1.25f + (Vector3.up * 0.5f + Owner._bailNormal).normalized );

				MessageRouter.Instance.SendMessage( new PlayerCamera.CameraTargetChangeMessage( Owner.HipsRB.transform ) );
		
				Owner.HipsRB.AddForce( forceDir * BAIL_FORCE, ForceMode.Impulse );
			}

			ScoreManager.Instance.ResetMultiplier();
		}
		public override void Execute()
		{
			if( Owner.IsDeathFlagSet( DeathFlags.Lava ) && !Owner.IsPhysicsStateFlagSet( PhysicsStateFlags.Cave ) )
			{
				Owner.StartDeath( Owner.HipsRB.position );
				return;
			}
			if( !bailEnding )
			{
				bailTimer -= Owner._deltaTime;
				if( bailTimer <= 0 )
				{
					// bailEnding keeps Reset to one call while Execute keeps running.
					bailEnding = true;
					Owner.Reset();
				}
			}
		}
		public override void Exit()
		{
			Owner.EnableRagdollPhysics( false );
			Owner._previousState = States.PhysicsState_Bail;
			MessageRouter.Instance.SendMessage( new PlayerCamera.CameraTargetChangeMessage( Owner._transform ) );

			// Leaving Bail turns the gadget recharge timer on for the run after the respawn.
			PlayerPhysics.gadgetRecharge = true;
		}
	}
	/// <summary>
	/// Final state of a run: ragdoll on and messaging only; the DelayedDeath coroutine started by
	/// StartDeath ends the level.
	/// </summary>
	private class PhysicsState_Death : FSMState<PlayerPhysics, States>
	{
		public override void Enter()
		{
			MessageRouter.Instance.SendMessage( new StateChangeMessage( Owner, States.PhysicsState_Death, Owner._previousState ) );
			Owner.EnableRagdollPhysics( true );
			Owner.BoostTrail.enabled = false;
		}
		public override void Execute()
		{
		}
		public override void Exit()
		{
			Owner.EnableRagdollPhysics( false );
			Owner._previousState = States.PhysicsState_Death;
		}
	}
	#endregion

	#region Item Constants

	/// <summary>
	/// Per-level gadget tuning read only by setGadgetVariables; suffix 1 to 3 is the upgrade level,
	/// and since higher levels pass the lower checks too, the highest reached value is the one
	/// kept.
	/// </summary>
	private const float BAILSHIELD_BONK_SPEED_REDUCTION_FACTOR_1 = 0.35f;
	private const float BAILSHIELD_BONK_SPEED_REDUCTION_FACTOR_2 = 0.75f;

	private const float BAILSHIELD_RECHARGE_TIME_1 = 10f;
	private const float BAILSHIELD_RECHARGE_TIME_2 = 5f;
	private const float BAILSHIELD_RECHARGE_TIME_3 = 3.5f;

	private const float MAGNET_COIN_RADIUS_1 = 5;
	private const float MAGNET_COIN_RADIUS_2 = 7.5f;
	private const float MAGNET_COIN_RADIUS_3 = 12.5f;

	private const float MAGNET_GEM_PERCENTAGE_1 = 0.1f;
	private const float MAGNET_GEM_PERCENTAGE_2 = 0.2f;


	private const float GLIDER_TIME_MAX_1 = 2;
	private const float GLIDER_TIME_MAX_2 = 2.5f;
	private const float GLIDER_TIME_MAX_3 = 3;

	private const float GLIDER_OLLIE_HEIGHT_INCREASE_1 = 1f;
	private const float GLIDER_OLLIE_HEIGHT_INCREASE_2 = 2f;

	private const float GLIDER_VELOCITY_UP_FACTOR = -10f;
	private const float GLIDER_VELOCITY_DOWN_FACTOR = 100f;
	private const float GLIDER_GRAVITY = -10.5f;


	private const float SNOWMOBILE_SPEED_INCREASE_1 = 10f;
	private const float SNOWMOBILE_SPEED_INCREASE_2 = 15f;
	private const float SNOWMOBILE_SPEED_INCREASE_3 = 20f;

	private const float SNOWMOBILE_SPEED_BOOST_FACTOR_INCREASE_1 = 0.2f;
	private const float SNOWMOBILE_SPEED_BOOST_FACTOR_INCREASE_2 = 0.35f;

	private const float GRINDBOOSTER_GRIND_SPEED_INCREASE_1 = 5f;
	private const float GRINDBOOSTER_GRIND_SPEED_INCREASE_2 = 10f;
	private const float GRINDBOOSTER_GRIND_SPEED_INCREASE_3 = 15f;

	private const float GRINDBOOSTER_GRIND_BOOST_INCREASE_1 = .5f;
	private const float GRINDBOOSTER_GRIND_BOOST_INCREASE_2 = 1f;

	private const float GRINDBOOSTER_GRIND_ENEMY_BURST_INCREASE = 0.75f;

	private const float BIONIC_ARM_SLAM_RADIUS_INCREASE_1 = 5f;
	private const float BIONIC_ARM_SLAM_RADIUS_INCREASE_2 = 10f;
	private const float BIONIC_ARM_SLAM_RADIUS_INCREASE_3 = 15f;

	private const float BIONIC_ARM_SLAM_BOUNCE_HEIGHT_1 = 2f;
	private const float BIONIC_ARM_SLAM_BOUNCE_HEIGHT_2 = 3f;

	private const float BIONIC_ARM_SLAM_SPRINGER_HEIGHT_INCREASE_1 = 5f;

	private const float GYROSCOPE_ROTATION_INCREASE_1 = 5f;
	private const float GYROSCOPE_ROTATION_INCREASE_MAX_1 = 25f;
	private const float GYROSCOPE_ROTATION_INCREASE_2 = 10f;
	private const float GYROSCOPE_ROTATION_INCREASE_MAX_2 = 75f;
	private const float GYROSCOPE_ROTATION_INCREASE_3 = 15f;
	private const float GYROSCOPE_ROTATION_INCREASE_MAX_3 = 125f;

	private const float GYROSCOPE_ROTATE_SAFE_INCREASE_1 = 0.05f;
	private const float GYROSCOPE_ROTATE_SAFE_INCREASE_2 = 0.1f;

	private const float GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_1 = 0.025f;
	private const float GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_2 = 0.05f;
	private const float GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_3 = 0.1f;

	private const float GOLD_BOARD_POINT_INCREASE_PERCENTAGE_1 = 0.25f;
	private const float GOLD_BOARD_POINT_INCREASE_PERCENTAGE_2 = 0.5f;
	private const float GOLD_BOARD_POINT_INCREASE_PERCENTAGE_3 = 0.75f;

	private const float GOLD_BOARD_MULTIPLIER_INCREASE_CHANCE_1 = 0.25f;
	private const float GOLD_BOARD_MULTIPLIER_INCREASE_CHANCE_2 = 0.5f;
	private const float GOLD_BOARD_MAX_MULTIPLIER_INCREASE = 5f;

	private const float ATV_DESTROY_BURST_INCREASE_1 = 0.5f;
	private const float ATV_DESTROY_BURST_INCREASE_2 = 0.75f;
	private const float ATV_DESTROY_BURST_INCREASE_3 = 1f;

	private const float ATV_DESTROY_HAZARD_PERCENTAGE_1 = 0.2f;
	private const float ATV_DESTROY_HAZARD_PERCENTAGE_2 = 0.4f;
	private const float ATV_DESTROY_HAZARD_PERCENTAGE_3 = 0.6f;
	
	#endregion

	#region Constants

	//world settings
	private const int LAYER_GROUND = 9;
	/// <summary>
	/// Unity layer indices, shifted as 1 &lt;&lt; layer for masks and compared with collider layers
	/// to tell rails and caves apart.
	/// </summary>
	private const int LAYER_GRIND = 10;
	private const int LAYER_PLAYER = 11;
	private const int LAYER_PLAYERTRIGGER = 12;
	private const int LAYER_TRIGGER = 13;
	private const int LAYER_CAVE = 14;
	private const int LAYER_TRICKOBJECT = 15;
	private const int LAYER_COLLECTIBLE = 18;

	/// <summary>
	/// Speeds along x: 15 is where ground friction starts, 28 is the normal cap and 45 the boosted
	/// cap, each raised by gadget bonuses.
	/// </summary>
	private const float SPEED_START = 20;
	private const float SPEED_MIN = 0;
	private const float SPEED_AVG = 15;
	private const float SPEED_AVG_GRIND = 25;
	private const float SPEED_MAX = 28;
	private const float SPEED_MAXMAX_GROUND = 45;
	/// <summary>
	/// Set in setGadgetVariables as 45 plus the gadget bonuses; zero until the first call in
	/// DelayedStart.
	/// </summary>
	private float SPEED_MAXMAX;
	private float SPEED_MAXMAX_GRIND;

	private const float SPEED_BOOST_INCREASE = 17f;
	private const float SPEED_BONK_SPEED_REDUCTION = 0.5f;
	private const float SPEED_BONK_SPEED_REDUCTION_SEVERE = 0.25f;
	private const float SPEED_BOOST_DECREMENT_FACTOR = 1.35f;

	private const float METERS_PER_POINT = 1f;

	private const float ACCELERATION_STANDING = 30.5f;
	private const float ACCELERATION_BOOSTING = 45f;
	private const float AUTOACCEL_RATE_DECAY = 0.35f;
	private const float AUTOACCEL_RATE_DEFAULT = 0.25f;
	private const float AUTOACCEL_RATE_BOOSTING = 5f;

	
	/// <summary>
	/// Cosine limits for the landing angle: below 0.45 crashes, above 0.7 is OK, above 0.965 (about
	/// 15 degrees) is perfect.
	/// </summary>
	private const float TRICK_ROTATE_SAFE = 0.45f;
	private const float TRICK_ROTATE_OK = 0.7f;
	private const float TRICK_ROTATE_PERFECT = 0.965f;

	private const float TRICK_BOOST_AMOUNT = 0.5f;

	private const float TRICK_ROTATE_AUTO = 35f;
	/// <summary>
	/// Degrees per second; negative so the -5 increment speeds the spin.
	/// </summary>
	private const float TRICK_ROTATE_RATE = -250;
	private const float TRICK_ROTATE_RATE_MAX = -500;
	private const float TRICK_ROTATE_RATE_INCREMENT = -5;
	private const float TRICK_ROTATE_RESET_RATE = 1f;
	private const float TRICK_ROTATE_PERFECT_BOOST = 1.5f;
	private const float TRICK_ROTATE_OK_BOOST = 1f;
	private const float TRICK_ROTATE_POOR_BOOST = 0.65f;

	/// <summary>
	/// Vertical accelerations: lighter going up than coming down, far heavier while slamming.
	/// </summary>
	private const float GRAVITY_AIR_UP = -28f;
	private const float GRAVITY_AIR_DOWN = -50f;
	private const float GRAVITY_AIR_SLAM = -250f;
	private const float GRAVITY_GROUND_DEFAULT = -18f;
	private const float GRAVITY_GROUND_UPHILLSCALE = 0.01f;
	private const float SPEED_MAX_SLAM = -125f;

	private const float LAND_BOOST_ANGLE = 0.3f;
	private const float LAND_BOOST_ADD = 0.2f;
	private const float SLAM_BOOST_ADD_MIN = 0.2f;
	private const float SLAM_BOOST_ADD_MAX = 0.5f;
	private const float SLAM_BOOST_THRESHOLD = -20f;

	private const float SLAM_VELOCITY_PERCENT_X = 0.5f;

	private const float BAIL_FORCE = 60f;

	private const float NORMAL_LERP_SPEED = 10f;

	/// <summary>
	/// Grace window after leaving the ground in which a jump is still allowed; leaving a rail
	/// shortens it by 0.15.
	/// </summary>
	private const float OLLIE_LATE_TIME = 0.35f;
	private const float OLLIE_LATE_TIME_GRIND_DIFF = 0.15f;

	/// <summary>
	/// Ollie apex range used by OllieJumpHeight; 5 is the fallback when no height is given to the
	/// solver.
	/// </summary>
	private const float OLLIE_HEIGHT_MIN = 3f;
	private const float OLLIE_HEIGHT_DEFAULT = 5f;
	private const float OLLIE_HEIGHT_MAX = 9f;
	private const float LAUNCHER_HEIGHT = 15f;
	private const float SPRINGER_HEIGHT = 12f;
	private const float SPRINGER_HEIGHT_SLAM = 20f;

	private const float LAVA_PIT_SAVE_HEIGHT = 3f;
	private const float OLLIE_HEIGHT_JUMPBOOSTER = 13f;
	
	/// <summary>
	/// Normal x values spanning the ollie height range: the angle factor is 0 at 0.1 (downhill) and
	/// 1 at -0.3 (uphill); 26 is the speed at which the speed factor reaches 1.
	/// </summary>
	private const float OLLIE_MIN_ANGLE = 0.1f;
	private const float OLLIE_MAX_ANGLE = -0.3f;
	private const float OLLIE_MAX_SPEED = 26;

	private const float BAIL_TIMER = 1.75f;

	private const float BAILSHIELD_BOOST = 2.5f;

	private const float GRINDBOOSTER_VALUE = 0.5f;

	private const float ROCKETBOOSTER_VALUE = 4f;

	private const float JUMPBOOSTER_TIME = 10f;

	private const float COINMAGNET_TIME = 15f;

	private const float HAZARDBREAKER_TIME = 15f;

	private const float POINTINCREASER_TIME = 15f;

	private const float GADGET_START_TIME = 2.5f;
	private const float GADGET_RECHARGE_TIME_DEFAULT = 7.5f;

	/// <summary>
	/// Vehicle weight classes replace air gravity and ollie and rotation bonuses; heavy vehicles
	/// fall at -85 and light ones at -65 instead of -50.
	/// </summary>
	private const float HEAVY_VEHICLE_GRAVITY = -85;
	private const float HEAVY_VEHICLE_GRAVITY_UP = -28;
	private const float HEAVY_VEHICLE_OLLIE_HEIGHT_INCREASE = 0;
	private const float HEAVY_VEHICLE_COIN_RADIUS = 3f;
	private const float HEAVY_VEHICLE_ROTATION_START_INCREASE = -75;
	private const float HEAVY_VEHICLE_ROTATION_INCREASE = -1.25f;

	private const float LIGHT_VEHICLE_GRAVITY = -65;
	private const float LIGHT_VEHICLE_GRAVITY_UP = -28;
	private const float LIGHT_VEHICLE_OLLIE_HEIGHT_INCREASE = 0;
	private const float LIGHT_VEHICLE_COIN_RADIUS = 2f;
	private const float LIGHT_VEHICLE_ROTATION_START_INCREASE = -25;
	private const float LIGHT_VEHICLE_ROTATION_INCREASE = -0.75f;

	/// <summary>
	/// Hover gap and ray lengths for collision sweeps and ground snapping.
	/// </summary>
	private const float SMALL_DISTANCE = 0.033f;
	private const float COLLISION_UPWARD_LENGTH = 1.85f;
	private const float COLLISION_FORWARD_HEIGHT = 0.206f;
	private const float COLLISION_FORWARD_LENGTH = 0.254f;
	private const float COLLISION_FORWARD_LENGTH_ATV = 12f;
	private const float COLLISION_GROUND_HEIGHT = 3f;
	private const float COLLISION_GROUND_LENGTH = 5f;
	private const float COLLISION_GROUND_SNAPDIST = 0.3f;
	private const float COLLISION_GROUND_SNAPDIST_SLAM = 0.85f;
	private const float COLLISION_GROUND_STICKANGLE = 45f;
	private const float COLLISION_NONSKATEABLE_ANGLE = 65f;

	/// <summary>
	/// Negative factors: each multiplies a speed overage to give a deceleration per second.
	/// </summary>
	private const float FRICTION_GROUND = -0.05f;
	private const float FRICTION_GRIND = -0.01f;
	private const float FRICTION_AIR = -0.2f;
	private const float FRICTION_SLIDE = -12f;
	private const float FRICTION_AIR_SNOWMOBILE = -2f;
	private const float FRICTION_COOLDOWN_GROUND = -1.5f;
	private const float FRICTION_COOLDOWN_GRIND = -1.5f;
	private const float FRICTION_COOLDOWN_AIR = -1.5f;

	private const float CAMERA_SHAKE_BAIL = 0.75f;
	private const float CAMERA_SHAKE_BONK = 0.5f;
	private const float CAMERA_SHAKE_DESTROY = 0.25f;
	private const float CAMERA_SHAKE_SLAM = 0.25f;
	private const float CAMERA_SHAKE_SLAM_FIST = 1f;

	private const float AUDIO_FADETIME = 0.5f;

	/// <summary>
	/// Passed to every solid and trigger raycast respectively.
	/// </summary>
	private const int COLLISION_MASK_DEFAULT = 0x0000C600;
	private const int COLLISION_MASK_TRIGGER = 0x00042000;

	/// <summary>
	/// Radii for setting off nearby trigger objects on equip, bail, bonk and slam.
	/// </summary>
	private const float OBJECT_ACTIVATE_RADIUS_ITEM_EQUIP = 20f;
	private const float OBJECT_ACTIVATE_RADIUS_COPTER_EQUIP = 20f;
	private const float OBJECT_ACTIVATE_BAIL = 25f;
	private const float OBJECT_ACTIVATE_BONK = 6f;
	private const float OBJECT_ACTIVATE_SLAM = 8f;

	#endregion

	#region Gadget Variables

	/// <summary>
	/// Static, so every instance shares them; setGadgetVariables rewrites all of them from the
	/// active gadget and its level.
	/// </summary>
	private static float gadgetBonkSpeedReductionFactor = 0f;
	public static float gadgetRechargeTime;
	/// <summary>
	/// Gates UpdateBailRechargeTimer; switched on when a gadget is lost or equipped and off once
	/// the tracker passes gadgetRechargeTime.
	/// </summary>
	private static bool gadgetRecharge = false;
	private static float gadgetRechargeTimeTracker = 0f; 
	private static float gadgetCoinRadius = 1.5f;

	private static float gadgetSpeedIncrease = 0f;
	private static float gadgetSpeedBoostDecrementDecrease = 0f;
	private static float gadgetGrindSpeedIncrease = 0f;

	private static float gadgetSlamRadiusIncrease = 0f;
	
	private static float gadgetRotationStartIncrease = 0f;
	private static float gadgetRotationIncrease = 0f;
	private static float gadgetRotationIncreaseMax = 0f;
	
	private static float gemPercentage = 0f;

	private static float gadgetOllieHeightIncrease = 0f;
	private static float gadgetGrindBoostIncrease = 0f;

	/// <summary>
	/// Capabilities granted by gadget level: bail shield absorbs one crash, pit save and pit bounce
	/// relaunch from a lava pit, slam bounce relaunches after slam kills.
	/// </summary>
	private static bool bailShieldActive = false;
	private static bool lavaPitSave = false;
	private static bool lavaPitBounce = false;
	private static bool slamBounce = false;
	

	private static float gadgetSlamBounceHeight = 0f;
	private static float gadgetSlamSpringerHeightIncrease = 0f;

	private static float gadgetPointIncreasePercentage = 0f;
	private static float gadgetMultiplierIncreaseChance = 0f;
	private static float gadgetMaxMultiplierIncrease = 0f;

	private static float gadgetDestroyBurstIncrease = 0f;
	public static float gadgetDestroyHazardPercentage = 0f;

	private static float gadgetGrindEnemyBurstIncrease = 0f;

	private static float gadgetRotateSafeIncrease = 0f;
	private static float gadgetRotatePerfectIncrease = 0f;

	/// <summary>
	/// Weight class of the current gadget; airGravity reads these.
	/// </summary>
	private bool isHeavyVehicle = false;
	private bool isLightVehicle = false;

	/// <summary>
	/// Glider state: open flag, seconds open this flight, and the per-level limit.
	/// </summary>
	private bool _gliderOpen = false;
	private float gliderTimeTracker = 0;
	private float gliderTimeMax = 0;
	
	
	#endregion

	#region Properties

	public States State { get { return _FSM.Current.State; } }
	public States PrevState { get { return _previousState; } }
	public int CurrentContinue { get{ return _currentContinue; } set { _currentContinue = value; } }
	
	/// <summary>
	/// Reads and writes go straight to the transform.
	/// </summary>
	public Vector3 position { get { return _transform.position; } protected set { _transform.position = value; } }
	public Vector3 bailPosition { get { return HipsRB.position; } }

	public Vector3 oldPosition { get { return _oldPosition; } protected set { _oldPosition = value; } }
	public float autoAccelRate
	{
		get { return _autoAccelRate; }
		set { _autoAccelRate = value; }
	}
	
	public bool TutorialJump
	{
		get { return _tutorialJump; }
		set { _tutorialJump = value; }
	}
	
	/// <summary>
	/// Setting speed rescales velocity and keeps its direction; from a standstill it points along
	/// the transform's forward.
	/// </summary>
	public float speed { get { return _velocity.magnitude; } protected set { if( _velocity.magnitude > float.Epsilon ) _velocity = _velocity.normalized * value; else _velocity = _transform.forward * value; } }
	/// <summary>
	/// Ratio of speed to the relevant boosted cap; 30 on the ground with no gadget gives 30 / 45,
	/// about 0.67.
	/// </summary>
	public float speedFactor { get { return IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding )? ( speed / SPEED_MAXMAX_GRIND ) : ( speed / SPEED_MAXMAX ); } }
	public Vector3 velocity { get { return _velocity; } protected set { _velocity = value; } }
	/// <summary>
	/// During Bail the ragdoll hips stand for the rider, so anything following Base tracks the
	/// body.
	/// </summary>
	public Transform Base { get { return _FSM.Current.State == States.PhysicsState_Bail ? HipsRB.transform : _transform; } }
	public float RotateRate { get { return _rotateRate; } protected set { _rotateRate = value; } }
	/// <summary>
	/// Height grows with uphill tilt and speed. On flat ground the angle factor is (0 - 0.1) /
	/// (-0.4) = 0.25, giving 3 + 6 × 0.25 = 4.5; at speed 20 that scales by 20 / 26 to about 3.46.
	/// The glider bonus is added and the result clamped between 3 plus the bonus and 9; on a
	/// downhill tilt of 0.1 or more the height is 3 and not scaled.
	/// </summary>
	public float OllieJumpHeight
	{
		get
		{
			float ollieVelocityScale = velocity.x / OLLIE_MAX_SPEED;
			float ollieHeightRange = OLLIE_HEIGHT_MAX - OLLIE_HEIGHT_MIN;
			float ollieAngleT = ( currentNormal.x - OLLIE_MIN_ANGLE ) / ( OLLIE_MAX_ANGLE - OLLIE_MIN_ANGLE );
			float height = OLLIE_HEIGHT_MIN + ollieHeightRange * ollieAngleT;
			
			if( height > OLLIE_HEIGHT_MIN )
			{
				height *= ollieVelocityScale;
			}
			height += gadgetOllieHeightIncrease;

			if( height > OLLIE_HEIGHT_MAX )
			{
				height = OLLIE_HEIGHT_MAX;
			}
			else if( height < OLLIE_HEIGHT_MIN + gadgetOllieHeightIncrease )
			{
				height = OLLIE_HEIGHT_MIN + gadgetOllieHeightIncrease;
			}
			return height;
		}
	}
	/// <summary>
	/// Changing the normal restarts the display blend: the current display normal is remembered and
	/// _normalLerp set to 1 for UpdateDisplayNormal to count down.
	/// </summary>
	public Vector3 currentNormal
	{
		get { return _curNormal; }
		protected set
		{
			if( value != _curNormal )
			{
				_curNormal = value;
				_lastDispNormal = _dispNormal;
				_normalLerp = 1f;
			}
		}
	}
	/// <summary>
	/// Cross of the fixed world right with the normal, so forward stays in the track plane and
	/// tilts with the slope.
	/// </summary>
	public Vector3 currentForward { get { return Vector3.Normalize( Vector3.Cross( _worldRight, currentNormal ) ); } }
	public Vector3 displayNormal { get { return _dispNormal; } protected set { _dispNormal = value; } }
	public Vector3 displayForward { get { return transform.forward; } }
	/// <summary>
	/// StartJump solves its arc with this value, so a jump from Ground uses -50 even though the
	/// flight up then runs under -28 or a vehicle value.
	/// </summary>
	public float airGravity
	{
		get
		{
			if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
			{
				return GRAVITY_AIR_SLAM;
			}
			else if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				return GRAVITY_AIR_DOWN;
			}
			else
			{
				if( _velocity.y > 0f )
				{
					if( isHeavyVehicle )
					{
						return HEAVY_VEHICLE_GRAVITY_UP;
					}
					else if( isLightVehicle )
					{
						return LIGHT_VEHICLE_GRAVITY_UP;
					}
					else
					{
						return GRAVITY_AIR_UP;
					}
				}
				else
				{
					if( isHeavyVehicle )
					{
						return HEAVY_VEHICLE_GRAVITY;
					}
					else if( isLightVehicle )
					{
						return LIGHT_VEHICLE_GRAVITY;
					}
					else
					{
						return GRAVITY_AIR_DOWN;
					}
				}
			}
		}
	}
	public float ollieApexTime { get { return _ollieApexTime; } }
	public float ollieTotalTime { get { return _ollieTotalTime; } }
	/// <summary>
	/// True only in Air after an automatic ollie, not a jump, within 0.35 seconds of leaving the
	/// ground and while not slamming.
	/// </summary>
	public bool canLateJump { get { return _FSM.State == States.PhysicsState_Air && IsPhysicsStateFlagSet( PhysicsStateFlags.Ollie ) && !IsPhysicsStateFlagSet( PhysicsStateFlags.Jumping ) && Time.time - _wentAirborneTime <= OLLIE_LATE_TIME && !IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ); } }
	public bool canEnd { get { return _FSM.State != States.PhysicsState_Bail && _FSM.State != States.PhysicsState_Death; } }
	public bool canTrigger { get { return _FSM.State != States.PhysicsState_Death; } }		
	public float GemPercentage { get { return gemPercentage; } }
	public float FilePercentage { get { return gadgetMultiplierIncreaseChance; } }
	public ItemFlags ActiveGadgetType { get { return _activeGadgetType; } }
	#endregion

	#region PrivateVariables

	private FiniteStateMachine<PlayerPhysics, States> _FSM;
	/// <summary>
	/// Bit sets of PhysicsStateFlags and DeathFlags; ForceToGround and Reset clear the physics
	/// flags wholesale, and only a full Reset clears the death flags.
	/// </summary>
	private int _stateFlags;
	private int _deathFlags;
	private States _previousState;
	/// <summary>
	/// Frame time cached by DoPhysics so the states and helpers share one dt.
	/// </summary>
	private float _deltaTime;
	/// <summary>
	/// Time.time at leaving the ground; StartJump sets 0 so canLateJump fails after a real jump.
	/// </summary>
	private float _wentAirborneTime;
	/// <summary>
	/// Boost reservoir: flips add 0.5 each (scaled by landing grade) and boosting drains 1.35 per
	/// second, so a value of 1 lasts about 0.74 seconds.
	/// </summary>
	private float _speedBoost;
	private int _currentContinue;
	private GadgetItem _activeGadget;
	private ItemFlags _activeGadgetType;
	private ItemObject[] _activeCopterItems;
	/// <summary>
	/// SlamVelocityPre is forward speed when a slam starts; SlamVelocityAdd is the part removed,
	/// returned on contact.
	/// </summary>
	private float SlamVelocityPre;
	private float SlamVelocityAdd;
	/// <summary>
	/// A launch queued while off the ground, fired by the next Ground Enter at launcherHeight.
	/// </summary>
	private bool triggerLauncher;
	private float launcherHeight;
	/// <summary>
	/// Set by EndSession with a copter so the Air exit scores the final spin.
	/// </summary>
	private bool copterEnd;
	
	#endregion

	#region ProtectedAndPrivateVariables

	private Transform _transform;
	private PlayerAnimation _anim;
	private Vector3 _oldPosition;
	/// <summary>
	/// Display normal blends from _lastDispNormal to _curNormal as _normalLerp runs from 1 to 0.
	/// </summary>
	private Vector3 _dispNormal;
	private Vector3 _lastDispNormal;
	private Vector3 _startPos;
	private Vector3 _deathPos;
	private Vector3 _bailNormal;
	private float _normalLerp;
	private Vector3 _curNormal = new Vector3(0f, 1f, 0f);
	/// <summary>
	/// Track-plane right vector; Start replaces this default with the transform's right.
	/// </summary>
	private Vector3 _worldRight = new Vector3(0f, 0f, -1f);
	/// <summary>
	/// Ollie arc results from the last StartJump, exposed through ollieApexTime and ollieTotalTime.
	/// </summary>
	private float _ollieApexTime;
	private float _ollieApexHeight;
	private float _ollieMaxApexHeight;
	private float _ollieTotalTime;
	private Vector3 _ollieTakeoffPosition = new Vector3(0f, 0f, 0f);
	private Vector3 _ollieTakeoffVelocity = new Vector3(0f, 0f, 0f);
	private Vector3 _ollieLandingPosition = new Vector3(0f, 0f, 0f);
	private float _autoAccelRate;
	private float _rotateRate;
	private float _totTime;
	private Vector3 copterEndNormal = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// Skips the downhill landing boost once for the opening drop of a session.
	/// </summary>
	private bool firstDrop = true;
	private GameObject _glider;
	private GameObject _uni;
	private bool lowEndDevice;
	private bool _tutorialJump;
	/// <summary>
	/// Set by an enemy hit on the wrong side of a rail; forces the rider off the rail on the next
	/// ground frame.
	/// </summary>
	private bool _triggerGrindDrop;
	#endregion

	#region ExposedVariables

	private Vector3 _velocity = new Vector3(0f, 0f, 0f);
	/// <summary>
	/// When false the Ground state skips leaning and keeps slope at zero; several gadgets turn it
	/// off and DeactivateItem turns it back on.
	/// </summary>
	public bool leanAnim = true;

	public Rigidbody HipsRB;
	public Rigidbody BoardRB;
	public GameObject hairRoot;
	public GameObject playerMesh;
	public GameObject boardMesh;
	public GameObject coinRadius;
	public TrailRenderer BoostTrail;
	public TrailRenderer GoldBoostTrail;
	public Material invisMat;
	
	private float cheatMegaPlayerScale = 3.6f;
	private float cheatMiniPlayerScale = 0.9f;
	
	#endregion

	#region MonoBehaviors

	/// <summary>
	/// Runs before Start; _startPos is where a full Reset returns the rider.
	/// </summary>
	void Awake()
	{
		_transform = transform;
		_startPos = _transform.position;
		_anim = GetComponent<PlayerAnimation>();
		_activeGadget = null;
		_activeGadgetType = ItemFlags.None;
	}
	/// <summary>
	/// Ragdoll is disabled before the machine starts so the skeleton begins animated; the machine
	/// enters Idle with Active as the global state.
	/// </summary>
	void Start()
	{
		_stateFlags = 0;
		_oldPosition = _transform.position;
		_dispNormal = _curNormal;
		_lastDispNormal = _dispNormal;
		_ollieApexTime = 0f;
		_ollieApexHeight = 0f;
		_ollieMaxApexHeight = 0f;
		_ollieTotalTime = 0f;
		// _worldRight comes from the placed transform, so the track plane follows the scene's
		// orientation.
		_worldRight = _transform.right;
		_wentAirborneTime = 0f;
		_ollieTakeoffPosition = Vector3.zero;
		_ollieTakeoffVelocity = Vector3.zero;
		_ollieLandingPosition = Vector3.zero;
		_autoAccelRate = 0f;
		EnableRagdollPhysics(false);

		_FSM = new FiniteStateMachine<PlayerPhysics, States>(this);
		_FSM.AddState(States.GlobalState_Active, new GlobalState_Active());
		_FSM.AddState(States.PhysicsState_Idle, new PhysicsState_Idle());
		_FSM.AddState(States.PhysicsState_Ground, new PhysicsState_Ground());
		_FSM.AddState(States.PhysicsState_Air, new PhysicsState_Air());
		_FSM.AddState(States.PhysicsState_Bail, new PhysicsState_Bail());
		_FSM.AddState(States.PhysicsState_Death, new PhysicsState_Death());
		_FSM.Configure(States.PhysicsState_Idle, States.GlobalState_Active);
		_FSM.Enter();
		StartCoroutine( "DelayedStart" );
	}
	/// <summary>
	/// Polls each frame until GameManager exists and the level has left INITIAL, then fills gadget
	/// values, warms shaders and applies tutorial and cheat settings.
	/// </summary>
	IEnumerator DelayedStart()
	{
		while( !GameManager.Instance )
		{
			yield return 0;
		}
		
		while( LevelManager.State == LevelManager.LevelState.INITIAL )
		{
			yield return 0;
		}
		
		setGadgetVariables();
		Shader.WarmupAllShaders();
		
		if ( UIManager.Instance.StateTutorial == UIManager.TutorialState.CONTROLS_BASIC )
		{
			_tutorialJump = true;
			// In the basic controls tutorial, _tutorialJump disables trick input and the safe
			// landing cosine drops from 0.45 to -0.05, so nearly any landing counts, until the
			// next setGadgetVariables call resets the bonus.
			gadgetRotateSafeIncrease = 0.5f;
		}
		
		if( CheatManager.bPlayerMega )
		{
			transform.localScale = new Vector3( cheatMegaPlayerScale, cheatMegaPlayerScale, cheatMegaPlayerScale );
		}
		else if( CheatManager.bPlayerMini )
		{
			transform.localScale = new Vector3( cheatMiniPlayerScale, cheatMiniPlayerScale, cheatMiniPlayerScale );
		}
		
		if( CheatManager.bPlayerBoost )
		{
			_speedBoost = 1;
		}
		
		if( CheatManager.bPlayerInvisible )
		{
			playerMesh.renderer.enabled = false;
			Renderer suitRenderer = _transform.FindChild("SafetyGear").renderer;
			Material[] mats = suitRenderer.sharedMaterials;
			// Slot 2 of the suit's shared materials is replaced, so that array needs at least
			// three entries.
			mats[2] = invisMat;
			suitRenderer.sharedMaterials = mats;
		}

	}
	/// <summary>
	/// Clears every gadget modifier and re-derives them from _activeGadgetType and its saved
	/// upgrade level, using cumulative level checks so level 3 keeps the last value written. Weight
	/// class then overrides ollie and rotation values, the score manager gets point and multiplier
	/// bonuses, and the hard caps and coin collider radius are recomputed. Called on start, equip,
	/// gadget loss and item reset.
	/// </summary>
	public void setGadgetVariables()
	{
		int level = GameManager.SaveData.GetGadgetLevel(_activeGadgetType);
		
		gadgetBonkSpeedReductionFactor = 0;
		// Recharge time and tracker are reset as well, so any running recharge restarts.
		gadgetRechargeTime = GADGET_RECHARGE_TIME_DEFAULT;
		gadgetRecharge = false;
		gadgetRechargeTimeTracker = 0;
		gadgetSpeedIncrease = 0;
		gadgetSpeedBoostDecrementDecrease = 0;
		gadgetGrindSpeedIncrease = 0;
		gadgetSlamRadiusIncrease = 0;
		gadgetRotationStartIncrease = 0;
		gadgetRotationIncrease = 0;
		gadgetRotationIncreaseMax = 0;
		gadgetCoinRadius = 1.5f;
		gemPercentage = 0;
		gadgetOllieHeightIncrease = 0;
		gadgetGrindBoostIncrease = 0;
		gadgetPointIncreasePercentage = 0;
		gadgetMultiplierIncreaseChance = 0;
		gadgetMaxMultiplierIncrease = 0;
		gadgetDestroyBurstIncrease = 0;
		gadgetDestroyHazardPercentage = 0;
		gadgetGrindEnemyBurstIncrease = 0;
		gadgetRotateSafeIncrease = 0;
		gadgetRotatePerfectIncrease = 0;
		
		bailShieldActive = false;
		lavaPitSave = false;
		lavaPitBounce = false;
		slamBounce = false;
		gadgetSlamBounceHeight = 0f;
		gadgetSlamSpringerHeightIncrease = 0f;
		
		
		isHeavyVehicle = false;
		isLightVehicle = false;
		
		switch(_activeGadgetType)
		{
		case ItemFlags.BailShield:
			if( level >= 1 )
			{
				bailShieldActive = true;
				gadgetRechargeTime = BAILSHIELD_RECHARGE_TIME_1;
			}
			if( level >= 2 )
			{
				gadgetBonkSpeedReductionFactor = BAILSHIELD_BONK_SPEED_REDUCTION_FACTOR_1;
				gadgetRechargeTime = BAILSHIELD_RECHARGE_TIME_2;
			}
			if( level >= 3 )
			{
				lavaPitSave = true;
				gadgetBonkSpeedReductionFactor = BAILSHIELD_BONK_SPEED_REDUCTION_FACTOR_2;
				gadgetRechargeTime = BAILSHIELD_RECHARGE_TIME_3;
			}

			
			isHeavyVehicle = true;
			gadgetCoinRadius = HEAVY_VEHICLE_COIN_RADIUS;
			break;
		case ItemFlags.Magnet:
			if( level >= 1 )
			{
				gadgetCoinRadius = MAGNET_COIN_RADIUS_1;
			
			}
			if( level >= 2 )
			{
				gadgetCoinRadius = MAGNET_COIN_RADIUS_2;
				gemPercentage = MAGNET_GEM_PERCENTAGE_1;
			}
			if( level >= 3 )
			{
				gadgetCoinRadius = MAGNET_COIN_RADIUS_3;
				gemPercentage = MAGNET_GEM_PERCENTAGE_2;
			}
			
			isLightVehicle = true;
			break;
		case ItemFlags.Glider:
			if( level >= 1 )
			{
				gliderTimeMax = GLIDER_TIME_MAX_1;
			}
			if( level >= 2 )
			{
				gliderTimeMax = GLIDER_TIME_MAX_2;
				gadgetOllieHeightIncrease = GLIDER_OLLIE_HEIGHT_INCREASE_1;
			}
			if( level >= 3 )
			{
				gliderTimeMax = GLIDER_TIME_MAX_3;
				gadgetOllieHeightIncrease = GLIDER_OLLIE_HEIGHT_INCREASE_2;
			}
			
			break;
		case ItemFlags.SnowMobile:
			if( level >= 1 )
			{
				gadgetSpeedIncrease = SNOWMOBILE_SPEED_INCREASE_1;
				gadgetGrindSpeedIncrease = GRINDBOOSTER_GRIND_SPEED_INCREASE_1;
			}
			if( level >= 2 )
			{
				gadgetSpeedIncrease = SNOWMOBILE_SPEED_INCREASE_2;
				gadgetGrindSpeedIncrease = 7.5f;
				gadgetSpeedBoostDecrementDecrease = SNOWMOBILE_SPEED_BOOST_FACTOR_INCREASE_1;
			}
			if( level >= 3 )
			{
				gadgetSpeedIncrease = SNOWMOBILE_SPEED_INCREASE_3;
				gadgetGrindSpeedIncrease = GRINDBOOSTER_GRIND_SPEED_INCREASE_2;
				gadgetSpeedBoostDecrementDecrease = SNOWMOBILE_SPEED_BOOST_FACTOR_INCREASE_2;
			}
			
			isHeavyVehicle = true;
			gadgetCoinRadius = HEAVY_VEHICLE_COIN_RADIUS;
			break;
		case ItemFlags.GrindBooster:
			if( level >= 1 )
			{
				gadgetGrindSpeedIncrease = GRINDBOOSTER_GRIND_SPEED_INCREASE_1;
			}
			if( level >= 2 )
			{
				gadgetGrindSpeedIncrease = GRINDBOOSTER_GRIND_SPEED_INCREASE_2;
				gadgetGrindBoostIncrease = GRINDBOOSTER_GRIND_BOOST_INCREASE_1;
			}
			if( level >= 3 )
			{
				gadgetGrindSpeedIncrease = GRINDBOOSTER_GRIND_SPEED_INCREASE_3;
				gadgetGrindBoostIncrease = GRINDBOOSTER_GRIND_BOOST_INCREASE_2;
			}
			
			gadgetGrindEnemyBurstIncrease = GRINDBOOSTER_GRIND_ENEMY_BURST_INCREASE;
			
			isLightVehicle = true;
			gadgetCoinRadius = LIGHT_VEHICLE_COIN_RADIUS;
			break;
		case ItemFlags.SlamBooster:
			if( level >= 1 )
			{
				gadgetSlamRadiusIncrease = BIONIC_ARM_SLAM_RADIUS_INCREASE_1;
				gadgetSlamSpringerHeightIncrease = BIONIC_ARM_SLAM_SPRINGER_HEIGHT_INCREASE_1;
			}
			if( level >= 2 )
			{
				gadgetSlamRadiusIncrease = BIONIC_ARM_SLAM_RADIUS_INCREASE_2;
			}
			
			// Slam bounce is granted at every SlamBooster level; level 3 adds the lava-pit bounce
			// and a higher bounce.
			slamBounce = true;
			gadgetSlamBounceHeight = BIONIC_ARM_SLAM_BOUNCE_HEIGHT_1;
			if( level >= 3 )
			{
				lavaPitBounce = true;
				gadgetSlamRadiusIncrease = BIONIC_ARM_SLAM_RADIUS_INCREASE_3;
				gadgetSlamBounceHeight = BIONIC_ARM_SLAM_BOUNCE_HEIGHT_2;
			}

			break;
		case ItemFlags.FlipBooster:
			if( level >= 1 )
			{
				gadgetRotationIncrease = GYROSCOPE_ROTATION_INCREASE_1;
				gadgetRotationIncreaseMax = GYROSCOPE_ROTATION_INCREASE_MAX_1;
				gadgetRotatePerfectIncrease = GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_1;
			}
			if( level >= 2 )
			{
				gadgetRotationIncrease = GYROSCOPE_ROTATION_INCREASE_2;
				gadgetRotationIncreaseMax = GYROSCOPE_ROTATION_INCREASE_MAX_2;
				gadgetRotateSafeIncrease = GYROSCOPE_ROTATE_SAFE_INCREASE_1;
				gadgetRotatePerfectIncrease = GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_2;
			}
			if( level >= 3 )
			{
				gadgetRotationIncrease = GYROSCOPE_ROTATION_INCREASE_3;
				gadgetRotationIncreaseMax = GYROSCOPE_ROTATION_INCREASE_MAX_3;
				gadgetRotateSafeIncrease = GYROSCOPE_ROTATE_SAFE_INCREASE_2;
				gadgetRotatePerfectIncrease = GYROSCOPE_ROTATE_PERFECT_LAND_INCREASE_3;
			}

			break;
		case ItemFlags.GoldBoard:
			if( level >= 1 )
			{
				gadgetPointIncreasePercentage = GOLD_BOARD_POINT_INCREASE_PERCENTAGE_1;
			}
			if( level >=  2)
			{
				gadgetPointIncreasePercentage = GOLD_BOARD_POINT_INCREASE_PERCENTAGE_2;
				gadgetMultiplierIncreaseChance = GOLD_BOARD_MULTIPLIER_INCREASE_CHANCE_1;
			}
			if( level >= 3 )
			{
				gadgetPointIncreasePercentage = GOLD_BOARD_POINT_INCREASE_PERCENTAGE_3;
				gadgetMultiplierIncreaseChance = GOLD_BOARD_MULTIPLIER_INCREASE_CHANCE_2;
				gadgetMaxMultiplierIncrease = GOLD_BOARD_MAX_MULTIPLIER_INCREASE;
			}
			
			isLightVehicle = true;
			gadgetCoinRadius = LIGHT_VEHICLE_COIN_RADIUS;
			break;
		case ItemFlags.ATV:
			if( level >= 1 )
			{
				gadgetDestroyBurstIncrease = ATV_DESTROY_BURST_INCREASE_1;
				gadgetGrindEnemyBurstIncrease = ATV_DESTROY_BURST_INCREASE_1;
				gadgetDestroyHazardPercentage = ATV_DESTROY_HAZARD_PERCENTAGE_1;
			}
			if( level >= 2 )
			{
				gadgetDestroyBurstIncrease = ATV_DESTROY_BURST_INCREASE_2;
				gadgetGrindEnemyBurstIncrease = ATV_DESTROY_BURST_INCREASE_2;
				gadgetDestroyHazardPercentage = ATV_DESTROY_HAZARD_PERCENTAGE_2;
			}
			if( level >= 3 )
			{
				gadgetDestroyBurstIncrease = ATV_DESTROY_BURST_INCREASE_3;
				gadgetGrindEnemyBurstIncrease = ATV_DESTROY_BURST_INCREASE_3;
				gadgetDestroyHazardPercentage = ATV_DESTROY_HAZARD_PERCENTAGE_3;
			}
			
			isHeavyVehicle = true;
			gadgetCoinRadius = HEAVY_VEHICLE_COIN_RADIUS;
			break;
		}
		
		// A FlipBooster, Glider or SlamBooster belongs to neither class, so its own rotation
		// values stand; heavy and light vehicles overwrite gadgetRotationIncrease set above.
		if( isHeavyVehicle )
		{
			gadgetOllieHeightIncrease = HEAVY_VEHICLE_OLLIE_HEIGHT_INCREASE;
			gadgetRotationStartIncrease = HEAVY_VEHICLE_ROTATION_START_INCREASE;
			gadgetRotationIncrease = HEAVY_VEHICLE_ROTATION_INCREASE;
		}
		else if( isLightVehicle )
		{
			gadgetOllieHeightIncrease = LIGHT_VEHICLE_OLLIE_HEIGHT_INCREASE;
			gadgetRotationStartIncrease = LIGHT_VEHICLE_ROTATION_START_INCREASE;
			gadgetRotationIncrease = LIGHT_VEHICLE_ROTATION_INCREASE;
		}
		
		ScoreManager scoreManager = ScoreManager.Instance;
		scoreManager.GadgetScoreIncreasePercentage = gadgetPointIncreasePercentage;
		scoreManager.GadgetMultiplierMax = gadgetMaxMultiplierIncrease;
		
		// SnowMobile level 3 gives 45 + 20 = 65 on the ground and 45 + 10 = 55 on rails.
		SPEED_MAXMAX = SPEED_MAXMAX_GROUND + gadgetSpeedIncrease;
		SPEED_MAXMAX_GRIND = SPEED_MAXMAX_GROUND + gadgetGrindSpeedIncrease;
		
		coinRadius.GetComponent<SphereCollider>().radius = gadgetCoinRadius;
	}
	/// <summary>
	/// Hard reposition: cancels coroutines and every state flag, drops the rider from 3 above the
	/// hips onto ground, cave or trick objects within 1000, keeps the current speed as pure forward
	/// x and puts the machine in Idle.
	/// </summary>
	public void ForceToGround()
	{
		StopAllCoroutines();
		float speed = _velocity.magnitude;
		_stateFlags = 0;
		ActivateBoost( false );
		ActivateSlamDown( false, true );
		triggerLauncher = false;

		Vector3 start = HipsRB.position;
		// z is forced to 0 so the rider stays on the track plane.
		start.z = 0;
		Vector3 end = start + Vector3.up * 3f;
		RaycastHit hitInfo;
		if( Physics.Raycast( end, Vector3.down, out hitInfo, 1000f, ( 1 << LAYER_GROUND ) | ( 1 << LAYER_CAVE ) | ( 1 << LAYER_TRICKOBJECT ) ) )
		{
			currentNormal = hitInfo.normal;
			displayNormal = currentNormal;
			UpdateDisplayNormal();
			start = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
			SetPhysicsStateFlag( PhysicsStateFlags.Cave, hitInfo.collider.gameObject.layer == LAYER_CAVE );
		}
		_transform.position = start;
		_velocity = new Vector3( speed, 0, 0 );
		// Idle's Execute moves the rider on into Ground once the level is in GAME.
		_FSM.ChangeState( States.PhysicsState_Idle );
		_anim.Play_Start();
		SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, false );
		_speedBoost = CheatManager.bPlayerBoost ? 1 : 0;
		EnableRagdollPhysics( false );
		BoostTrail.enabled = true;
	}
	/// <summary>
	/// Physics runs only in GAME or GAME_START; a TIME action goes out each full second of play,
	/// keeping the fractional remainder.
	/// </summary>
	void Update()
	{
		if( LevelManager.State == LevelManager.LevelState.GAME || LevelManager.State == LevelManager.LevelState.GAME_START )
		{
			DoPhysics( Time.deltaTime );
			
			_totTime += Time.deltaTime;
			if( _totTime > 1f )
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.TIME, 1f ) );
				_totTime --;
			}
		}
	}

	#endregion

	#region FlightLogic

	private void DoPhysics( float deltaTime )
	{

		_deltaTime = deltaTime;

		// oldPosition is recorded before the state runs; both forward sweeps use it as the start
		// of this frame's motion.
		oldPosition = position;
		_FSM.Execute();
	}
	/// <summary>
	/// Parents the rider to the copter at its origin, starts the lava and arms firstDrop for the
	/// first landing of the session.
	/// </summary>
	public void InitializeSession( Transform copter )
	{
		_anim.Play_Entry();

		_transform.parent = copter;
		_transform.localPosition = Vector3.zero;
		_transform.localRotation = Quaternion.Euler( 0f,0f,0f );

		LavaController.Instance.StartLava( true );
		copterEnd = false;
		firstDrop = true;
	}
	/// <summary>
	/// Detaches from the copter, faces +x, flattens z and drops into Air at 20; Air's Enter then
	/// counts this as an automatic ollie.
	/// </summary>
	public void StartInitialSession()
	{
		_transform.parent = null;
		_transform.rotation = Quaternion.Euler( 0f, 90f, 0f );
		Vector3 pos = _transform.position;
		pos.z = 0;
		_transform.position = pos;
		velocity = new Vector3( SPEED_START, 0f, 0f );
		_FSM.ChangeState( States.PhysicsState_Air );
		_glider = GameObject.FindWithTag("Glider");
		_uni = GameObject.FindWithTag("Unicycle");
		
		
		// A gadget is equipped only when one is selected and the tutorial stage is past NO_GADGET
		// but not SURVIVE.
		if( GameManager.PersistentData.CurrentGadget != ItemFlags.None && UIManager.Instance.StateTutorial > UIManager.TutorialState.NO_GADGET && UIManager.Instance.StateTutorial != UIManager.TutorialState.SURVIVE )
		{
			StartCoroutine( "DelayedEquipGadget", true );
		}
	}
	/// <summary>
	/// Waits for GAME. At start the gadget arrives after 2.5 seconds and that becomes the recharge
	/// time; after a continue it waits for the frame end and uses the current recharge time.
	/// Recharge is switched on either way.
	/// </summary>
	private IEnumerator DelayedEquipGadget( bool start )
	{
		while( LevelManager.State != LevelManager.LevelState.GAME )
		{
			yield return 0;
		}
		
		if ( start )
		{
			MessageRouter.Instance.SendMessage( new PlayerGadgetItemMessage( this, GameManager.PersistentData.CurrentGadget, GADGET_START_TIME ) );
			gadgetRechargeTime = GADGET_START_TIME;
		}
		else
		{
			yield return new WaitForEndOfFrame();
			MessageRouter.Instance.SendMessage( new PlayerGadgetItemMessage( this, GameManager.PersistentData.CurrentGadget, gadgetRechargeTime ) );
		}
		
		gadgetRecharge = true;
	}
	public void StartSession()
	{
		_FSM.ChangeState( States.PhysicsState_Ground );
	}
	/// <summary>
	/// Each continue clears the lava flag and respawns; in the NO_TIME challenge it also costs 8
	/// seconds.
	/// </summary>
	public void ContinueSession()
	{
		_currentContinue++;
		ActivateLava( false );
		Reset();

		if( ObjectiveManager.Instance.ChallengeCurrent == ObjectiveManager.ChallengeType.NO_TIME )
		{
			MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.TIME, -8f ) );
		}
		if( GameManager.PersistentData.CurrentGadget != ItemFlags.None && UIManager.Instance.StateTutorial > UIManager.TutorialState.NO_GADGET && UIManager.Instance.StateTutorial != UIManager.TutorialState.SURVIVE )
		{
			StartCoroutine( "DelayedEquipGadget", false );
		}
	}
	public void EndSession()
	{
		_FSM.ChangeState( States.PhysicsState_Idle );
		ResetItems( true );
		ActivateSlamDown( false, true );
		
	}
	public void EndSessionObjective( Transform t )
	{
		_transform.parent = t;
		
		MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_SLAM ) );
		boardMesh.renderer.enabled = false;
		playerMesh.renderer.enabled = false;
	}
	/// <summary>
	/// copterEnd and a cleared firstDrop make the Air exit score the final spin; BailShield and
	/// SlamBooster keep their gadget through the end.
	/// </summary>
	public void EndSession( Transform copter )
	{
		copterEnd = true;
		firstDrop = false;
		copterEndNormal = currentNormal;
		
		_transform.parent = copter;
		_FSM.ChangeState( States.PhysicsState_Idle );
		if ( _activeGadgetType != ItemFlags.BailShield && _activeGadgetType != ItemFlags.SlamBooster )
		{
			ResetItems( true );
		}
		
		ActivateSlamDown( false, true );
		StartCoroutine( "DelayedAttach" );
	}
	/// <summary>
	/// Eases local position toward zero by 12 × dt per frame until within about 0.03 (squared
	/// 0.001).
	/// </summary>
	private IEnumerator DelayedAttach()
	{
		_transform.localRotation = Quaternion.Euler( 15f, 30f, 0f );
		_anim.Play_Exit();
		
		while( _transform.localPosition.sqrMagnitude > 0.001f )
		{
			_transform.localPosition = Vector3.Lerp( _transform.localPosition, Vector3.zero, Time.deltaTime * 12f ); 
			yield return 0;
		}
	}

	#endregion

	#region ExposedCalls

	/// <summary>
	/// Fires only on Ground or inside the late window with Ollie set and no jump yet, or whenever
	/// Launching is set. It solves a ballistic arc for _ollieMaxApexHeight and the landing height,
	/// sets the vertical takeoff speed to reach that apex, and rescales horizontal speed to cover
	/// landingDistance in the computed flight time before entering Air.
	/// </summary>
	private void StartJump()
	{
		if( ( ( _FSM.State == States.PhysicsState_Ground || canLateJump ) && ( IsPhysicsStateFlagSet( PhysicsStateFlags.Ollie ) && !IsPhysicsStateFlagSet( PhysicsStateFlags.Jumping ) ) ) || IsPhysicsStateFlagSet( PhysicsStateFlags.Launching ) )
		{
			_wentAirborneTime = 0;
			_ollieTakeoffPosition = position;
			Vector3 end;
			RaycastHit hitInfo;
			float landingDistance = 0f;
			float landingHeight = 0f;
			if ( _ollieLandingPosition != Vector3.zero )
			{
				Vector3 landingOffset = _ollieTakeoffPosition - _ollieLandingPosition;
				landingOffset.y = 0f;
				landingDistance = landingOffset.magnitude;
				landingHeight = _ollieTakeoffPosition.y - _ollieLandingPosition.y;
			}
			
			if( landingHeight == 0 && landingDistance > 0 )
			{
				Vector3 vel = velocity;
				vel.y = 0;
				Vector3 dest = position + vel.normalized * landingDistance;
				end = dest;
				end.y += 5f;
				if( Physics.Raycast( end, Vector3.up * -1, out hitInfo, 50f, COLLISION_MASK_DEFAULT ) )
				{
					landingHeight = position.y - SMALL_DISTANCE - hitInfo.point.y;
					if( Mathf.Abs( landingHeight ) <= SMALL_DISTANCE )
					{
						landingHeight = 0;
					}
				}
			}
			float newY = 0f;
			// With airGravity -50 and apex 5: jump speed √500 ≈ 22.4, apex after 0.447 seconds,
			// the fall back to takeoff height another 0.447, total 0.894.
			CalculateOllieTrajectoryParameters( _ollieMaxApexHeight, landingHeight, out newY, out _ollieApexHeight, out _ollieApexTime, out _ollieTotalTime );
			
			// With no target landing the distance is horizontal speed times flight time, so the
			// rescale below leaves horizontal speed unchanged.
			if( landingDistance == 0f )
			{
				if( velocity.sqrMagnitude > 0 )
				{
					Vector3 modX = velocity;
					modX.y = 0f;
					landingDistance = ( modX * _ollieTotalTime ).magnitude;
				}
				
			}
			_ollieTakeoffVelocity = velocity;
			_ollieTakeoffVelocity.y = newY;
			
			Vector3 srcVel = new Vector3( _ollieTakeoffVelocity.x, 0f, _ollieTakeoffVelocity.z );
			srcVel = srcVel.normalized * ( landingDistance / _ollieTotalTime );
			
			_ollieTakeoffVelocity = new Vector3( srcVel.x, _ollieTakeoffVelocity.y, srcVel.z );
			velocity = _ollieTakeoffVelocity;
			
			SetPhysicsStateFlag( PhysicsStateFlags.Jumping, true );
			
			// Launches are not reported as player jumps.
			if ( !IsPhysicsStateFlagSet( PhysicsStateFlags.Launching ) )
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.JUMP, 1f ) );
			}
			switch( _activeGadgetType )
			{
				case ItemFlags.BailShield:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Jump_Suit", false, 1f );
					break;
				case ItemFlags.SnowMobile:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Jump_SMobile", false, 1f );
					break;
				case ItemFlags.Glider:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Glider_Open", false, 1f );
					break;
				case ItemFlags.FlipBooster:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Jump_Spinner", false, 1f );
					break;
				case ItemFlags.GrindBooster:
				case ItemFlags.GoldBoard:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Jump_Sleigh", false, 1f );
					break;
				case ItemFlags.ATV:
					AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "ATV_Jump", false, 1f );
					break;
				default:
				AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Jump", false, 1f );
				break;
			}
			AudioManager.Instance.FadeAudio( SourceType.PLAYER_STATE, 1f );
			
			_FSM.ChangeState( States.PhysicsState_Air );
		}
	}
	/// <summary>
	/// Detaches the item object, undoes the gadget's visuals, clears the gadget, announces the
	/// reset with the selected gadget and recharge time, rebuilds modifiers for no gadget and
	/// restores the state's loop sound.
	/// </summary>
	private void ResetItems( bool allItems = false )
	{
		if( _activeGadget != null )
		{
			_activeGadget.Detach(500f);
			_activeGadget = null;
		}
		DeactivateItem( _activeGadgetType );
		_activeGadgetType = ItemFlags.None;

		MessageRouter.Instance.SendMessage( new PlayerGadgetItemMessage( this, GameManager.PersistentData.CurrentGadget, gadgetRechargeTime, true ) );

		setGadgetVariables();

		switch(_FSM.Current.State)
		{
		case States.PhysicsState_Ground:
			AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Ground", 0.1f, 0f, 0.2f, 1f );
			break;
		default:
			AudioManager.Instance.StopAudio( SourceType.PLAYER_STATE );
			break;
		}

	}
	/// <summary>
	/// Sets the type first so the level lookup and setGadgetVariables see it, sets off trigger
	/// objects within 20, swaps meshes, trails, sounds and effects per gadget (level 1 and 2 pick
	/// the _01 and _02 effects, any other level the _03 one), then attaches the item object to its
	/// named bone.
	/// </summary>
	public void ActivateItem( ItemFlags flag )
	{
		_activeGadgetType = flag;
		
		int level = GameManager.SaveData.GetGadgetLevel(_activeGadgetType);

		RemoteActivateObjects( OBJECT_ACTIVATE_RADIUS_ITEM_EQUIP, true );
		_anim.SetItemAnims( flag );
		switch(flag)
		{
		case ItemFlags.BailShield:
			EffectsManager.Instance.StopEffect( true, "Snow_Trail", true );
			_transform.FindChild("SafetyGear").renderer.enabled = true;
			boardMesh.renderer.enabled = false;
			playerMesh.renderer.enabled = false;
			break;
		case ItemFlags.SlamBooster:
			_transform.FindChild("BionicArm").renderer.enabled = true;
			leanAnim = false;
			
			break;
		case ItemFlags.SnowMobile:
			BoostTrail.enabled = false;
			boardMesh.renderer.enabled = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Equip_SMobile", false, 1f );
			
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				if( IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
				{
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, "Grind_SMobile_Up", true );
				}
				else if ( IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) )
				{
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, "Grind_SMobile", true );
				}
				else
				{
					AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Ground_SMobile", 0.5f, 0.25f, 0.2f, 1f );
				}
			}
			EffectsManager.Instance.PlayEffect( true, "SpeedBooster_Trail", BoardRB.transform, new Vector3(0f, 0.5f, -1.8f), Quaternion.identity );
			leanAnim = false;
			break;
		case ItemFlags.GoldBoard:
			GoldBoostTrail.enabled = true;
			BoostTrail.enabled = false;
			boardMesh.renderer.enabled = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Sleigh_Equip", false, 1f );
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Sleigh_Ground", 0.5f, 0.25f, 0.5f, 1f );
			}
			
			if( level == 1 )
			{
				EffectsManager.Instance.PlayEffect( true, "GoldBoard_01", BoardRB.transform, new Vector3(0, 0.45f, -1f) );
			}
			else if( level == 2 )
			{
				EffectsManager.Instance.PlayEffect( true, "GoldBoard_02", BoardRB.transform, new Vector3(0, 0.45f, -1f) );
			}
			else
			{
				EffectsManager.Instance.PlayEffect( true, "GoldBoard_03", BoardRB.transform, new Vector3(0, 0.45f, -1f) );
			}
			break;
		case ItemFlags.Magnet:
			boardMesh.renderer.enabled = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Magnet_Equip", false, 1f );
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Magnet_Ground", 0.5f, 0.1f, 0.4f, 1f );
			}
			if( level == 1 )
			{
				EffectsManager.Instance.PlayEffect( true, "MagneticPulse_01", BoardRB.transform, new Vector3(0,0,0) );
			}
			else if( level == 2 )
			{
				EffectsManager.Instance.PlayEffect( true, "MagneticPulse_02", BoardRB.transform, new Vector3(0,0,0) );
			}
			else
			{
				EffectsManager.Instance.PlayEffect( true, "MagneticPulse_03", BoardRB.transform, new Vector3(0,0,0) );
			}
			break;
		case ItemFlags.ATV:
			BoostTrail.enabled = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "ATV_Equip", false, 1f );
			EffectsManager.Instance.StopEffect( true, "Snow_Trail", true );
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "ATV_Ground", 0.5f, 0.25f, 0.2f, 1f );
				if( !IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) )
				{
					EffectsManager.Instance.PlayEffect( true, "Snow_Trail", BoardRB.transform, new Vector3(0f, -0.7f, -1.1f), Quaternion.Euler( 250f, 0f, 0f ) );
				}	
			}
			boardMesh.renderer.enabled = false;
			leanAnim = false;
			break;
		case ItemFlags.FlipBooster:
			boardMesh.renderer.enabled = false;
			leanAnim = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Spinner_Equip", false, 1f );
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Spinner_Ground", 0.5f, 0.25f, 0.5f, 1f );
			}
			break;
		case ItemFlags.GrindBooster:
			boardMesh.renderer.enabled = false;
			if( _FSM.Current.State == States.PhysicsState_Ground && !IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) )
			{
				EffectsManager.Instance.PlayEffect( true, "GrindBooster_Trail", _transform, new Vector3(-1.41f,0.243f,-0.721f),Quaternion.identity);
			}
			leanAnim = false;
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Magnet_Equip", false, 1f );
			if( _FSM.Current.State == States.PhysicsState_Ground )
			{
				AudioManager.Instance.PlaySpeedBasedAudio( this, SourceType.PLAYER_STATE, "Magnet_Ground", 0.5f, 0.1f, 0.4f, 1f );
			}
			break;
		}
		setGadgetVariables();
		
		var item = ObjectManager.Instance.GetItem( (int)flag );
		if( item != null )
		{
			_activeGadget = item.GetComponent<GadgetItem>();
			_activeGadget.Attach( FindBone( _activeGadget.itemBone ) );
		}
	}
	/// <summary>
	/// Undoes one gadget's visuals; callers clear _activeGadgetType themselves after this call,
	/// which matters because the BailShield case sends the still-current type with recharge time
	/// plus 1.75.
	/// </summary>
	public void DeactivateItem( ItemFlags flag )
	{
		_anim.ResetItemAnims();
		
		//other generic anim stuff
		leanAnim = true;
		
		BoostTrail.enabled = true;
		switch ( flag )
		{
		case ItemFlags.Glider:
			EffectsManager.Instance.StopEffect( true, "Glider_Trail", true );			
			_gliderOpen = false;
			break;
		case ItemFlags.SlamBooster:
			_transform.FindChild("BionicArm").renderer.enabled = false;
			break;
		case ItemFlags.FlipBooster:
		case ItemFlags.ATV:
			EffectsManager.Instance.StopEffect( true, "ATV_Boost", false );
			_anim.Play_Nav();
			break;
		case ItemFlags.SnowMobile:
			EffectsManager.Instance.StopEffect( true, "SpeedBooster_Trail", false );
			EffectsManager.Instance.StopEffect( true, "SpeedBooster_Boost", false );

			break;
		case ItemFlags.GrindBooster:
			_anim.Play_Nav();
			EffectsManager.Instance.StopEffect( true, "GrindBooster_Trail", false );
			break;
		case ItemFlags.GoldBoard:
			GoldBoostTrail.enabled = false;
			EffectsManager.Instance.StopEffect( true, "GoldBoard_01", false );
			EffectsManager.Instance.StopEffect( true, "GoldBoard_02", false );
			EffectsManager.Instance.StopEffect( true, "GoldBoard_03", false );
			break;
		case ItemFlags.Magnet:
			EffectsManager.Instance.StopEffect( true, "MagneticPulse_01", false );
			EffectsManager.Instance.StopEffect( true, "MagneticPulse_02", false );
			EffectsManager.Instance.StopEffect( true, "MagneticPulse_03", false );
			break;
		case ItemFlags.BailShield:
			EffectsManager.Instance.StopEffect( true, "SafetyGear_Snow_Trail", false );
			_transform.FindChild("SafetyGear").renderer.enabled = false;
			MessageRouter.Instance.SendMessage( new PlayerGadgetItemMessage( this, _activeGadgetType, gadgetRechargeTime + BAIL_TIMER ) );
			break;
		}
		// During Bail the board stays hidden.
		if( _FSM.State != States.PhysicsState_Bail )
		{
			boardMesh.renderer.enabled = true;
		}
		if( !CheatManager.bPlayerInvisible )
		{
			playerMesh.renderer.enabled = true;
		}
	}
	/// <summary>
	/// Linear search over every child transform by name; falls back to the board when nothing
	/// matches.
	/// </summary>
	private Transform FindBone(string bone)
	{
		Transform[] transforms = GetComponentsInChildren<Transform>();
		foreach (Transform t in transforms)
		{
			if( t.name == bone )
			{
				return t;
			}
		}
		return BoardRB.transform;
	}
	public void RoboStomp()
	{
		EffectsManager.Instance.PlayEffect( true, "SafetyGear_Stomp", _transform, Vector3.zero );
		AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Suit_Step", false, 1f );
	}
	public void RoboStompUp()
	{
		AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "Suit_Servo", false, 1f );
	}
	/// <summary>
	/// Turns total rotation into whole flips, rounding up past 0.6 of a turn: 700 degrees is 1.94,
	/// so 2; 500 is 1.39, so 1; 250 is 0.69, so 1. Each flip gives 0.5 boost, scaled ×1.5 for
	/// perfect, ×1 for OK and ×0.65 for poor. Negative rotation reports BACKFLIP, otherwise
	/// FRONTFLIP. end suppresses landing effects, and grind suppresses the poor-landing penalty.
	/// </summary>
	private void AddSpeedBoost( float rot, float land, bool end = false, bool grind = false )
	{
		float flipCount = Mathf.Abs(rot)/360f;
		float flipFraction = flipCount >= 1 ? flipCount % 1 : flipCount;
		float boostAmount = 0f;
		
		Vector3 p = new Vector3( position.x, position.y, position.z - 10f );
		LandType lType = LandType.POOR;
		
		if( flipFraction > 0.6f )
		{
			flipCount ++;
		}
		flipCount = Mathf.FloorToInt(flipCount);
		if(flipCount > 0)
		{
			boostAmount = flipCount * TRICK_BOOST_AMOUNT;
		}
		
		if( land > TRICK_ROTATE_PERFECT - gadgetRotatePerfectIncrease )
		{
			boostAmount *= TRICK_ROTATE_PERFECT_BOOST;
			lType = LandType.PERFECT;
			if( flipCount > 0 && !end )
			{
				EffectsManager.Instance.PlayEffect( true, "Snow_Landing_Green", p );
			}
		}
		else if( land > TRICK_ROTATE_OK )
		{
			boostAmount *= TRICK_ROTATE_OK_BOOST;
			lType = LandType.OK;
		}
		else
		{
			boostAmount *= TRICK_ROTATE_POOR_BOOST;
			
			if( flipCount > 0 && !end )
			{
				if( !grind && !( _activeGadgetType == ItemFlags.SlamBooster && IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) ) )
				{
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_BONK ) );
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_AMBIENT, "Poor_Land", false, 1f );
					EffectsManager.Instance.PlayEffect( true, "Snow_Landing_Red", p );
					LavaController.Instance.AdjustLavaSpeed( false );
				}
			}
		}
		if( _activeGadgetType == ItemFlags.GoldBoard && boostAmount > 0 )
		{
			EffectsManager.Instance.PlayEffect( true, "GoldBoard_Burst", HipsRB.transform, new Vector3(0f,1f,0f));
		}
		_speedBoost += boostAmount;
		
		if(flipCount > 0)
		{
			if( _activeGadgetType == ItemFlags.FlipBooster && lType == LandType.PERFECT )
			{
				GameManager.SaveData.UpdateGadgetStats(ItemFlags.FlipBooster, (int)flipCount);
			}
			if( rot < 0f )
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.BACKFLIP, flipCount, lType ) );
			}
			else
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.FRONTFLIP, flipCount, lType ) );
			}
		}
	}
	/// <summary>
	/// While boosting, drains 1.35 per second (1.0 with SnowMobile level 3), ends the boost at zero
	/// and sizes the trails as 10 × boost clamped to 0 to 8, so 0.5 gives width 5 tapering to 2.5.
	/// </summary>
	private void UpdateSpeedBoost()
	{
		bool grinding = IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding );
		bool boosting = IsPhysicsStateFlagSet( PhysicsStateFlags.Boosting );
		if( grinding && _activeGadgetType == ItemFlags.GrindBooster )
		{
			float grindBoostAmount = _speedBoost * 10;
			grindBoostAmount = Mathf.Clamp(grindBoostAmount, 0f, 8f);
			BoostTrail.startWidth = grindBoostAmount;
			BoostTrail.endWidth = grindBoostAmount/2f;
		}
		if( boosting )
		{
			if( !CheatManager.bPlayerBoost )
			{
				_speedBoost -= _deltaTime * (SPEED_BOOST_DECREMENT_FACTOR - gadgetSpeedBoostDecrementDecrease);
			}
			if( _speedBoost <= 0 )
			{
				ActivateBoost( false );
			}
			
			float boostAmount = _speedBoost * 10;
			boostAmount = Mathf.Clamp(boostAmount, 0f, 8f);
			BoostTrail.startWidth = boostAmount;
			BoostTrail.endWidth = boostAmount/2f;
			GoldBoostTrail.startWidth = boostAmount * 1.5f;
			GoldBoostTrail.endWidth = boostAmount;
		}
		else
		{
			BoostTrail.startWidth = 0;
			BoostTrail.endWidth = 0;
			GoldBoostTrail.startWidth = 0;
			GoldBoostTrail.endWidth = 0;
		}
	}
	public void ActivateSlamBounce( bool enemy )
	{
		AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "BArm_Explode", false, 1f );
		ActivateLauncher( gadgetSlamBounceHeight );
		if( enemy )
		{
			GameManager.SaveData.UpdateGadgetStats(ItemFlags.SlamBooster, 1);
		}
	}
	/// <summary>
	/// Starting a slam halves forward speed and stores the removed part, so 30 becomes 15 with 15
	/// stored for contact. Ending is instant or after 0.5 seconds; restarting the coroutine by name
	/// keeps only one pending end.
	/// </summary>
	public void ActivateSlamDown( bool slamDown, bool instant )
	{
		if( slamDown )
		{
			if( !IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
			{
				SetPhysicsStateFlag( PhysicsStateFlags.Slamming, true );
				_anim.Play_Slam( true );
				switch( _activeGadgetType )
				{
					case ItemFlags.SlamBooster:
						AudioManager.Instance.PlayAudio(SourceType.PLAYER_ACTION, "Slam_BArm", false, 1f );
						EffectsManager.Instance.PlayEffect( true, "Fist_Slam", _transform, new Vector3( 0f, 4f, 0f ), Quaternion.identity );
						break;
					default:
						EffectsManager.Instance.PlayEffect( true, "Slam_Trail", _transform, new Vector3( 0f, 1f, 0f ) );
						break;
				}

				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.SLAM, 1f ) );
				SlamVelocityPre = velocity.x;
				velocity = new Vector3( SlamVelocityPre * SLAM_VELOCITY_PERCENT_X, velocity.y, velocity.z );
				SlamVelocityAdd = SlamVelocityPre - velocity.x;
			}
		}
		else
		{
			if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
			{
				if( !instant )
				{
					StopCoroutine("DelayedSlamDeactivate");
					StartCoroutine("DelayedSlamDeactivate");
				}
				else
				{
					StopCoroutine("DelayedSlamDeactivate");
					SetPhysicsStateFlag( PhysicsStateFlags.Slamming, false );
					if( _activeGadgetType == ItemFlags.SlamBooster )
					{
						EffectsManager.Instance.StopEffect( true, "Fist_Slam", true );
					}
					else
					{
						EffectsManager.Instance.StopEffect( true, "Slam_Trail", true );
					}
				}
			}
		}
	}
	private IEnumerator DelayedSlamDeactivate()
	{
		yield return new WaitForSeconds( 0.5f );
		EffectsManager.Instance.StopEffect( true, "Slam_Trail", true );
		_anim.Play_Slam( false );
		SetPhysicsStateFlag( PhysicsStateFlags.Slamming, false );
	}
	/// <summary>
	/// Ending a boost above 28 starts cooldown so speed bleeds down instead of snapping; starting
	/// one clears it. charge tells the animator whether the rider is on plain ground.
	/// </summary>
	private void ActivateBoost( bool boost )
	{
		if( !boost && speed > SPEED_MAX )
		{
			SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, true );
		}
		
		SetPhysicsStateFlag( PhysicsStateFlags.Boosting, boost );
		if( boost )
		{
			SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, false );
		}
		else
		{
			bool charge = State == States.PhysicsState_Ground && !IsPhysicsStateFlagSet( PhysicsStateFlags.Sliding ) && !IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) && !IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown );
			_anim.Play_Boost( boost, charge );
			EffectsManager.Instance.StopEffect(true, "Boost",false);
			BoostTrail.startWidth = 0;
			BoostTrail.endWidth = 0;
			GoldBoostTrail.startWidth = 0;
			GoldBoostTrail.endWidth = 0;
		}
		switch(_activeGadgetType)
		{
			case ItemFlags.SnowMobile:
				if( boost )
				{
					GameManager.SaveData.UpdateGadgetStats(ItemFlags.SnowMobile, 1);
					EffectsManager.Instance.PlayEffect( true, "SpeedBooster_Boost",BoardRB.transform, new Vector3(0,1.3f,-2.2f), Quaternion.identity );
				}
				else
				{
					EffectsManager.Instance.StopEffect( true, "SpeedBooster_Boost",false );
				}
				break;
			case ItemFlags.ATV:
				if( boost )
				{
					EffectsManager.Instance.PlayEffect( true, "ATV_Boost",BoardRB.transform, new Vector3(0,0.35f,-1f), Quaternion.identity );
				}
				else
				{
					EffectsManager.Instance.StopEffect( true, "ATV_Boost",false );
				}
				break;
		}
	}
	/// <summary>
	/// Adds dt until the tracker passes gadgetRechargeTime, then switches recharge off and zeroes
	/// the tracker on the following call.
	/// </summary>
	private void UpdateBailRechargeTimer( float dt )
	{
		if( gadgetRechargeTimeTracker <= gadgetRechargeTime )
		{
			gadgetRechargeTimeTracker += dt;
		}
		else
		{
			gadgetRecharge = false;
			gadgetRechargeTimeTracker = 0;
		}
	}
	public void ActivateLava( bool lava )
	{
		SetDeathFlag( DeathFlags.Lava, lava );
	}

	/// <summary>
	/// Dies at once unless a pit or lava death is already flagged, in which case the added flag
	/// only changes how StartDeath ends.
	/// </summary>
	public void ActivateNoObjectiveDeath()
	{
		SetDeathFlag (DeathFlags.NoObjective, true);
		
		if( !IsDeathFlagSet( DeathFlags.Pit ) && !IsDeathFlagSet( DeathFlags.Lava ) )
		{
			StartDeath( _transform.position );
		}
	}
	/// <summary>
	/// Returns how the enemy reacts. The rider wins by sliding or boosting into ground enemies,
	/// boosting into floating ones, slamming anything, or grinding the matching side of a rail
	/// enemy; wins send messages and may add burst boost. Otherwise floating enemies bonk only in
	/// Air, other enemies met in the air bonk while rising and count as stomped while falling, and
	/// the rest bonk on the ground.
	/// </summary>
	public Enemy.EnemyHitType ActivateEnemy( Enemy.EnemyType type, Vector3 enemyPos)
	{
		if ( _FSM.Current.State == States.PhysicsState_Bail )
		{
			return Enemy.EnemyHitType.GROUND_SLIDE;
		}

		switch( type )
		{
			case Enemy.EnemyType.GROUND:
			case Enemy.EnemyType.GROUND_HIDE:
				if (IsPhysicsStateFlagSet(PhysicsStateFlags.Sliding) || IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
				{
					if (gadgetDestroyBurstIncrease > 0)
					{
						_speedBoost += gadgetDestroyBurstIncrease;
						if (!IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Boosting))
						{
							ActivateBoost(true);
						}
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GROUND_SLIDE;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
				{
					if (slamBounce)
					{
						ActivateSlamBounce( true );
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_SLAM, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_BACK;
				}
				break;
			case Enemy.EnemyType.GROUND_UP:
				if (IsPhysicsStateFlagSet(PhysicsStateFlags.Sliding) || IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GROUND_SLIDE;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
				{
					if (slamBounce)
					{
						ActivateSlamBounce( true );
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_SLAM, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_SLAM;
				}
				
				break;
			case Enemy.EnemyType.FLOATING:
				if (IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_SLAM;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
				{
					if (slamBounce)
					{
						ActivateSlamBounce( true );
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_SLAM, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_SLAM;
				}
				break;
			case Enemy.EnemyType.GRIND_UP:
				if (IsPhysicsStateFlagSet(PhysicsStateFlags.GrindingUpsideDown))
				{
					if (_activeGadgetType == ItemFlags.GrindBooster)
					{
						GameManager.SaveData.UpdateGadgetStats(ItemFlags.GrindBooster, 1);
					}
					if (gadgetGrindEnemyBurstIncrease > 0)
					{
						_speedBoost += gadgetGrindEnemyBurstIncrease;
						if (!IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Boosting))
						{
							ActivateBoost(true);
						}
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GRIND_DOWN;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GRIND_DOWN;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
				{
					if (slamBounce)
					{
						ActivateSlamBounce( true );
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND_SLAM, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_SLAM;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Grinding))
				{
					// Grinding the wrong side drops the rider off the rail next frame, and the
					// code below still bonks.
					_triggerGrindDrop = true;
				}
				break;
			case Enemy.EnemyType.GRIND_DOWN:
				if (IsPhysicsStateFlagSet(PhysicsStateFlags.Grinding) && !IsPhysicsStateFlagSet(PhysicsStateFlags.GrindingUpsideDown))
				{
					if (_activeGadgetType == ItemFlags.GrindBooster)
					{
						GameManager.SaveData.UpdateGadgetStats(ItemFlags.GrindBooster, 1);
					}
					if (gadgetGrindEnemyBurstIncrease > 0)
					{
						_speedBoost += gadgetGrindEnemyBurstIncrease;
						if (!IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Boosting))
						{
							ActivateBoost(true);
						}
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GRIND_UP;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.GRIND_DOWN;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
				{
					if (slamBounce)
					{
						ActivateSlamBounce( true );
					}
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND_SLAM, 1f ) );
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return Enemy.EnemyHitType.AIR_SLAM;
				}
				else if (IsPhysicsStateFlagSet(PhysicsStateFlags.Grinding))
				{
					_triggerGrindDrop = true;
				}
				break;

		}
		if( type == Enemy.EnemyType.FLOATING )
		{
			if ( _FSM.Current.State == States.PhysicsState_Air )
			{
				if( _activeGadgetType != ItemFlags.None )
				{
					RemoteActivateObjects( OBJECT_ACTIVATE_BONK, true );
				}
				StartBonk();
				return Enemy.EnemyHitType.AIR_BACK;
			}
			else
			{
				// A floating enemy met on the ground returns without a bonk.
				return Enemy.EnemyHitType.AIR_FRONT;
			}
		}
		
		if( type != Enemy.EnemyType.GROUND_UP && _FSM.Current.State == States.PhysicsState_Air )
		{
			if( velocity.y > 0 )
			{
				StartBonk();
				return Enemy.EnemyHitType.AIR_FRONT;
			}
			else
			{
				MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
				return Enemy.EnemyHitType.AIR_BACK;
			}
			
		}
		
		if( _activeGadgetType != ItemFlags.None )
		{
			RemoteActivateObjects( OBJECT_ACTIVATE_BONK, true );
		}
		StartBonk();
		return Enemy.EnemyHitType.GROUND;
	}
	/// <summary>
	/// Returns true when the hazard beats the rider and false when it is destroyed or cleared;
	/// during Bail it returns true with no effect. Slide hazards break under sliding, boosting or
	/// slamming, and a jump hazard is bounced off in a SlamBooster slam. Otherwise any gadget turns
	/// a non-jump hit into a bonk, a slide hazard met from above or past its x is still destroyed,
	/// other non-jump hits bonk, and a jump hazard bails unless the shield absorbs it.
	/// </summary>
	public bool ActivateHazard( Hazard.HazardType type, Vector3 hazardPos)
	{
		bool canJump = false;
		if ( _FSM.Current.State == States.PhysicsState_Bail )
		{
			return true;
		}
		
		switch(type)
		{
			case Hazard.HazardType.SLIDE:
			case Hazard.HazardType.SLIDE_UNDER:
				if( IsPhysicsStateFlagSet(PhysicsStateFlags.Sliding) || IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting) || IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming) )
				{
					if (gadgetDestroyBurstIncrease > 0)
					{
						_speedBoost += gadgetDestroyBurstIncrease;
						if (!IsPhysicsStateFlagSet(PlayerPhysics.PhysicsStateFlags.Boosting))
						{
							ActivateBoost(true);
						}
					}
					if (IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming))
					{
						if (slamBounce)
						{
							ActivateSlamBounce( false );
						}
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY_SLAM, 1f ) );
					}
					else
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY, 1f ) );
					}
					
					MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_DESTROY ) );
					return false;
				}
				break;
			case Hazard.HazardType.JUMP:
				if( slamBounce && IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming) )
				{
					ActivateSlamBounce( false );
					return false;
				}
				canJump = true;
				break;
		}
		
		Vector3 normal = ( position - hazardPos ).normalized;
		if( _activeGadgetType != ItemFlags.None && type != Hazard.HazardType.JUMP )
		{
			RemoteActivateObjects( OBJECT_ACTIVATE_BONK, true );
			StartBonk();
			return true;
		}
		else if( type == Hazard.HazardType.SLIDE )
		{
			float dot = Vector3.Dot( _transform.up, normal );
			// The rider is hit from the side only if his up vector is more than about 53 degrees
			// from the offset to the hazard and he is still before it.
			if( dot < 0.6f )
			{
				if( position.x < hazardPos.x )
				{
					StartBonk();
					return true;
				}
			}
			MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY, 1f ) );
			return false;
			
		}
		if( !canJump )
		{
			StartBonk();
			return true;
		}
		
		if( bailShieldActive )
		{
			DeactivateItem( ItemFlags.BailShield );
			_activeGadgetType = ItemFlags.None;
			bailShieldActive = false;
			gadgetRecharge = true;
			RemoteActivateObjects( OBJECT_ACTIVATE_BAIL, true );
			setGadgetVariables();
			StartBonk();
			EffectsManager.Instance.PlayEffect( true, "ItemPickUp_Smash", _transform.position + new Vector3(0f, 1f, -5f) );
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "BArm_Explode", false, 1f );
			return true;
		}
		
		StartBail( normal );
		return true;
	}
	/// <summary>
	/// type 1 counts as a destroyed hazard and any other value as an ATV enemy kill; either way the
	/// destroy burst is added and boost starts.
	/// </summary>
	public void ActivateMissileHazard( int type = 1 )
	{
		if( type == 1 )
		{
			MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY, 1f ) );
		}
		else
		{
			GameManager.SaveData.UpdateGadgetStats(ItemFlags.ATV, 1);
			MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
		}
		_speedBoost += gadgetDestroyBurstIncrease;
		ActivateBoost(true);
	}
	public void ActivateCloud()
	{
		if ( _activeGadgetType == ItemFlags.Glider )
		{
			GameManager.SaveData.UpdateGadgetStats(ItemFlags.Glider, 1);
		}
		MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.CLOUD, 1f ) );
	}
	/// <summary>
	/// Picks a bonk animation by situation, cuts speed, clears boost and cooldown and resets the
	/// score multiplier. Speed keeps speedLoss plus the shield's share of the rest: default 0.5
	/// with a level 3 shield (0.75) keeps 0.5 + 0.5 × 0.75 = 0.875.
	/// </summary>
	public void StartBonk( float speedLoss = SPEED_BONK_SPEED_REDUCTION )
	{
		if ( _FSM.Current.State == States.PhysicsState_Air )
		{
			_anim.Play_Bonk( 0 );
		}
		else if ( IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) && !IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
		{
			_anim.Play_Bonk( 2 );
		}
		else if ( IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
		{
			_anim.Play_Bonk( 3 );
		}
		else
		{
			_anim.Play_Bonk( 1 );
			if( IsPhysicsStateFlagSet( PhysicsStateFlags.Sliding ) )
			{
				ActivateSlide( false );
			}
		}
		
		speed *= speedLoss + ( 1f - speedLoss ) * gadgetBonkSpeedReductionFactor;
		ScoreManager.Instance.ResetMultiplier();
		LavaController.Instance.AdjustLavaSpeed( false );
		
		if ( CheatManager.bPlayerBoost )
		{
			_speedBoost = 1;
		}
		else
		{
			_speedBoost = 0;
		}
		SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, false );
		MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_BONK ) );
		EffectsManager.Instance.PlayEffect( true, "BonkVFX", transform.position + new Vector3(0f, 0f, -1f) );
	}
	/// <summary>
	/// With the shield up the crash is absorbed without a state change: the shield is removed,
	/// triggers within 25 go off and recharge starts. Otherwise the hit normal is stored before
	/// ChangeState because Bail's Enter reads it, and boost, slam and any pending launch are
	/// cancelled.
	/// </summary>
	public void StartBail( Vector3 hitNormal )
	{
		if( bailShieldActive )
		{
			DeactivateItem( ItemFlags.BailShield );
			_activeGadgetType = ItemFlags.None;
			bailShieldActive = false;
			gadgetRecharge = true;
			RemoteActivateObjects( OBJECT_ACTIVATE_BAIL, true );
			setGadgetVariables();
			EffectsManager.Instance.PlayEffect( true, "ItemPickUp_Smash", _transform.position + new Vector3(0f, 2f, -8f) );
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "BArm_Explode", false, 1f );
		}
		else
		{
			_bailNormal = hitNormal;
			_FSM.ChangeState( States.PhysicsState_Bail );
			
			_speedBoost = 0;
			SetPhysicsStateFlag( PhysicsStateFlags.Cooldown, false );
			ActivateBoost( false );
			ActivateSlamDown( false, true );
			triggerLauncher = false;
			RemoteActivateObjects( OBJECT_ACTIVATE_BAIL, true );
			// After the basic tutorial a bail also flags a no-objective death, which starts at
			// once unless a lava or pit death is already flagged.
			if( UIManager.Instance.StateTutorial > UIManager.TutorialState.CONTROLS_BASIC )
			{
				ActivateNoObjectiveDeath();
			}
			MessageRouter.Instance.SendMessage( new PlayerCamera.CameraShakeMessage( CAMERA_SHAKE_BAIL ) );
		}
	}
	/// <summary>
	/// A level 3 shield relaunches 3 up, a level 3 SlamBooster relaunches while slamming, and
	/// otherwise the rider dies at the pit centre.
	/// </summary>
	public void ActivatePit( Vector3 pitCenter)
	{
		if( lavaPitSave )
		{
			ActivateLauncher( LAVA_PIT_SAVE_HEIGHT );
			GameManager.SaveData.UpdateGadgetStats(ItemFlags.BailShield, 1);
		}
		else if( lavaPitBounce && IsPhysicsStateFlagSet(PhysicsStateFlags.Slamming) )
		{
			ActivateLauncher( gadgetSlamBounceHeight );
		}
		else
		{
			EffectsManager.Instance.PlayEffect( true, "Lava_Splash", position + new Vector3(0f, 0f, -1f));
			SetDeathFlag( DeathFlags.Pit, true );
			StartDeath( pitCenter );
		}

	}
	/// <summary>
	/// _deathPos is where a later Reset respawns. Items, boost and slam are cleared, a pit hides
	/// the meshes, the lava ending is picked from the flags, and DelayedDeath fails the level after
	/// 2 seconds (3 in a cave); restarting it by name cancels an earlier pending one.
	/// </summary>
	public void StartDeath( Vector3 pos )
	{
		_deathPos = pos;
		_FSM.ChangeState( States.PhysicsState_Death );
		_speedBoost = 0;		
		ResetItems( true );
		ActivateBoost( false );
		ActivateSlamDown( false, true );
		triggerLauncher = false;
		RemoteActivateObjects( OBJECT_ACTIVATE_BAIL, true );
		
		if( IsDeathFlagSet( DeathFlags.Pit ) )
		{
			playerMesh.renderer.enabled = false;
			boardMesh.renderer.enabled = false;
		}

		if( IsDeathFlagSet( DeathFlags.NoObjective ) || IsDeathFlagSet( DeathFlags.Pit ) )
		{
			LavaController.Instance.StartLavaDeath( _transform, false );
		}
		else
		{
			LavaController.Instance.StartLavaDeath( _transform, true );
		}
		if ( !IsDeathFlagSet( DeathFlags.Lava ) )
		{
			EffectsManager.Instance.PlayEffect(true, "Fist_Vortex", position, Quaternion.Euler( displayNormal ) );
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_ITEM, "BArm_Explode", false, 1f );
		}
		StopCoroutine("DelayedDeath");
		StartCoroutine("DelayedDeath", IsPhysicsStateFlagSet( PhysicsStateFlags.Cave ) ? 3f : 2f );
	}
	IEnumerator DelayedDeath( float delay )
	{
		yield return new WaitForSeconds( delay );
		_transform.parent = null;
		boardMesh.renderer.enabled = false;
		playerMesh.renderer.enabled = false;
		LevelManager.Instance.AttemptLevelFail(false);
	}
	/// <summary>
	/// Sets off every trigger-layer object in range, first sending the score message a direct hit
	/// would (rail or other enemy, hazard, with slam variants while slamming). Every collider on
	/// that layer in range must carry a TriggeredObject.
	/// </summary>
	private void RemoteActivateObjects( float radius, bool activateAll )
	{
		TriggeredObject t;
		Collider[] cols = Physics.OverlapSphere( position, radius, ( 1 << LAYER_TRIGGER ) );
		foreach( var col in cols )
		{
			t = col.GetComponent<TriggeredObject>();
			if( t.GetComponentInChildren<Enemy>() != null )
			{
				if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
				{
					if( t.GetComponentInChildren<Enemy>().theEnemyType == Enemy.EnemyType.GRIND_UP || t.GetComponentInChildren<Enemy>().theEnemyType == Enemy.EnemyType.GRIND_DOWN )
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND_SLAM, 1f ) );
					}
					else
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_SLAM, 1f ) );
					}
				}
				else
				{
					if( t.GetComponentInChildren<Enemy>().theEnemyType == Enemy.EnemyType.GRIND_UP || t.GetComponentInChildren<Enemy>().theEnemyType == Enemy.EnemyType.GRIND_DOWN )
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY_GRIND, 1f ) );
					}
					else
					{
						MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.ENEMY, 1f ) );
					}
				}
				
			}
			else if( t.GetComponentInChildren<Hazard>() != null )
			{
				if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY_SLAM, 1f ) );
				}
				else
				{
					MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.DESTROY, 1f ) );
				}
			}
			t.ActivateObjectRemote( this, activateAll );
		}
	}	
	/// <summary>
	/// Non-full: stops coroutines, clears flags, re-announces the gadget and drops from 2 above the
	/// bail hips or death spot onto caves only if the rider was in one, else ground and trick
	/// objects; failing that, from 1000 higher onto any of them. A pit respawn relaunches at (20,
	/// 20), a found surface restarts in Idle, none at all starts in Air. Full: clears deaths and
	/// continues, strips items and returns to the start.
	/// </summary>
	public void Reset( bool fullReset = false )
	{
		StopAllCoroutines();
		// Captured before the flags are cleared because it decides which surfaces the respawn ray
		// may hit.
		bool wasCave = IsPhysicsStateFlagSet( PhysicsStateFlags.Cave );
		_stateFlags = 0;

		gadgetRecharge = false;
		gadgetRechargeTimeTracker = 0;
		if( !CheatManager.bPlayerInvisible )
		{
			playerMesh.renderer.enabled = true;
		}
		ActivateBoost( false );
		ActivateSlamDown( false, true );
		triggerLauncher = false;
		
		_triggerGrindDrop = false;
		
		if( !fullReset )
		{
			if( GameManager.PersistentData.CurrentGadget != ItemFlags.None && UIManager.Instance.StateTutorial > UIManager.TutorialState.NO_GADGET && UIManager.Instance.StateTutorial != UIManager.TutorialState.SURVIVE )
			{
				MessageRouter.Instance.SendMessage( new PlayerGadgetItemMessage( this, GameManager.PersistentData.CurrentGadget, gadgetRechargeTime) );
			}
			
			// Read before any state change in this method, so it still tells Bail from Death.
			Vector3 start = _FSM.Current.State == States.PhysicsState_Bail ? HipsRB.position : _deathPos;
			start.z = 0;
			
			States newState = States.PhysicsState_Air;
			Vector3 end = start + Vector3.up * 2f;
			RaycastHit hitInfo;
			if( Physics.Raycast( end, Vector3.down, out hitInfo, 1000f, wasCave ? ( 1 << LAYER_CAVE ) : ( ( 1 << LAYER_GROUND ) | ( 1 << LAYER_TRICKOBJECT ) ) ) )
			{
				currentNormal = hitInfo.normal;
				displayNormal = currentNormal;
				UpdateDisplayNormal();
				start = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
				newState = States.PhysicsState_Ground;
				SetPhysicsStateFlag( PhysicsStateFlags.Cave, hitInfo.collider.gameObject.layer == LAYER_CAVE );
			}
			else if( Physics.Raycast( end + new Vector3(0,1000,0), Vector3.down, out hitInfo, 5000f, ( 1 << LAYER_GROUND ) | ( 1 << LAYER_CAVE ) | ( 1 << LAYER_TRICKOBJECT ) ) )
			{
				currentNormal = hitInfo.normal;
				displayNormal = currentNormal;
				UpdateDisplayNormal();
				start = hitInfo.point + hitInfo.normal * SMALL_DISTANCE;
				newState = States.PhysicsState_Ground;
				SetPhysicsStateFlag( PhysicsStateFlags.Cave, hitInfo.collider.gameObject.layer == LAYER_CAVE );
			}
			_transform.position = start;
			
			if( IsDeathFlagSet( DeathFlags.Pit ) )
			{
				// A pit respawn throws the rider up and forward and clears the Pit flag so the
				// next death starts clean.
				_velocity = new Vector3( SPEED_START, SPEED_START, 0 );
				_FSM.ChangeState( States.PhysicsState_Air );
				SetDeathFlag( DeathFlags.Pit, false );
			}
			else if( newState != States.PhysicsState_Air )
			{
				_velocity = new Vector3( SPEED_START, 0, 0 );
				_FSM.ChangeState( States.PhysicsState_Idle );
				_anim.Play_Start();
			}
			else
			{
				_velocity = new Vector3( SPEED_START, 0, 0 );
				_FSM.ChangeState( States.PhysicsState_Air );
			}
		}
		else
		{
			_deathFlags = 0;
			_currentContinue = 0;
			ResetItems( true );
			_anim.ResetItemAnims();
			_FSM.ChangeState( States.PhysicsState_Idle );
			_transform.position = _startPos;
			_transform.rotation = Quaternion.Euler(0f, 90f, 0f);
			_anim.Play_Idle();
		}
		
		SetPhysicsStateFlag(PhysicsStateFlags.Cooldown, false);
		
		_speedBoost = CheatManager.bPlayerBoost ? 1 : 0;
		EnableRagdollPhysics( false );
		BoostTrail.enabled = true;
	}
	#endregion

	#region LogicFunctions

	/// <summary>
	/// Flag n is bit 1 &lt;&lt; n, so Grinding (2) is bit value 4.
	/// </summary>
	public bool IsPhysicsStateFlagSet( PhysicsStateFlags flag )
	{
		return ( _stateFlags & ( 1 << (int)flag ) ) != 0;
	}
	private void SetPhysicsStateFlag( PhysicsStateFlags flag, bool setIt )
	{
		if( setIt )
		{
			_stateFlags |= 1 << (int)flag;
		}
		else
		{
			_stateFlags &= ~( 1 << (int)flag );
		}
	}
	public bool IsDeathFlagSet( DeathFlags flag )
	{
		return ( _deathFlags & ( 1 << (int)flag ) ) != 0;
	}
	private void SetDeathFlag( DeathFlags flag, bool setIt )
	{
		if( setIt )
		{
			_deathFlags |= 1 << (int)flag;
		}
		else
		{
			_deathFlags &= ~( 1 << (int)flag );
		}
	}
	/// <summary>
	/// Solves a jump under airGravity g (negative): speed √(-2gh) reaches apex h after v / -g, and
	/// the fall of h plus the height above the destination d takes √((h + d) / (-g/2)). A
	/// non-positive apex uses 5. h + d must not be negative, or Sqrt returns NaN.
	/// </summary>
	public void CalculateOllieTrajectoryParameters(float requiredApexHeight, float heightAboveOrBelowDest, out float jumpSpeed, out float apexHeight, out float timeToReachApex, out float timeToReachDest)
	{
		apexHeight = requiredApexHeight;
		if (apexHeight <= 0f)
		{
			apexHeight = OLLIE_HEIGHT_DEFAULT;
		}
		jumpSpeed = Mathf.Sqrt(-2f * airGravity * apexHeight);
		timeToReachApex = (jumpSpeed * -1f) / airGravity;
		float timeFromApex = Mathf.Sqrt((apexHeight + heightAboveOrBelowDest) / (-0.5f * airGravity));
		timeToReachDest = timeToReachApex + timeFromApex;
	}
	/// <summary>
	/// Offset from takeoff at time t: horizontal distance grows linearly with t / total, vertical
	/// is v·t − 25·t², a gravity of -50. A flat-zero direction falls back to +x, and a non-positive
	/// total returns zero.
	/// </summary>
	public Vector3 GetOllieTrajectoryPositionAtTime( float time, float jumpSpeed, Vector3 jumpDirection, float requiredDistance, float timeToReachDest)
	{
		Vector3 offset = Vector3.zero;
		if (timeToReachDest > 0f)
		{
			Vector3 movementDirection = jumpDirection;
			movementDirection.y = 0f;
			if (Mathf.Approximately(movementDirection.sqrMagnitude, 0f))
			{
				movementDirection = new Vector3(1f, 0f, 0f);
			}
			time = Mathf.Clamp(time, 0f, timeToReachDest);
			offset = movementDirection * (Mathf.Clamp01(time / timeToReachDest) * requiredDistance);
			offset.y = jumpSpeed * time + -25f * time * time;
		}
		return offset;
	}
	/// <summary>
	/// Eases the drive toward 30.5, or 45 when boosting, with lerp factor 0.25·dt, 1·dt from a
	/// standstill, or 5·dt boosting; from 0 at dt 0.016 one frame gives 30.5 × 0.004 ≈ 0.12.
	/// </summary>
	public void Kick()
	{
		float autoAccelRateSpeed = AUTOACCEL_RATE_DEFAULT;
		if (velocity.sqrMagnitude == 0f)
		{
			autoAccelRateSpeed = 1f;
		}
		if (IsPhysicsStateFlagSet(PhysicsStateFlags.Boosting))
		{
			autoAccelRate = Mathf.Lerp(autoAccelRate, ACCELERATION_BOOSTING, AUTOACCEL_RATE_BOOSTING * _deltaTime);
		}
		else
		{
			autoAccelRate = Mathf.Lerp(autoAccelRate, ACCELERATION_STANDING, autoAccelRateSpeed * _deltaTime);
		}
	}

	
	/// <summary>
	/// Blends the shown normal from the previous display normal to currentNormal over 0.1 seconds
	/// (rate 10 drains _normalLerp from 1), then turns the transform so up matches it and forward
	/// stays in the track plane.
	/// </summary>
	private void UpdateDisplayNormal()
	{
		if( _normalLerp != 0f )
		{
			if( _lastDispNormal == _curNormal )
			{
				_normalLerp = 0;
			}
			else
			{
				_normalLerp -= NORMAL_LERP_SPEED * _deltaTime;
				if ( _normalLerp <= 0)
				{
					_normalLerp = 0f;
					_dispNormal = _curNormal;
				}
				else
				{
					_dispNormal = Vector3.Normalize( Vector3.Lerp(_curNormal, _lastDispNormal, _normalLerp) );
				}
			}

		}
		else
		{
			_dispNormal = _curNormal;
		}
		
		if( _transform.up != _dispNormal )
		{
			Vector3 worldForward = Vector3.Cross( _worldRight, _dispNormal );
			_transform.rotation = Quaternion.LookRotation( worldForward.normalized, _dispNormal );
		}
	}
	/// <summary>
	/// A surface is skateable within 65 degrees of flat: normal y at least cos 65°, about 0.423.
	/// </summary>
	private bool IsSkateable( Vector3 point, Vector3 n)
	{
		return n.y >= Mathf.Cos( COLLISION_NONSKATEABLE_ANGLE * Mathf.Deg2Rad );
	}
	/// <summary>
	/// Switches between animated and ragdoll: enabling turns animation off and makes ordinary
	/// rigidbodies dynamic with collisions; disabling samples the animation so the pose snaps back.
	/// Warning and CoinRadius bodies are skipped and hair changes only on low-end devices.
	/// </summary>
	public void EnableRagdollPhysics( bool enable )
	{
		animation.enabled = !enable;
		if( !enable )
		{
			animation.Sample();
		}
		
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
		foreach( var rb in rigidbodies )
		{
			switch ( rb.transform.tag )
			{
				case "Warning":
				case "CoinRadius":
					break;
				case "Hair":
					if( lowEndDevice )
					{
						rb.useGravity = false;	
						rb.isKinematic = true;
					}
					break;
				default:
					rb.detectCollisions = enable;
					rb.useGravity = enable;
					rb.isKinematic = !enable;
					if( rb.collider )
					{
						rb.collider.enabled = enable;
					}
					
					break;
			}
		}
	}
	
	#endregion

	#region ItemFunctions
	
	public void Ollie( float height = 0f)
	{
		// Parses as (not already ollied and moving) or inside the late window or launching; a zero
		// height means use OllieJumpHeight. Ollie is set before StartJump because StartJump
		// requires it.
		if ( !IsPhysicsStateFlagSet( PhysicsStateFlags.Ollie ) && speed > 0 || ( canLateJump || IsPhysicsStateFlagSet( PhysicsStateFlags.Launching )  ) )
		{
			SetPhysicsStateFlag( PhysicsStateFlags.Ollie, true );
			
			if( height == 0 )
			{
				height = OllieJumpHeight;
			}
			_ollieMaxApexHeight = height;
			_ollieLandingPosition = Vector3.zero;
			_anim.Play_Ollie( true, false );
			StartJump();
		}
	}
	/// <summary>
	/// Ignored in tutorial jump mode. Direction flags are set at once so Air spins immediately,
	/// while Tricking and the visuals wait 0.25 seconds in DelayedRotation; releasing ends the
	/// visuals only if Tricking was reached in Air. The rate returns to the start rate either way.
	/// </summary>
	public void ActivateRotation( bool rotation, bool left = false )
	{
		if( _tutorialJump )
		{
			return;
		}

		
		StopCoroutine( "DelayedRotation" );
		if( rotation )
		{
			StartCoroutine( "DelayedRotation", 0.25f );
		}
		else
		{
			if( IsPhysicsStateFlagSet(PhysicsStateFlags.Tricking) && _FSM.State == States.PhysicsState_Air )
			{
				if( IsPhysicsStateFlagSet(PhysicsStateFlags.TrickingLeft) )
				{
					_anim.Play_Trick( false, true );
				}
				else if( IsPhysicsStateFlagSet(PhysicsStateFlags.TrickingRight) )
				{
					_anim.Play_Trick( false, false );
				}
				
				switch( _activeGadgetType )
				{
				case ItemFlags.FlipBooster:
					AudioManager.Instance.FadeAudio( SourceType.PLAYER_STATE, AUDIO_FADETIME );
					break;
				}

				EffectsManager.Instance.StopEffect( true, "FlipBooster", false );
			}
			SetPhysicsStateFlag( PhysicsStateFlags.Tricking, false );
		}
		SetPhysicsStateFlag( PhysicsStateFlags.TrickingLeft, rotation ? left : false );
		SetPhysicsStateFlag( PhysicsStateFlags.TrickingRight, rotation ? !left : false );
		RotateRate = TRICK_ROTATE_RATE - gadgetRotationStartIncrease;
	}
	private IEnumerator DelayedRotation( float delay )
	{
		yield return new WaitForSeconds( delay );
		switch( _activeGadgetType )
		{
		case ItemFlags.FlipBooster:
			AudioManager.Instance.PlayAudio( SourceType.PLAYER_STATE, "Spinner_Start_Spin", false, 1f );
			AudioManager.Instance.PlayAudioQueued( SourceType.PLAYER_STATE, "Spinner_Spin_Loop", true, 1f, 0.1f, 0f, 0f, TRICK_ROTATE_OK, 1f );
			break;
		}
		
		
		if ( IsPhysicsStateFlagSet( PhysicsStateFlags.TrickingLeft ) && _FSM.State == States.PhysicsState_Air )
		{
			_anim.Play_Trick( true, true );
			switch( _activeGadgetType )
			{
			case ItemFlags.FlipBooster:
				EffectsManager.Instance.PlayEffect( true, "FlipBooster", BoardRB.transform, new Vector3( 0f, -0.5f, 1.7f ), Quaternion.Euler( displayNormal ) );
				break;
			}
		}
		else
		{
			_anim.Play_Trick( true , false );
			switch( _activeGadgetType )
			{
			case ItemFlags.FlipBooster:
				EffectsManager.Instance.PlayEffect( true, "FlipBooster", BoardRB.transform, new Vector3( 0f, -0.5f, -1.7f ), Quaternion.Euler( displayNormal ) );
				break;
			}
		}
		SetPhysicsStateFlag( PhysicsStateFlags.Tricking, true );
	}
	/// <summary>
	/// Off the ground the launch is queued for the next Ground Enter; on the ground it ends any
	/// slam and sets Launching so StartJump accepts the ollie at the given height.
	/// </summary>
	public void ActivateLauncher( float height = LAUNCHER_HEIGHT )
	{
		if( _FSM.Current.State != States.PhysicsState_Ground )
		{
			launcherHeight = height;
			triggerLauncher = true;
			return;
		}
		if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
		{
			ActivateSlamDown( false, true );
		}
		
		
		
		SetPhysicsStateFlag( PhysicsStateFlags.Launching, true );
		Ollie( height );
	}
	/// <summary>
	/// Ignored while rising; queues a launch for the next landing. While slamming the height
	/// becomes 20 plus the SlamBooster bonus (5 from level 1) and the slam ends.
	/// </summary>
	public bool ActivateSpringer( float height = SPRINGER_HEIGHT )
	{
		if( velocity.y > 0f )
		{
			return false;
		}

		if( IsPhysicsStateFlagSet( PhysicsStateFlags.Slamming ) )
		{
			ActivateSlamDown( false, true );
			height = SPRINGER_HEIGHT_SLAM + gadgetSlamSpringerHeightIncrease;
		}

		launcherHeight = height;
		triggerLauncher = true;
		return true;
	}
	/// <summary>
	/// On a rail a slide press swaps grind sides instead. Off a rail, enabling sets Sliding at
	/// once; disabling clears it after 0.25 seconds (no gadget, Glider, BailShield, ATV) or 0.4
	/// (others), and the StopCoroutine above cancels a pending clear on a new press. In the air
	/// only disabling has an effect.
	/// </summary>
	public void ActivateSlide( bool enable )
	{
		StopCoroutine("SlideDelay");

		if( _FSM.State != States.PhysicsState_Air )
		{
			if( IsPhysicsStateFlagSet( PhysicsStateFlags.Grinding ) )
			{
				if( enable )
				{
					ActivateSwapGrind();
				}
				return;
			}
			_anim.Play_Slide( enable );
			
			
			if( enable )
			{

				switch( _activeGadgetType )
				{
					case ItemFlags.SnowMobile:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_SMobile", false, 1f );
						break;
					case ItemFlags.SlamBooster:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_BArm", false, 1f );
						break;
					case ItemFlags.FlipBooster:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_Spinner", false, 1f );
						break;
					case ItemFlags.GoldBoard:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_Sleigh", false, 1f );
						break;
					case ItemFlags.ATV:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Machine_Gun_Loop", true, 1f );
						_activeGadget.PlayEffect( true );
						break;
					case ItemFlags.Magnet:
					case ItemFlags.GrindBooster:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_Magnet", false, 1f );
						break;
					case ItemFlags.BailShield:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide_Suit", false, 1f );
						EffectsManager.Instance.PlayEffect( true, "SafetyGear_Snow_Trail", BoardRB.transform, Vector3.zero, Quaternion.Euler( 250f, 0f, 0f ) );
						break;
					default:
						AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Slide", false, 1f );
						break;
				}
				SetPhysicsStateFlag( PhysicsStateFlags.Sliding, true );
			}
			else
			{
				
				switch( _activeGadgetType )
				{
				case ItemFlags.None:
				case ItemFlags.Glider:
					StartCoroutine( "SlideDelay", 0.25f );
					break;
				case ItemFlags.BailShield:
					StartCoroutine( "SlideDelay", 0.25f );
					EffectsManager.Instance.StopEffect( true, "SafetyGear_Snow_Trail", true );
					break;
				case ItemFlags.ATV:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Machine_Gun_Off", false, 1f );
					_activeGadget.PlayEffect( false );
					StartCoroutine( "SlideDelay", 0.25f );
					break;
				default:
					StartCoroutine( "SlideDelay", 0.4f );
					break;
				}
			}
		}
		else
		{
			if( !enable )
			{
				switch( _activeGadgetType )
				{
				case ItemFlags.None:
				case ItemFlags.Glider:
					StartCoroutine( "SlideDelay", 0.25f );
					break;
				case ItemFlags.BailShield:
					StartCoroutine( "SlideDelay", 0.25f );
					EffectsManager.Instance.StopEffect( true, "SafetyGear_Snow_Trail", true );
					break;
				case ItemFlags.ATV:
					AudioManager.Instance.PlayAudio( SourceType.PLAYER_ACTION, "Machine_Gun_Off", false, 1f );
					_activeGadget.PlayEffect( false );
					StartCoroutine( "SlideDelay", 0.25f );
					break;
				default:
					StartCoroutine( "SlideDelay", 0.4f );
					break;
				}
			}
		}
	}
	private IEnumerator SlideDelay( float delay )
	{
		yield return new WaitForSeconds( delay );
		SetPhysicsStateFlag( PhysicsStateFlags.Sliding, false );
	}
	/// <summary>
	/// Toggles upside-down grinding and its animation, queuing the matching SnowMobile grind loop.
	/// </summary>
	public void ActivateSwapGrind()
	{
		MessageRouter.Instance.SendMessage( new PlayerActionMessage( this, ActionType.GRIND_SWITCH, 1f ) );
		if( IsPhysicsStateFlagSet( PhysicsStateFlags.GrindingUpsideDown ) )
		{
			switch( _activeGadgetType )
			{
			case ItemFlags.SnowMobile:
				AudioManager.Instance.PlayAudioQueued( SourceType.PLAYER_STATE, "Grind_SMobile", true, 1, 0.4f, 0f, 0f, 0f, 1f );
				break;
			}
			_anim.Play_Grind( false );
			SetPhysicsStateFlag( PhysicsStateFlags.GrindingUpsideDown, false );
		}
		else
		{
			switch( _activeGadgetType )
			{
			case ItemFlags.SnowMobile:
				AudioManager.Instance.PlayAudioQueued( SourceType.PLAYER_STATE, "Grind_SMobile_Up", true, 1, 0.4f, 0f, 0f, 0f, 1f );
				break;
			}
			_anim.Play_Grind( true );
			SetPhysicsStateFlag( PhysicsStateFlags.GrindingUpsideDown, true );
		}
	}
	#endregion
}

using UnityEngine;

using Welderix.Util;

/// <summary>
/// While the rider dies the camera watches the body (the ragdoll hips, as through a bail) instead
/// of the rider, so the lava runs on past it; ResetDeath hands the camera back to the rider.
/// </summary>
public class DeathController : MonoBehaviour
{
	static DeathController _instance;
	public static DeathController Instance { get { return _instance; } }

	bool _dead;

	MessageRouter.Handler _messageHandler;

	void Awake()
	{
		_instance = this;
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<PlayerPhysics.StateChangeMessage>(OnMessage_PlayerStateChange);
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	void OnMessage_PlayerStateChange(PlayerPhysics.StateChangeMessage msg)
	{
		if (msg.NewState == PlayerPhysics.States.PhysicsState_Death)
		{
			_dead = true;
			MessageRouter.Instance.SendMessage(new PlayerCamera.CameraTargetChangeMessage(PlayerController.Instance.playerPhysics.HipsRB.transform));
		}
	}

	public void ResetDeath()
	{
		if (_dead)
		{
			_dead = false;
			MessageRouter.Instance.SendMessage(new PlayerCamera.CameraTargetChangeMessage(PlayerController.Instance.playerPhysics.transform));
		}
	}
}

using UnityEngine;

using Welderix.Util;

/// <summary>
/// Follows its target (the rider, or the rider's hips while bailing) from the side, a little ahead
/// and above, and shakes on request. A shake fades out over time; a negative shake stops it.
/// </summary>
public class PlayerCamera : MonoBehaviour
{
	#region MessageClass

	public class CameraShakeMessage : Message
	{
		public float Shake;

		public CameraShakeMessage( float shake )
		{
			Shake = shake;
		}
	}

	public class CameraTargetChangeMessage : Message
	{
		public Transform Target;

		public CameraTargetChangeMessage( Transform target )
		{
			Target = target;
		}
	}

	#endregion

	static readonly Vector3 OFFSET = new Vector3( 10f, 5f, -40f );
	const float FOLLOW_RATE = 5f;
	const float SHAKE_FADE = 1.5f;
	const float SHAKE_FREQUENCY = 40f;

	Transform _transform;
	Transform _target;
	Vector3 _position;
	float _shake;

	MessageRouter.Handler _messageHandler;

	void Awake()
	{
		_transform = transform;
		_messageHandler = new MessageRouter.Handler();
		_messageHandler.AddHandler<CameraShakeMessage>( OnMessage_CameraShake );
		_messageHandler.AddHandler<CameraTargetChangeMessage>( OnMessage_CameraTargetChange );
	}

	void Start()
	{
		_target = PlayerController.Instance.playerPhysics.transform;
		_position = _target.position + OFFSET;
		_transform.position = _position;
	}

	void OnDestroy()
	{
		_messageHandler.RemoveAll();
	}

	/// <summary>
	/// The shake is a steady wobble whose size is the shake left, so runs stay repeatable.
	/// </summary>
	void LateUpdate()
	{
		float dt = Time.deltaTime;
		_position = Vector3.Lerp( _position, _target.position + OFFSET, FOLLOW_RATE * dt );
		_shake = Mathf.Max( 0f, _shake - SHAKE_FADE * dt );
		float t = Time.time * SHAKE_FREQUENCY;
		_transform.position = _position + new Vector3( Mathf.Sin( t ), Mathf.Cos( t * 1.3f ), 0f ) * _shake;
	}

	void OnMessage_CameraShake( CameraShakeMessage msg )
	{
		_shake = msg.Shake < 0f ? 0f : Mathf.Max( _shake, msg.Shake );
	}

	void OnMessage_CameraTargetChange( CameraTargetChangeMessage msg )
	{
		_target = msg.Target;
	}
}

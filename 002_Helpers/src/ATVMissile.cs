/*
 * Drives one pooled homing missile from lock-on to impact. Activate stores the target and the
 * Dropper on the target's parent, if there is one, then restarts FireMissile. FireMissile marks
 * the target, waits a quarter second and launches from the given parent plus offset. It flies
 * straight along +x until layer 9 no longer blocks the line to the target, then homes on a
 * predicted point. On arrival it triggers the target, stops its dropper if any, and clears _active
 * so the pool may reuse it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled homing missile; _active is set as soon as Activate takes a target, so a missile still
/// locking on refuses a second one.
/// </summary>
public class ATVMissile : MonoBehaviour 
{
	const float TIME_RECALCULATE = 0.01f;
	public MeshRenderer missileMesh;
	public ParticleSystem missileVFX;
	public ParticleSystem targetVFX;
	private TriggeredObject targetObj;

	private Dropper dropper;

	private bool _active;

	public bool Activate(TriggeredObject tObj, Transform parent, Vector3 offset) {
		if (!_active) {
			dropper = (tObj.transform.parent != null)?tObj.transform.parent.GetComponent<Dropper>():null;
			targetObj = tObj;
			_active = true;
			StopAllCoroutines();
			StartCoroutine(FireMissile(parent,offset));
			return true;
		}
		return false;
	}

	IEnumerator FireMissile(Transform p, Vector3 pOffset) {
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.PLAYER_ITEM, "Missle_Lock", false);
		targetVFX.transform.position = targetObj.transform.position + new Vector3(0,1.0f,-3.0f);
		targetVFX.transform.parent = targetObj.transform;
		targetVFX.Play();
		yield return new WaitForSeconds(0.25f);

		_active = true;

		Vector3 pos = p.position + pOffset;
		transform.position = pos;
		Vector3 startPos = pos;
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.PLAYER_ITEM, "Missle_Fire", false);
		missileVFX.Clear();
		missileVFX.Play();
		missileMesh.enabled = true;
		Vector3 prevPos = startPos;
		Vector3 newTarget = Vector3.zero;
		Vector3 target = targetObj.transform.position;
		Vector3 targetSpeed = Vector3.zero;
		Vector3 targetOffset = new Vector3(0,2,0);
		Transform t = transform;

		t.rotation = Quaternion.Euler(0,0,180);
		
		// Targets under a Dropper start at a slower step of 0.5 instead of 1.5.
		float speed = dropper!=null?0.5f:1.5f;
		float timer = 0.1f;
		float distance = 0;


		bool clearTarget = false;

		// The loop ends once within about 2.24 units of the last sampled target, since 5 is a
		// squared distance.
		while(Vector3.SqrMagnitude(target - t.position) > 5) {
			float dt = Time.deltaTime;
			timer -= dt;
			if (timer <= 0) {
				distance = Vector3.Distance(t.position,target + targetOffset);

				if (!clearTarget) {
					if (!Physics.Raycast(t.position, (target +targetOffset - t.position).normalized, distance, 1<<9)) {
						clearTarget = true;
						target = targetObj.transform.position;
						prevPos = target;
						timer = TIME_RECALCULATE;
					}
				}
				else {
					target = targetObj.transform.position;
					targetSpeed = target - prevPos;
					// This is the lead aim: the target's move since the last sample, scaled by 2
					// or by half the distance when that is larger; at distance 10 the last move
					// counts five times.
					newTarget = target + targetOffset + targetSpeed * Mathf.Max (2, distance*0.5f);
					// Vector3.Angle is unsigned, so the roll around z stays between 0 and 180
					// degrees.
					t.rotation = Quaternion.Euler(new Vector3(0,0,Vector3.Angle(t.position - newTarget, Vector3.right)));
					timer = TIME_RECALCULATE;
					prevPos = target;
				}
			}
			
			if (clearTarget) {
				t.position = Vector3.MoveTowards(t.position, newTarget, speed);
			}
			else
				t.position = Vector3.MoveTowards(t.position, t.position + new Vector3(speed,0,0), speed);
			// speed is a per-frame step for MoveTowards, not scaled by time, and it grows by each
			// frame's delta, so the missile accelerates.
			speed += dt;
			
			yield return 0;
		}
		
		// New Explode thing
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.PLAYER_ITEM, "Missle_Explode", false);
		targetObj.ActivateObjectRemote();
		EffectsManager.Instance.PlayEffect(true, "ATV_Missile_Explosion", t.position);

		if (dropper!=null) {
			dropper.StopDrop();
			dropper = null;
		}

		_active = false;
		missileVFX.Stop();
		missileMesh.enabled = false;
		targetVFX.Stop();
		targetVFX.Clear();
	}
}

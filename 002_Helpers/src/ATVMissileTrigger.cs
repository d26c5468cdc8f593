/*
 * Keeps a pool of five missiles made from a prefab on Start, and fires one at targetable objects
 * that enter the trigger at least 20 units ahead on x, with chance gadgetDestroyHazardPercentage;
 * Activate switches the collider and collision detection.
 */
using UnityEngine;

public class ATVMissileTrigger : MonoBehaviour 
{
	public const int MISSILE_MAX = 5;
	public Vector3 missileOffset;
	ATVMissile[] missiles;
	void Start() {
		// Create missiles

		missiles = new ATVMissile[MISSILE_MAX];

		GameObject missile = (GameObject)Resources.Load("Prefabs/Items/Pickup/ATV_Missile", typeof (GameObject));
		for (int i =0; i < MISSILE_MAX; i ++) {
			missiles[i] = ((GameObject)GameObject.Instantiate (missile, transform.position, Quaternion.identity)).GetComponent<ATVMissile>();
			missiles[i].transform.parent = ObjectManager.Instance.transform;
		}
	}

	public void Activate(bool active) {
		collider.enabled = active;
		rigidbody.detectCollisions = active;
	}

	void OnTriggerEnter(Collider other) {
		// Check if obj is in front of ATV
		if (other.transform.position.x - transform.position.x < 20.0f) {
			return;
		}

			// Create missle and make it home in to target
			
			if (UnityEngine.Random.Range(0.0f,1.0f) < PlayerPhysics.gadgetDestroyHazardPercentage) {
				TriggeredObject obj = other.GetComponent<TriggeredObject>();
				if (obj.MissileTargetable) {
					foreach (ATVMissile m in missiles) {
						// The first idle missile takes the target; if all five are busy, nothing
						// fires.
						if (m.Activate(obj,transform,missileOffset))
							break;
					}
				}
			}
	}
}

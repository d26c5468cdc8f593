/*
 * Each late update snaps the wheel 0.7 above ground found by a short downward ray on layers 9, 14
 * and 15, or else restores its starting local position.
 */
using UnityEngine;

public class ATVWheel : MonoBehaviour 
{
	const int COLLISION_MASK_DEFAULT = 1<<9 | 1<<14 | 1<<15;
	Vector3 basePos;
	void Start() {
		basePos = transform.localPosition;
	}

	void LateUpdate() {
		RaycastHit hit;
		if (Physics.Raycast(transform.position + new Vector3 (0,0.8f,0), -Vector3.up, out hit, 1.3f, COLLISION_MASK_DEFAULT)) {
			transform.position = hit.point + new Vector3(0,0.7f,0);
		}
		else
			transform.localPosition = basePos;
	}

}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Pooled level piece; Recycle clears Active once the camera has moved 50 units past it in game
/// state.
/// </summary>
public class LevelObject : MonoBehaviour
{
		/// <summary>
	/// The active.
	/// </summary>
	public bool _active = false;
	/// <summary>
	/// The depth.
	/// </summary>
	private float _depth;
	public float Depth { get { return _depth; } set {_depth = value;}}
	
	/// <summary>
	/// Gets or sets a value indicating whether this <see cref="LevelObject"/> is active.
	/// </summary>
	/// <value><c>true</c> if active; otherwise, <c>false</c>.</value>
	public bool Active {
		get {
			return _active;
		}
		set {
			_active = value;
			// Only deactivation stops Recycle; setting true does not start it.
			if (!_active)
				StopCoroutine("Recycle");
		}
	}
	
	/// <summary>
	/// Spawn the specified pos and rot.
	/// Faster to call from generator
	/// </summary>
	/// <param name="pos">Position.</param>
	/// <param name="rot">Rot.</param>
	public virtual void Spawn(Vector3 pos, Vector3 rot) {
		// Depth replaces the given z.
		pos.z = 1.0f*_depth;
		transform.position = pos;
		transform.rotation = Quaternion.Euler(rot);
		ResetObject();
		_active = true;
		// Stops any coroutines left from an earlier use before recycling starts again.
		StopAllCoroutines();
		StartCoroutine("Recycle");
	}
	
	/// <summary>
	/// Despawn objects and return to pool.
	/// </summary>
	public virtual void Despawn(Vector3 pos) {
		StopAllCoroutines();
		transform.position = pos;
		Active = false;
	}
	
	/// <summary>
	/// Rotates/Moves/Needed to fully reset the object.
	/// </summary>
	public virtual void ResetObject() {
	}
	
	/// <summary>
	/// Recycle this instance.
	/// </summary>
	IEnumerator Recycle() {		
		// Checked once a second; pauses and menus keep the piece alive.
		while  (Camera.main.transform.position.x - transform.position.x < 50.0f 
		       || LevelManager.State != LevelManager.LevelState.GAME) {
			yield return new WaitForSeconds(1.0f);
		}
		   _active = false;
	}
}

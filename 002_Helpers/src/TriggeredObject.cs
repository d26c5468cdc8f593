using UnityEngine;

/// <summary>
/// Base for touch- and remote-triggered level objects. Start calls InitializeObject once, so
/// subclasses put their setup there.
/// </summary>
public abstract class TriggeredObject : LevelObject {
    public virtual bool MissileTargetable { get { return false; } }

    public string objectAudioID;

    void Start() {
        InitializeObject();
    }

    public virtual void InitializeObject() { }

    //Called by the player when the player collides with the level object.  Currently, this is
    //only the player character who will trigger the object.
    public virtual void ActivateObject(PlayerPhysics player, Vector3 normal) {}
    /// <summary>
    /// In Enemy and Hazard this form reports back to the player through ActivateMissileHazard.
    /// </summary>
    public virtual void ActivateObjectRemote() { }
    /// <summary>
    /// activateAll asks for a clear regardless of type. Without it, Hazard clears only SLIDE.
    /// </summary>
    public virtual void ActivateObjectRemote( PlayerPhysics player, bool activateAll ) { }
    //Called by the player when it is safe to trigger the object again.
    public virtual void DeactivateObject() {}
}

/*
 * While the player can trigger, plays a warning effect 5 units above each missile-targetable
 * object that enters this sphere. An object holding a jump Hazard gets the fiery variant.
 */
using UnityEngine;

public class PlayerWarningTrigger : MonoBehaviour
{
    private const float RADIUS_WARNING = 13.0f;

    public PlayerPhysics player;

    private void Start()
    {
        // Sets the radius in code, which overrides the value set on the collider.
        GetComponent<SphereCollider>().radius = RADIUS_WARNING;
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!player.canTrigger) return;

        TriggeredObject triggerObject = other.GetComponent<TriggeredObject>();
        if (triggerObject != null && triggerObject.MissileTargetable)
        {
            // GetComponentInChildren also finds a Hazard on the object itself. An object with no
            // Hazard still gets the normal warning.
            if (triggerObject.GetComponentInChildren<Hazard>() != null)
            {
                // Fiery (jump) hazards use their own effect, offset 2 units toward negative z instead of
                // 3 toward positive z.
                if (triggerObject.GetComponentInChildren<Hazard>().type == Hazard.HazardType.JUMP)
                {
                    EffectsManager.Instance.PlayEffect(true, "Warning_Fiery", triggerObject.transform.position + new Vector3(0.0f, 5f, -2f));
                }
                else
                {
                    EffectsManager.Instance.PlayEffect(true, "Warning", triggerObject.transform.position + new Vector3(0.0f, 5f, 3f));
                }
            }
            else
            {
                EffectsManager.Instance.PlayEffect(true, "Warning", triggerObject.transform.position + new Vector3(0.0f, 5f, 3f));
            }
        }            
    }
}

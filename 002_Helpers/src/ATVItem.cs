/*
 * Gadget whose attach enables both wheel ground-followers and arms the missile trigger only when
 * the hazard-destroy chance is above zero; detach disables the wheels and always disarms the
 * trigger.
 */
using UnityEngine;

public class ATVItem : GadgetItem
{
	public ATVMissileTrigger missileTrigger;
	public GameObject FrontWheel;
	public GameObject RearWheel;
	
	public override void ItemAttach()
	{
		base.ItemAttach ();
		FrontWheel.GetComponent<ATVWheel>().enabled = true;
		RearWheel.GetComponent<ATVWheel>().enabled = true;
		if (PlayerPhysics.gadgetDestroyHazardPercentage > 0.0f)
			missileTrigger.Activate(true);
	}
	
	public override void ItemDetatch ()
	{
		base.ItemDetatch ();
		FrontWheel.GetComponent<ATVWheel>().enabled = false;
		RearWheel.GetComponent<ATVWheel>().enabled = false;
		missileTrigger.Activate(false);
	}
}

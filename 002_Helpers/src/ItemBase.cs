/*
 * A triggered object with no behavior beyond the base class defaults.
 */
using UnityEngine;

public class ItemBase : TriggeredObject {

    public ItemBase() {

    }
}

/*
 * Points the referenced atlas at the main UI atlas loaded from Resources and clears the global SD
 * flag.
 */
using UnityEngine;

public class AtlasSwapper : MonoBehaviour
{
    public UIAtlas atlasRef;

    public void SwapAtlases()
    {
        atlasRef.replacement = (Resources.Load("Prefabs/UI/Atlases/Atlas_UIMain", typeof(UIAtlas)) as UIAtlas).gameObject.GetComponent<UIAtlas>();
        UIManager.AtlasSD = false;
    }
}

/*
 * Builds and shows the in-app purchase store. On launch it sizes the backdrop and subscribes to
 * IAP.InitializeIAP. When IAP is available, it turns each expected SKU into a sorted StoreItem
 * list and instantiates one StoreObject per item in the grid; an empty list shows reload controls
 * instead. Reload asks IAP to reinitialize and shows a spinner until the InitializeIAP event
 * rebuilds the store. DisplayStore remembers the UI states to return to on exit and scrolls the
 * grid to an item of the requested cost type.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class PanelStore : _PanelBase
{
    public UIScrollView storeScroll;
    public UIGrid storeGrid;

    public GameObject loadingObjs;
    public GameObject reloadObjs;

    public ParticleSystem purchaseVFX;

    public UISprite spriteBackground;

    private List<StoreItem> STORE_ITEMS = new List<StoreItem>();

    private List<StoreObject> storeObjects;

    private UIManager.MenuState _lastMenuState;
    private UIManager.HUDState _lastHUDState;
    public UIManager.MenuState LastMenuState
    {
        get { return _lastMenuState; }
    }
    public UIManager.HUDState LastHUDState
    {
        get { return _lastHUDState; }
    }

    public override void InitializePanel()
    {
        // Oversized by 10 units in each direction so the backdrop and its resized collider span
        // the full relative screen size.
        spriteBackground.width = (int)UIManager.RelativeSize.x + 10;
        spriteBackground.height = (int)UIManager.RelativeSize.y + 10;
        spriteBackground.ResizeCollider();

        // Each reinitialization rebuilds the list and objects and hides the spinner; OnDestroy
        // removes this handler.
        IAP.InitializeIAP += ReinitStore;

        if (IAP.IAPAvailable)
        {
            InitStoreList();
        }

        // Runs even when IAP is unavailable, so an empty list brings up the reload controls.
        InitStoreObjects();
    }

    public override void PrepareDisablePanel(bool instant)
    {
        StopAllCoroutines();
    }


    private void ReinitStore()
    {
        InitStoreList();
        InitStoreObjects();
        ShowLoading(false);
    }

    private void InitStoreList()
    {
        List<StoreItem> newStoreList = new List<StoreItem>();
        IAP.Data dat = null;
        StoreItem tempStoreItem = null;

        string[] productIDlist = IAP.expectedSKUs;

        // SKUs with no IAP data are skipped.
        for (int i = 0; i < productIDlist.Length; ++i)
        {
            dat = IAP.GetIAPDataForID(productIDlist[i]);
            if (dat != null)
            {
                float psngrs = 0f;

                // Price is parsed from CallToAction ("$0.99") past its dollar sign; if parsing fails it stays 0.
                float.TryParse(dat.CallToAction.TrimStart('$'), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out psngrs);

                tempStoreItem = new StoreItem(new Cost(Cost.CostType.RealMoney, psngrs), dat.Amount, null, dat.ProductID);

                newStoreList.Add(tempStoreItem);
            }
        }

        if (newStoreList.Count > 0)
        {
            // Orders by granted cost type, then by ascending price; e.g. two items of the same
            // type at 4.99 and 0.99 list the 0.99 item first.
            newStoreList.Sort((x, y) =>
            {
                int comp = x.Grant.CType.CompareTo(y.Grant.CType);
                if (comp != 0)
                    return comp;
                else
                    return x.Price.Amount.CompareTo(y.Price.Amount);
            });

            STORE_ITEMS = null;
            // The stored list is replaced only when at least one product was found; otherwise the
            // previous list stays.
            STORE_ITEMS = newStoreList;

        }
        else
        {
            Debug.Log("FAILED TO INIT STORE!!!");
        }
    }

    private void InitStoreObjects()
    {
        if (STORE_ITEMS.Count < 1)
        {
            reloadObjs.SetActive(true);
            // Alpha 0 hides the scroll view while the reload controls are shown.
            storeScroll.GetComponent<UIPanel>().alpha = 0f;
        }
        else
        {
            reloadObjs.SetActive(false);

            GameObject storeObject = (GameObject)(Resources.Load("Prefabs/UI/Store/StoreObject", typeof(GameObject)));
            storeObjects = new List<StoreObject>(STORE_ITEMS.Count);

            GameObject goX;
            StoreObject soX = null;

            for (int i = 0; i < STORE_ITEMS.Count; ++i)
            {
                goX = NGUITools.AddChild(storeGrid.gameObject, storeObject);

                // Pads the index to two digits so name order matches index order up to 99: item 3
                // becomes 03_StoreObject and item 12 becomes 12_StoreObject.
                if (i < 10) { goX.name = "0" + i.ToString() + "_StoreObject"; } else { goX.name = i.ToString() + "_StoreObject"; }

                soX = goX.GetComponent<StoreObject>();
                soX.SetupPurchase(STORE_ITEMS[i], this);

                storeObjects.Add(soX);
            }

            storeGrid.Reposition();

            storeScroll.GetComponent<UIPanel>().alpha = 1f;
        }
    }

    public void DisplayStore(Cost.CostType itemType, UIManager.HUDState hudState, UIManager.MenuState menuState)
    {
        _lastHUDState = hudState;
        _lastMenuState = menuState;

        // Started by name, as in OnPopup_CurrencyHard; PrepareDisablePanel stops it along with the
        // other coroutines.
        StartCoroutine("ShowItem", itemType);
    }

    /// <summary>
    /// Centers the scroll view on a store object whose grant has the given cost type. It picks the
    /// second match when there are several and the first otherwise; with no match, nothing moves.
    /// </summary>
    private IEnumerator ShowItem(Cost.CostType itemType)
    {
        // Waits one frame before reading positions.
        yield return 0;

        List<StoreObject> objs = null;

        if (storeObjects != null)
        {
            objs = storeObjects.FindAll(delegate(StoreObject x)
            {
                return x.Data.Grant.CType == itemType;
            });
        }

        if (objs != null && objs.Count > 0)
        {
            int targetObj = (objs.Count > 1) ? 1 : 0;

            UIPanel dragPanel = storeScroll.panel;
            Transform target = objs[targetObj].transform;

            Transform panelTrans = dragPanel.cachedTransform;
            UIScrollView mDrag = storeScroll;

            Vector3[] corners = dragPanel.worldCorners;
            Vector3 panelCenter = (corners[2] + corners[0]) * 0.5f;

            Vector3 cp = panelTrans.InverseTransformPoint(target.position);
            Vector3 cc = panelTrans.InverseTransformPoint(panelCenter);
            // Gives the target's offset from the panel center in panel space; e.g. a target at x
            // 300 and a center at x 50 give 250, so the panel springs 250 to the left and the
            // target lands in the center.
            Vector3 localOffset = cp - cc;

            // Axes the scroll view can't move along are zeroed, so the spring only moves in
            // allowed directions.
            if (!mDrag.canMoveHorizontally) localOffset.x = 0f;
            if (!mDrag.canMoveVertically) localOffset.y = 0f;
            localOffset.z = 0f;

            float springStrength = 8f;

            SpringPanel.Begin(dragPanel.cachedGameObject, panelTrans.localPosition - localOffset, springStrength);
        }
    }

    private void ShowLoading(bool loading)
    {
        if (loading)
        {
            loadingObjs.SetActive(true);
            StartCoroutine("LoadingRotate");
        }
        else
        {
            loadingObjs.SetActive(false);
            StopCoroutine("LoadingRotate");
        }
    }

    private IEnumerator LoadingRotate()
    {
        Transform t = loadingObjs.transform;
        // Rotates 180 degrees per second around z, scaled by frame time; the loop runs until
        // StopCoroutine or StopAllCoroutines ends it.
        Vector3 rotAngle = new Vector3(0, 0, 180.0f);

        while (true)
        {
            t.Rotate(rotAngle * Time.deltaTime);
            yield return 0;
        }
    }

    public void PlayPurchaseVFX(Vector3 pos)
    {
        purchaseVFX.transform.position = pos;
        purchaseVFX.Play();
    }

    public void OnPopup_CurrencyHard(bool accept)
    {
        if (accept)
            StartCoroutine("ShowItem", Cost.CostType.CurrencyHard);
    }

    private void OnButton_Reload()
    {
        reloadObjs.SetActive(false);
        // The spinner stays up until IAP raises InitializeIAP and ReinitStore hides it.
        ShowLoading(true);

        IAP.ReinitIAP();
    }

    private void OnButton_Exit()
    {
        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Back");

        // Returns to the state that DisplayStore saved for the current UI mode; other modes do
        // nothing.
        switch (UIManager.Instance.State)
        {
            case UIManager.UIState.MENU:
                UIManager.Instance.AttemptMenuTransition(_lastMenuState);
                break;
            case UIManager.UIState.GAME:
                UIManager.Instance.AttemptHUDTransition(_lastHUDState);
                break;
        }
    }

    private void OnDestroy()
    {
        IAP.InitializeIAP -= ReinitStore;
    }


}

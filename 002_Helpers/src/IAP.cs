/*
 * Wraps Google Play in-app billing for a fixed list of consumable products. InitIAP attaches
 * handlers to the billing manager's events and starts the billing service. Once billing is
 * confirmed, inventory is queried, leftover owned purchases are consumed and the product catalog
 * is rebuilt. A purchase runs PurchaseIAP, then purchase success, then consumption, and the reward
 * is granted and saved only when consumption succeeds. currentPurchaseID and _bIAPReinit are
 * shared by the handlers to track the purchase in flight and whether a reconnect indicator must be
 * hidden.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public static class IAP
{
	/// <summary>
	/// Display data for one store product, built from the store's sku info in OnSuccess_QueryIAP,
	/// where CallToAction receives the store's price string and Tier the product's 1-based position
	/// in the query result.
	/// </summary>
	public class Data
	{
		public string 	Title;
		public string 	Description;
		public string 	CallToAction;
		
		public string 	SaleText;
		
		public string	ProductID;
		public int		Tier;
		
		public Cost		Amount;
		
		public Data(string title, string description, string callToAction, string productID, int tier, Cost amount, string saleText = null)
		{
			this.Title 			= title;
			this.Description 	= description;
			this.CallToAction 	= callToAction;
			
			this.SaleText 		= saleText;
			
			this.ProductID 		= productID;
			this.Tier			= tier;
			
			this.Amount			= amount;
		}
	}
	
	/// <summary>
	/// Raised after each successful inventory query, once the catalog has been rebuilt; it is
	/// skipped when no listener is attached.
	/// </summary>
	public static Action InitializeIAP;

		
	static Dictionary<string, int> jj = null;
	/// <summary>
	/// Product whose purchase is in flight; it is kept out of auto-consumption and cleared when the
	/// purchase fails or consumption succeeds or fails.
	/// </summary>
	static string currentPurchaseID = null;
	

	/// <summary>
	/// Products requested from the store on every inventory query; each one has a reward case in
	/// GetItemAmount.
	/// </summary>
	public static string[] expectedSKUs = 
	{ 
		"com.renlemex.snowfall.revive1", 
		"com.renlemex.snowfall.revive2", 
		"com.renlemex.snowfall.revive3",
		"com.renlemex.snowfall.diamond1",
		"com.renlemex.snowfall.diamond2",
		"com.renlemex.snowfall.diamond3",
	};
	
	/// <summary>
	/// Set by ReinitIAP so that whichever outcome arrives (billing unsupported, query failure or
	/// query success) hides the connecting indicator and resets the flag.
	/// </summary>
	static bool _bIAPReinit;
	static bool _bIAPAvailable = false;
	static Dictionary<string, Data> _currentIAPData = null;

	/// <summary>
	/// True only after billing was reported supported and at least one inventory query has built
	/// the catalog.
	/// </summary>
	public static bool 		IAPAvailable { get { return _bIAPAvailable && _currentIAPData != null; } }
	
	/// <summary>
	/// Returns null for an unknown ID or before the first successful query.
	/// </summary>
	public static Data GetIAPDataForID(string productID) {
		return ((_currentIAPData != null && _currentIAPData.ContainsKey(productID)) ? _currentIAPData[productID] : null);
	}
	
	/// <summary>
	/// Maps a product to the reward it grants, e.g. the second diamond SKU yields 6000 soft
	/// currency. An unlisted ID is logged and returns null.
	/// </summary>
	static Cost GetItemAmount(string productID) {
		Cost cost = null;
		
		switch(productID) {
		case "com.renlemex.snowfall.revive1" :	cost = new Cost(Cost.CostType.Energy, 10);	break;
		case "com.renlemex.snowfall.revive2" :	cost = new Cost(Cost.CostType.Energy, 25);	break;
		case "com.renlemex.snowfall.revive3" :	cost = new Cost(Cost.CostType.Energy, 45);	break;
		case "com.renlemex.snowfall.diamond1" :	cost = new Cost(Cost.CostType.CurrencySoft, 2500);	break;
		case "com.renlemex.snowfall.diamond2" :	cost = new Cost(Cost.CostType.CurrencySoft, 6000);	break;
		case "com.renlemex.snowfall.diamond3" :	cost = new Cost(Cost.CostType.CurrencySoft, 15000);	break;
		default :
			Debug.Log("Unexpected sku: " + productID + " in GetItemAmount call");
			break;
		}

		return cost;
	}
	
	/// <summary>
	/// Handlers are attached before init because the init result arrives only through the billing
	/// supported and not supported events. Calling this twice without ShutdownIAP adds each handler
	/// twice, so each event would run its handler twice.
	/// </summary>
	public static void InitIAP()
	{				
		GoogleIABManager.billingNotSupportedEvent += OnBillingNotSupported;
		GoogleIABManager.billingSupportedEvent += OnBillingSupported;
		GoogleIABManager.queryInventorySucceededEvent += OnSuccess_QueryIAP;
		GoogleIABManager.queryInventoryFailedEvent += OnFailure_QueryIAP;
		GoogleIABManager.purchaseFailedEvent += OnFailure_PurchaseIAP;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += OnAwaitingVerification_PurchaseIAP;
		GoogleIABManager.purchaseSucceededEvent += OnSuccess_PurchaseIAP;
		GoogleIABManager.consumePurchaseFailedEvent += OnFailure_ConsumePurchase;
		GoogleIABManager.consumePurchaseSucceededEvent += OnSuccess_ConsumePurchase;
		
		// Enable logging
		GoogleIAB.enableLogging( Debug.isDebugBuild );
		
		// Initialize GoogleIAB with base64 encoded public key
		GoogleIAB.init( "YOUR_GOOGLE_PLAY_PUBLIC_KEY" );
	}
	
	/// <summary>
	/// Reuses the handlers attached by InitIAP; it subscribes nothing itself.
	/// </summary>
	public static void ReinitIAP()
	{
		_bIAPReinit = true;
		UIManager.Instance.ShowConnecting(true, "ConnectPurchase");
		
		GoogleIAB.init( "YOUR_GOOGLE_PLAY_PUBLIC_KEY" );
	}
	
	/// <summary>
	/// Detaches every handler and marks billing unavailable; the last catalog is kept but
	/// IAPAvailable reports false.
	/// </summary>
	public static void ShutdownIAP()
	{
		GoogleIABManager.billingNotSupportedEvent -= OnBillingNotSupported;
		GoogleIABManager.billingSupportedEvent -= OnBillingSupported;
		GoogleIABManager.queryInventorySucceededEvent -= OnSuccess_QueryIAP;
		GoogleIABManager.queryInventoryFailedEvent -= OnFailure_QueryIAP;
		GoogleIABManager.purchaseFailedEvent -= OnFailure_PurchaseIAP;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent -= OnAwaitingVerification_PurchaseIAP;
		GoogleIABManager.purchaseSucceededEvent -= OnSuccess_PurchaseIAP;
		GoogleIABManager.consumePurchaseFailedEvent -= OnFailure_ConsumePurchase;
		GoogleIABManager.consumePurchaseSucceededEvent -= OnSuccess_ConsumePurchase;
		
		_bIAPAvailable = false;
	}
	
	/// <summary>
	/// Only products present in the catalog from the last query can be bought; the ID is recorded
	/// so a concurrent inventory query will not consume it.
	/// </summary>
	public static void PurchaseIAP(string productID)
	{
		if (_currentIAPData.ContainsKey(productID))
		{
			UIManager.Instance.ShowConnecting(true, string.Empty);
			currentPurchaseID = productID;
			GoogleIAB.purchaseProduct(productID);
		}
		else
		{
			Debug.LogError("Product not available to purchase: " + productID);
		}
	}
	
	
	
	static void OnBillingNotSupported(string error)
	{
		Debug.LogError("GoogleIAB not supported, error: " + error);
		_bIAPAvailable = false;
		if (_bIAPReinit)
		{
			_bIAPReinit = false;
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}
	
	/// <summary>
	/// Inventory is queried only after billing support is confirmed.
	/// </summary>
	static void OnBillingSupported()
	{
		Debug.Log("GoogleIAB supported!");
		_bIAPAvailable = true;
		GoogleIAB.queryInventory(expectedSKUs);
	}
	
	static void OnSuccess_QueryIAP(List<GooglePurchase> history, List<GoogleSkuInfo> skus)
	{
		Debug.Log( "GooglePurchase List Count: " + history.Count + ", GoogleSkuInfo List Count: " + skus.Count );
		
		// Every owned purchase except the one in flight is consumed, and each successful
		// consumption grants its reward through OnSuccess_ConsumePurchase.
		List<string> productsToConsume = new List<string>( );
		for( int i = 0, icount = history.Count; i < icount; i++ ) {
			Debug.Log( "GooglePurchase " + (i + 1) + "/n" + history[i].ToString( ) );
			if (string.IsNullOrEmpty(currentPurchaseID) || currentPurchaseID != history[i].productId) {
				productsToConsume.Add (history[i].productId);
				Debug.Log("Adding " + history[i].productId + " to consume list");
			} else {
				Debug.Log ("This is currently being purchased, don't queue for auto-consumption.");
			}
		}
		
		if (productsToConsume.Count > 0) {
			Debug.Log ("Consuming " + productsToConsume.Count + " products!");
			GoogleIAB.consumeProducts (productsToConsume.ToArray ());
		}
		
		// The catalog is rebuilt from scratch so products missing from this query disappear.
		if (_currentIAPData == null)
		{
			_currentIAPData = new Dictionary<string, Data>();
		}
		else
		{
			_currentIAPData.Clear();
		}
		
		for( int i = 0, icount = skus.Count; i < skus.Count; i++ ) {
			Debug.Log( "GoogleSkuInfo " + i + "/n" + skus[i].ToString( ) );
			
			// Tier is the index plus one, so the third sku returned gets tier 3. The amount is
			// null for a product GetItemAmount does not list.
			Data cur = new Data(skus[i].title, skus[i].description, skus[i].price, skus[i].productId, (i+1), GetItemAmount(skus[i].productId));
			_currentIAPData.Add(skus[i].productId, cur);
		}
		
		if (InitializeIAP != null)
		{
			InitializeIAP();
		}
		
		if (_bIAPReinit)
		{
			_bIAPReinit = false;
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}
	
	static void OnFailure_QueryIAP( string error )
	{
		Debug.LogError( "GoogleIAB query inventory failed, error: " + error );
		if (_bIAPReinit)
		{
			_bIAPReinit = false;
			UIManager.Instance.ShowConnecting(false, string.Empty);
		}
	}
	
	static void OnFailure_PurchaseIAP (string error) {
		Debug.LogError ("GoogleIAB Purchase Failed, error: " + error);
		UIManager.Instance.ShowConnecting(false, string.Empty);
		currentPurchaseID = null;
	}

	/// <summary>
	/// No reward is granted here; the product is consumed first and granting happens on consume
	/// success.
	/// </summary>
	static void OnSuccess_PurchaseIAP(GooglePurchase gp)
	{
		Debug.Log ("GoogleIAB Purchase Succeeded!  GooglePurchase: " + gp.ToString ());
		GoogleIAB.consumeProduct(gp.productId);
	}
	
	static void OnAwaitingVerification_PurchaseIAP(string str1, string str2)
	{
		Debug.LogWarning ("OnAwaitingVerification PurchaseIAP...\n" + str1 + "\n" + str2);
	}

	static void OnFailure_ConsumePurchase( string error )
	{
		Debug.LogError( "GoogleIAB Consume Purchase Failed, error: " + error );
		currentPurchaseID = null;
	}
	
	/// <summary>
	/// The reward is looked up from the consumed product rather than currentPurchaseID, so
	/// purchases consumed from history are granted too. The grant is saved locally before the UI is
	/// refreshed.
	/// </summary>
	static void OnSuccess_ConsumePurchase( GooglePurchase gp )
	{
		Debug.Log ("GoogleIAB Consume Purchase Succeeded!  GooglePurchase: " + gp.ToString() );
		
		Cost item = GetItemAmount(gp.productId);
		GameManager.SaveData.Grant(item);
		GameManager.SaveData.SaveLocal();

		UIManager.Instance.ShowConnecting(false, string.Empty);
		UIManager.Instance.UpdateCurrency();
		UIManager.Instance.UpdateEnergy();
		AnalyticsManager.RecordEvent(true, "Store Purchase",
			new string[] {
				"Item", gp.productId, 
			});	
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Purchase", false, 1.0f);
		currentPurchaseID = null;
	}
}

// Stand-in for the Google Play in-app billing plugin (GoogleIAB, GoogleIABManager, GooglePurchase, GoogleSkuInfo):
// a local billing service whose catalogue is billing_catalogue.json; purchases are refused unless a test sets TestPays.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;

public class GoogleSkuInfo
{
	public string productId { get; set; }
	public string title { get; set; }
	public string description { get; set; }
	public string price { get; set; }

	public override string ToString()
	{
		return "GoogleSkuInfo: " + productId + ", " + title + ", " + description + ", " + price;
	}
}

public class GooglePurchase
{
	public string productId;

	public override string ToString()
	{
		return "GooglePurchase: " + productId;
	}
}

#pragma warning disable CS0067 // the stand-in never raises the failure events it declares
public static class GoogleIABManager
{
	public static event Action billingSupportedEvent;
	public static event Action<string> billingNotSupportedEvent;
	public static event Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
	public static event Action<string> queryInventoryFailedEvent;
	public static event Action<string, string> purchaseCompleteAwaitingVerificationEvent;
	public static event Action<GooglePurchase> purchaseSucceededEvent;
	public static event Action<string> purchaseFailedEvent;
	public static event Action<GooglePurchase> consumePurchaseSucceededEvent;
	public static event Action<string> consumePurchaseFailedEvent;

	internal static void BillingSupported() { billingSupportedEvent?.Invoke(); }
	internal static void QueryInventorySucceeded(List<GooglePurchase> owned, List<GoogleSkuInfo> skus) { queryInventorySucceededEvent?.Invoke(owned, skus); }
	internal static void PurchaseSucceeded(GooglePurchase purchase) { purchaseSucceededEvent?.Invoke(purchase); }
	internal static void PurchaseFailed(string error) { purchaseFailedEvent?.Invoke(error); }
	internal static void ConsumePurchaseSucceeded(GooglePurchase purchase) { consumePurchaseSucceededEvent?.Invoke(purchase); }
	internal static void ConsumePurchaseFailed(string error) { consumePurchaseFailedEvent?.Invoke(error); }
}

public static class GoogleIAB
{
	/// <summary>Only a test sets this: purchases are paid instead of refused.</summary>
	public static bool TestPays = false;

	private static bool _logging;
	private static List<GoogleSkuInfo> _catalogue;
	private static readonly Dictionary<string, GooglePurchase> _owned = new Dictionary<string, GooglePurchase>();

	public static void enableLogging(bool shouldEnable)
	{
		_logging = shouldEnable;
	}

	/// <summary>
	/// publicKey is ignored in this stub and no billing service is contacted, so billing is
	/// reported supported every time, unlike the plugin, which binds to Google Play's billing
	/// service and can report it unsupported.
	/// </summary>
	public static void init(string publicKey)
	{
		_catalogue = JsonSerializer.Deserialize<List<GoogleSkuInfo>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "billing_catalogue.json")));
		GoogleIABManager.BillingSupported();
	}

	public static void queryInventory(string[] skus)
	{
		GoogleIABManager.QueryInventorySucceeded(new List<GooglePurchase>(_owned.Values), _catalogue.FindAll(s => Array.IndexOf(skus, s.productId) >= 0));
	}

	public static void purchaseProduct(string sku)
	{
		if (_logging)
		{
			Debug.Log("GoogleIAB purchaseProduct: " + sku + (TestPays ? " (paid)" : " (unpaid)"));
		}
		// The purchase result event fires before this call returns, whereas the plugin reports a
		// purchase through these events later, after Google Play's purchase flow.
		if (!TestPays)
		{
			GoogleIABManager.PurchaseFailed("Purchase refused: unpaid");
			return;
		}
		GooglePurchase purchase = new GooglePurchase { productId = sku };
		_owned[sku] = purchase;
		GoogleIABManager.PurchaseSucceeded(purchase);
	}

	public static void consumeProduct(string sku)
	{
		GooglePurchase purchase;
		if (_owned.Remove(sku, out purchase))
		{
			GoogleIABManager.ConsumePurchaseSucceeded(purchase);
		}
		else
		{
			GoogleIABManager.ConsumePurchaseFailed("Item not owned: " + sku);
		}
	}

	public static void consumeProducts(string[] skus)
	{
		foreach (string sku in skus)
		{
			consumeProduct(sku);
		}
	}
}

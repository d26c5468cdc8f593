/*
 * Defines a store offer and the card that shows and sells it. StoreItem pairs what an offer costs
 * with what it grants, plus optional ids. SetupPurchase maps these to sprites, colors and text and
 * keeps the item and the store panel. Pressing the card shows a connecting indicator and, for
 * real-money prices only, starts a store purchase by product id. BeginPurchase instead pays an
 * in-game price through the save data: success grants the item, saves, refreshes the currency
 * displays and plays effects, while failure shows an error popup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using MenuStore = PanelStore;

public class StoreItem {
	private Cost _price;
	private Cost _grant;
	
	public int? PriceID;
	public string ProductID;
	public string SKU;
	public string IconName;
	
	public StoreItem(Cost price, Cost grant, int? priceID = null, string productID = "", string sku = "", string iconName = "") {
		_price = price;
		_grant = grant;
		PriceID = priceID;
		ProductID = productID;
		SKU = sku;
		
		// With no icon name, the product id also serves as the icon key for GetStoreSprite.
		if(string.IsNullOrEmpty(iconName)) {
			IconName = productID;
		}
		else {
			IconName = iconName;
		}
	}

	public Cost Price {
		get {
			return _price;
		}
	}
	
	public Cost Grant {
		get {
			return _grant;
		}
	}
	
	public override string ToString ()
	{
		return string.Format ("[StoreItem: Price={0}, Grant={1}]", Price, Grant);
	}
}

public class StoreObject : MonoBehaviour {
	private StoreItem _data;
	
	public enum PurchaseType {
		CURRENCY_1 = 0,
		CURRENCY_2,
		CURRENCY_3,
	};
	
	public UISprite spriteItem;
	public UISprite spriteItemBox;
	public UISprite spriteCost;
	public UISprite spriteBackground;
	public UILabel labelCost;
	public UILabel labelDescription;
	public UIDragScrollView dragScrollView;

	private MenuStore _store;
	
	public StoreItem Data { get { return _data; } set { _data = value; } }
	
	/// <summary>
	/// Several keys map to one sprite for each size. An unknown key logs a warning and falls back
	/// to the small diamonds sprite instead of failing.
	/// </summary>
	public string GetStoreSprite(string iconName) 
	{
		switch (iconName) 
		{
		case "StoreCurrencySoft1":
		case "com.welderix.snowpoc.diamond1":
		case "com.renlemex.snowfall.diamond1":
			return "UI_PopUp_Buy_S_Diamonds";
		case "StoreCurrencySoft2":
		case "com.welderix.snowpoc.diamond2":
		case "com.renlemex.snowfall.diamond2":
			return "UI_PopUp_Buy_M_Diamonds";
		case "StoreCurrencySoft3":
		case "com.welderix.snowpoc.diamond3":
		case "com.renlemex.snowfall.diamond3":
			return "UI_PopUp_Buy_L_Diamonds";
		case "StoreEnergy1":
		case "com.welderix.snowpoc.revive1":
		case "com.renlemex.snowfall.revive1":
			return "UI_PopUp_Buy_S_Energy";
		case "StoreEnergy2":
		case "com.welderix.snowpoc.revive2":
		case "com.renlemex.snowfall.revive2":
			return "UI_PopUp_Buy_M_Energy";
		case "StoreEnergy3":
		case "com.welderix.snowpoc.revive3":
		case "com.renlemex.snowfall.revive3":
			return "UI_PopUp_Buy_L_Energy";
		case "StoreCurrencyHard1":
		case "DiamondiumSmall":
			return "UI_PopUp_Buy_S_Diamondium";
		case "StoreCurrencyHard2":
		case "DiamondiumMedium":
			return "UI_PopUp_Buy_M_Diamondium";
		case "StoreCurrencyHard3":
		case "DiamondiumLarge":
			return "UI_PopUp_Buy_L_Diamondium";
		case "StoreCurrencyHard4":
		case "DiamondiumExtraLarge":
			return "UI_PopUp_Buy_XL_Diamondium";
		default:
			Debug.LogWarning("Icon not found for iconName: " + iconName);
			return "UI_PopUp_Buy_S_Diamonds";
		}
	}
	
	public static string GetPriceSprite(Cost.CostType type) {
		switch(type) {
			case Cost.CostType.Energy:
				return "UI_Energy_Symbol";
			case Cost.CostType.CurrencySoft:
				return "UI_PopUp_Buy_S_Diamonds";
			case Cost.CostType.CurrencyHard:
				return "UI_Diamondium";
		}
		// RealMoney and any other type not listed get an empty name, which SetupPurchase takes as
		// the cue to hide the cost icon.
		return string.Empty;
	}
	
	public Color GetItemColor(Cost.CostType type) {
		switch(type) {
			case Cost.CostType.Energy:
				return new Color(0.996f, 0.302f, 0.279f, 1f);
			case Cost.CostType.CurrencySoft:
				return new Color(0.569f, 0.923f, 0.996f, 1f);
			case Cost.CostType.CurrencyHard:
				return new Color(0.603f, 0.855f, 0.55f, 1f);
		}
		return Color.white;
	}
	
	public string GetItemBox(Cost.CostType type) {
		switch(type) {
			case Cost.CostType.Energy:
				return "UI_Store_Icon_Energy";
			case Cost.CostType.CurrencySoft:
				return "UI_Store_Icon_Diamonds";
			case Cost.CostType.CurrencyHard:
				return "UI_Store_Icon_Diamondium";
		}
		return string.Empty;
	}

	public string GetStoreCost(Cost.CostType type, float amt) {

		switch(type) 
		{
		case  Cost.CostType.RealMoney:
			// Real money shows as dollars with two decimals and group separators: 4.99 gives $4.99
			// and 1234.5 gives $1,234.50. Negative amounts appear in parentheses, and zero gives
			// an empty string.
			return string.Format("{0:$#,##0.00;($#,##0.00);''}", amt);
		default:
			// Other types drop the fraction, so 12.9 shows as 12.
			return ((int)amt).ToString();
		}
	}
	
	public void SetupPurchase(StoreItem item, PanelStore store) 
	{
		spriteItem.spriteName = GetStoreSprite(item.IconName);
		spriteItem.MakePixelPerfect();
			
		//correct for losing the "half-size"
		if(UIManager.AtlasSD) {
			// Doubles after MakePixelPerfect, which resets the scale, so repeated setups do not
			// add up.
			spriteItem.cachedTransform.localScale = spriteItem.cachedTransform.localScale * 2.0f;
		}
		
		string spriteName = GetPriceSprite(item.Price.CType);
		if(spriteName != string.Empty) {
			spriteCost.spriteName = spriteName;
			spriteCost.MakePixelPerfect();
		}
		else {
			spriteCost.enabled = false;
			// With no cost icon, the label moves to (-5, 9) on its own.
			labelCost.cachedTransform.localPosition = new Vector3(-5f, 9f, 0f);
		}
		
		spriteItemBox.spriteName = GetItemBox(item.Grant.CType);
		spriteBackground.color = GetItemColor(item.Grant.CType);
		
		labelCost.text = GetStoreCost(item.Price.CType, item.Price.Amount);
		// The localization key is Store plus the grant type's name, for example StoreEnergy, and
		// the amount uses group separators, so 1500 shows as 1,500.
		labelDescription.text = string.Format("{0:n0}", item.Grant.Amount) + " " + Localization.Get("Store" + item.Grant.CType.ToString());
	
		// Drags on this card scroll the store list.
		dragScrollView.scrollView = store.storeScroll;
		_store = store;
		_data = item;
	}
		
	void OnButton_Purchase() {
		UIManager.Instance.ShowConnecting(true, string.Empty);
		
		StartCoroutine ("BeginIAPTransaction");
	}

	public IEnumerator BeginIAPTransaction ()
	{		
		// Only real-money prices start a store purchase here; other price types do nothing in this
		// coroutine.
		if (_data.Price.CType == Cost.CostType.RealMoney)
		{
			IAP.PurchaseIAP(_data.ProductID);
		}

		yield break;
	}
	
	public IEnumerator BeginPurchase() {

		// While bTransaction is set, or when no item has been set up, only a warning is logged and
		// nothing is charged.
		if(!GameManager.SaveData.bTransaction) {
			if(_data != null) {
				// Waits until AttemptPurchase finishes; its callback gets whether the price was
				// paid.
				yield return StartCoroutine(GameManager.SaveData.AttemptPurchase(_data.Price, success => {
						if (success)
							StartCoroutine(SuccessfulPurchase());
						else {
							// The popup's action is wired to the store panel's hard-currency
							// handler.
							UIManager.Instance.ShowPopup(PanelPopup.PopupType.CURRENCY, "PopupStoreErrorTitle", "PopupStoreErrorInfo", _store.OnPopup_CurrencyHard);
							AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Button_Back",false,1);
							UIManager.Instance.ShowConnecting(false, string.Empty);
						}
					}));
			}
			else {
				Debug.LogWarning("Cannot begin purchase, data is null");
			}
			
		}
		else {
			Debug.LogWarning("Cannot begin purchase, transaction already occuring...");
		}
	}
	
	private IEnumerator SuccessfulPurchase()
	{
		// The grant is applied before SaveLocal so the saved state includes it, and the currency
		// and energy displays are refreshed afterwards.
		GameManager.SaveData.Grant(_data.Grant);
		GameManager.SaveData.SaveLocal();

		UIManager.Instance.UpdateCurrency();
		UIManager.Instance.UpdateEnergy();
		
		AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE,"Purchase",false,1);
		// The purchase effect plays at the cost label's world position.
		_store.PlayPurchaseVFX(labelCost.cachedTransform.position);
		
		UIManager.Instance.ShowConnecting(false, string.Empty);
		
		yield break;
	}
	

} 

using System;
using System.Collections.Generic;

/// <summary>
/// An amount of one currency. The order of CostType is the store's sort order.
/// </summary>
public class Cost
{
	public enum CostType
	{
		CurrencySoft,
		CurrencyHard,
		Energy,
		RealMoney
	}

	public CostType CType { get; private set; }
	public float Amount { get; private set; }

	public Cost(CostType type, float amount)
	{
		CType = type;
		Amount = amount;
	}

	/// <summary>
	/// Reads { "Type": "CurrencyHard", "Amount": 300 }.
	/// </summary>
	public static Cost Deserialize(Dictionary<string, object> data)
	{
		return new Cost((CostType)Enum.Parse(typeof(CostType), Convert.ToString(data["Type"])), Convert.ToSingle(data["Amount"]));
	}
}

// Stand-in for the Flurry analytics plugin (FlurryAndroid): logs each session start and event, and keeps the events.
using System.Collections.Generic;
using UnityEngine;

public static class FlurryAndroid
{
	/// <summary>Each logged event as "NAME {k=v,...}", in order.</summary>
	public static readonly List<string> Events = new List<string>();

	public static void onStartSession(string apiKey, bool initializeInAppPurchase, bool enableTestAds)
	{
		Debug.Log("Flurry session started");
	}

	public static void logEvent(string eventName, Dictionary<string, string> parameters, bool isTimed)
	{
		string text = eventName;
		if (parameters != null)
		{
			List<string> pairs = new List<string>();
			foreach (KeyValuePair<string, string> pair in parameters)
			{
				pairs.Add(pair.Key + "=" + pair.Value);
			}
			text += " {" + string.Join(",", pairs) + "}";
		}
		Events.Add(text);
		Debug.Log("Flurry event: " + text);
	}
}

// Stand-in for the Etcetera plugin's rate prompt (EtceteraAndroid.askForReview): logs the prompt it is asked to show.
using UnityEngine;

public static class EtceteraAndroid
{
	public static void askForReview(int launchesUntilPrompt, int hoursUntilFirstPrompt, int hoursBetweenPrompts, string title, string message, bool isAmazonAppStore)
	{
		Debug.Log("Rate prompt: " + title + " - " + message);
	}
}

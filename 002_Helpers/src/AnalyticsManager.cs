/*
 * Sends analytics events to Flurry through its Android wrapper, keeping all state in static
 * members. Initialize starts the session with the Android key. RecordEvent turns alternating keys
 * and values into a parameter dictionary, then either logs the event at once or appends it to a
 * shared queue. FlushAllEvents later logs the queued events in recording order and empties the
 * queue.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;

public class AnalyticsManager
{
    #region Properties

    private static string FLURRY_IOS = "YOUR_FLURRY_IOS_API_KEY";
    private static string FLURRY_AND = "YOUR_FLURRY_ANDROID_API_KEY";
    private static string FLURRY_AMZ = "YOUR_FLURRY_AMAZON_API_KEY";

    /// <summary>
    /// Events recorded with sendNow false, each pairing a name with its parameter dictionary, which
    /// may be null.
    /// </summary>
    private static List<KeyValuePair<string, Dictionary<string, string>>> events = new List<KeyValuePair<string, Dictionary<string, string>>>();
    #endregion

    #region Public Static Methods

    /// <summary>
    /// Gets the score threshold to be used in analytics
    /// </summary>
    /// <param name="score">Score.</param>
    public static string GetScoreThreshold(int score)
    {
        // Each bucket includes its lower bound and excludes its upper one, so 25000 gives "25,000
        // - 50,000"; a negative score lands in the first bucket.
        if (score < 10000)
            return "0 - 10,000";
        else if (score < 25000)
            return "10,000 - 25,000";
        else if (score < 50000)
            return "25,000 - 50,000";
        else if (score < 75000)
            return "50,000 - 75,000";
        else if (score < 100000)
            return "75,000 - 100,000";
        else if (score < 150000)
            return "100,000 - 150,000";
        else if (score < 200000)
            return "150,000 - 200,000";
        else if (score < 300000)
            return "200,000 - 300,000";
        else if (score < 400000)
            return "300,000 - 400,000";
        else if (score < 500000)
            return "400,000 - 500,000";
        else if (score < 750000)
            return "500,000 - 750,000";
        else if (score < 1000000)
            return "750,000 - 1,000,000";
        else
            return "1,000,000+";
    }

    /// <summary>
    /// Initialize this instance.
    /// </summary>
    public static void Initialize()
    {
        //Record the session start
        FlurryAndroid.onStartSession(FLURRY_AND, false, false);

        Debug.Log("Flurry Initialized!");
    }

    /// <summary>
    /// Records the Event
    /// </summary>
    /// <param name="sendNow">Whether to send the event immediately or queue it.</param>
    /// <param name="eventName">The Event Name.</param>
    /// <param name="evt">Evt The Parameter key and value pairs.</param>
    public static void RecordEvent(bool sendNow, string eventName, params string[] evt) 
    {
        StringBuilder msg = new StringBuilder();
        msg.Append(eventName + ": ");
        for(int x = 0; x < evt.Length; x++)
        {
            msg.Append(evt[x] + ", ");
        }

        //Create a Dictionary of Parameters
        Dictionary<string, string> param = null;
        // Arguments are read as key, value, key, value. For example, ("world", "2", "level", "5")
        // gives {world: 2, level: 5}. An odd or zero count leaves param null, so the event carries
        // no parameters. A repeated key makes Dictionary.Add throw, so the event is neither logged
        // nor queued.
        if(evt.Length > 0 && evt.Length % 2 == 0)
        {
            param = new Dictionary<string, string>();
            for(int x = 0; x < evt.Length; x += 2)
            {
                if(x + 1 < evt.Length)
                    param.Add(evt[x], evt[x + 1]);
            }
        }

        if(sendNow)
        {
            FlurryAndroid.logEvent(eventName, param, false);
        }
        else
        {
            KeyValuePair<string, Dictionary<string, string>> newEvent = new KeyValuePair<string, Dictionary<string, string>>(eventName, param);
            events.Add(newEvent);
        }
    }

    public static void FlushAllEvents()
    {
        if(events.Count > 0)
        {
            Debug.Log("Flushing Events (" + events.Count + ")...");
            foreach(KeyValuePair<string, Dictionary<string, string>> evt in events)
            {
                Debug.Log("Flushing EventName: " + evt.Key + " ...");
                FlurryAndroid.logEvent(evt.Key, evt.Value, false);
            }
            // A fresh empty list replaces the sent one, so each queued event is logged once; an
            // empty queue is skipped without logging.
            events = null;
            events = new List<KeyValuePair<string, Dictionary<string, string>>>();
        }
    }


    /// <summary>
    /// Prints the out dictionary for Debug Events.
    /// </summary>
    /// <returns>The out dictionary.</returns>
    /// <param name="dict">Dictionary of the Event Params.</param>
    public static string PrintOutDictionary(Dictionary<string, string> dict)
    {
        // Produces one "PARAM: key, VALUE: value" line per entry, or an empty string for an empty
        // dictionary; a null one, as RecordEvent stores for parameterless events, makes the
        // foreach throw.
        string print = string.Empty;
        foreach(KeyValuePair<string, string> pairs in dict)
        {
            print += "PARAM: " + pairs.Key + ", VALUE: " + pairs.Value + "\n";
        }
        return print;
    }
    #endregion
}

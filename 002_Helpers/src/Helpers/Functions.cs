/*
 * Static helpers for game code: showing a review prompt, logging, dumping dictionaries to text,
 * playing a full-screen movie as a coroutine, and picking random or weighted values through
 * RoboRandom. Random picks are repeatable when RoboRandom has been initialized or useSeed is set.
 * WeightedObject wraps any object with a weight for Choose. The priority queue serves its largest
 * priority first and keeps insertion order among values of equal priority.
 */
using UnityEngine;
using Welderix.Util;
using Debug = UnityEngine.Debug;

namespace Helpers
{
	public class Functions
	{
		public Functions ()
		{
		}
		
		public static void ShowRateMe()
		{
			EtceteraAndroid.askForReview(2, 2, 48, Localization.Get("RateUsTitle"), Localization.Get("RateUsMessage"), false);
		}
		
		// logs a message tagged with the current time.
		public static void LogMessage(string message)
		{
			Welderix.Util.Debug.Log("(logMessage " + Time.time + ") - " + message, Welderix.Util.Debug.Channel.All);
		}
		
		/// <summary>
		/// Builds one line per entry. A value whose type is exactly Dictionary&lt;string,
		/// object&gt; is printed and then followed by its own entries, indented three more spaces
		/// per level, so two levels of nesting indent by 3 and then 6.
		/// </summary>
		public static string PrintOutDictionary(System.Collections.Generic.Dictionary<string, object> dict, int spaces=0)
		{
			string space = string.Empty;
			string toReturn = string.Empty;
			for(int i = 0; i < spaces; i++)
			{
				space += " ";
			}
			
			foreach(System.Collections.Generic.KeyValuePair<string, object> item in dict)
			{
				if(item.Value != null)
				{
					toReturn += space + "KEY: " + item.Key + ", VALUE: " + item.Value + "\n";
					if(item.Value.GetType() == typeof(System.Collections.Generic.Dictionary<string, object>))
					{
						toReturn += PrintOutDictionary((System.Collections.Generic.Dictionary<string, object>)item.Value, spaces+3);
					}
				}
				else
				{
					// Prints a marker so a null value shows up instead of appearing blank.
					toReturn += space + "KEY: " + item.Key + ", VALUE: (NULL)\n";
				}
			}
			
			return toReturn;
		}
		
		public static string PrintOutDictionary(System.Collections.Generic.Dictionary<string, string> dict)
		{
			string toReturn = string.Empty;
			
			foreach(System.Collections.Generic.KeyValuePair<string, string> item in dict)
			{
				toReturn += "KEY: " + item.Key + ", VALUE: " + item.Value + "\n";
			}
			
			return toReturn;
		}
		
		/// <summary>
		/// Runs as a coroutine, so nothing happens until it is started with StartCoroutine. The log
		/// shows the streaming-assets path, while the bare file name is what is passed to the
		/// player.
		/// </summary>
		public static System.Collections.IEnumerator PlayMovie(string fileName)
		{
			string dPath=fileName;

			Debug.Log("Attempting to play movie: "+System.IO.Path.Combine(Application.streamingAssetsPath, dPath));
           	Handheld.PlayFullScreenMovie(dPath, Color.black, FullScreenMovieControlMode.CancelOnInput, FullScreenMovieScalingMode.AspectFit);
            // Waits until the end of the frame before starting the blank clip, which is shown in
            // Hidden mode with no user controls.
            yield return new WaitForEndOfFrame();
           
           	//In case we stop playback before the movie play so that it doesn't complete, we need to play a blank movie.
			//Otherwise it will crash.
			//(If we end the game during video playback it will crash.)
			dPath = "Blank_Video.mp4";
			Handheld.PlayFullScreenMovie(dPath, Color.black, FullScreenMovieControlMode.Hidden, FullScreenMovieScalingMode.AspectFit);
		}
		
		/// <summary>
		/// Returns every value of enum T, sorted by underlying value; GetValues throws if T is not
		/// an enum.
		/// </summary>
		public static System.Collections.Generic.List<T> GetEnumList<T>()
		{
			System.Array arr = System.Enum.GetValues(typeof(T));
			return new System.Collections.Generic.List<T>((T[])arr);
		}
		
		/// <summary>
		/// The int Range excludes its upper bound, so indexes 0 through Length-1 are equally
		/// likely.
		/// </summary>
		public static T GetRandomEnum<T>()
		{
			System.Array arr = System.Enum.GetValues(typeof(T));
			return (T)arr.GetValue(RoboRandom.Range(0, arr.Length));
		}
		
		/// <summary>
		/// Draws num distinct values without replacement by removing each pick from the working
		/// list, so the result never holds duplicates. If num is larger than the number of values
		/// available, an empty list is returned.
		/// </summary>
		public static System.Collections.Generic.List<T> GetRandomEnums<T>(int num, System.Collections.Generic.List<T> ignore=null)
		{
			System.Array arr = System.Enum.GetValues(typeof(T));
			System.Collections.Generic.List<T> randomEnums = new System.Collections.Generic.List<T>();
			
			if(ignore != null)
			{
				// The number available is all values minus the ignored ones; for an enum of 5
				// values ignoring 2, up to 3 can be drawn.
				if(num <= arr.Length - ignore.Count)
				{
					System.Collections.Generic.List<T> enumList = new System.Collections.Generic.List<T>((T[])arr);
					
					foreach(T item in ignore)
					{
						enumList.Remove(item);
					}
					
					for(int i = 0; i < num; ++i)
					{
						int index = RoboRandom.Range(0, enumList.Count);
						randomEnums.Add(enumList[index]);
						enumList.RemoveAt(index);
					}
				}
			}
			else
			{
				if(num <= arr.Length)
				{
					System.Collections.Generic.List<T> enumList = new System.Collections.Generic.List<T>((T[])arr);
					
					for(int i = 0; i < num; ++i)
					{
						int index = RoboRandom.Range(0, enumList.Count);
						randomEnums.Add(enumList[index]);
						enumList.RemoveAt(index);
					}
				}
				else
				{
					Debug.Log("Error trying to get random enums.  Specified length is greater than the number of enums.");	
				}
			}
			
			return randomEnums;
		}
		
		/// <summary>
		/// Picks an item with probability equal to its Weight divided by the total weight, and
		/// returns default(T) for an empty list.
		/// </summary>
		public static T Choose<T>(System.Collections.Generic.List<T> list, bool useSeed) where T : IWeighted
		{
			if(list.Count == 0)
			{
				return default(T);
			}
			
			int totalWeight = 0;
			foreach(T item in list)
			{
				totalWeight += item.Weight;
			}
			
			int index = RoboRandom.Next(totalWeight, useSeed);
			// Example with weights 2 and 3: the total is 5, so index falls between 0 and 4.
			// Because the running sum starts at -1, the first item covers indexes 0–1 and the
			// second covers 2–4.
			int comparisonWeight = -1;
			foreach(T item in list)
			{
				comparisonWeight += item.Weight;
				
				if(comparisonWeight >= index)
				{
					return item;
				}
			}
			
			// Reached only if no running sum reaches the index, and falls back to the first item.
			return list[0];
		}
	}
	
	/// <summary>
	/// Pairs any object with an integer weight so it can be passed to Choose.
	/// </summary>
	public class WeightedObject : IWeighted
	{
		public object obj;
		public int Weight {get; set;}
		
		public WeightedObject(object obj, int weight)
		{
			this.obj = obj;
			this.Weight = weight;
		}
	}
	
	public class PriorityQueue<TValue> : PriorityQueue<TValue, int>
	{
		// dummy class to make priority electivlely optional
	}

	/// <summary>
	/// Values are grouped into a FIFO queue per priority inside a sorted dictionary. Count is kept
	/// separately as the total number of values across all queues.
	/// </summary>
	public class PriorityQueue<TValue, TPriority> where TPriority : System.IComparable
	{
		System.Collections.Generic.SortedDictionary<TPriority, System.Collections.Generic.Queue<TValue>> dict = new System.Collections.Generic.SortedDictionary<TPriority, System.Collections.Generic.Queue<TValue>>();
		public int Count {get; private set;}
		public bool Empty { get { return Count == 0; } }
		
		public void Enqueue(TValue val) {
			// Without a priority, the value is stored under default(TPriority), which is 0 for
			// int.
			Enqueue(val, default(TPriority)); }
		public void Enqueue(TValue val, TPriority pri) {
			Count++;
			if (!dict.ContainsKey(pri)) dict[pri] = new System.Collections.Generic.Queue<TValue>();
			dict[pri].Enqueue(val);
		}
		/// <summary>
		/// Walks the sorted keys and keeps the last one, so the largest priority is served first,
		/// and within that priority the oldest value leaves first. The key is removed when its
		/// queue is about to empty, but pair still holds the queue, so the final Dequeue still
		/// works.
		/// </summary>
		public TValue Dequeue() {
			Count--; 
			var pair = new System.Collections.Generic.KeyValuePair<TPriority, System.Collections.Generic.Queue<TValue>>();
			int x = dict.Count;
			foreach (var p in dict) {
				if (--x == 0) pair = p; 
			}
			if (pair.Value.Count == 1) dict.Remove(pair.Key);
			return pair.Value.Dequeue();
		}
		/// <summary>
		/// Uses the same lookup as Dequeue but leaves the value and Count unchanged.
		/// </summary>
		public TValue Peek() {
			var pair = new System.Collections.Generic.KeyValuePair<TPriority, System.Collections.Generic.Queue<TValue>>();
			int x = dict.Count;
			foreach (var p in dict) {
				if (--x == 0) pair = p; 
			}	
			return pair.Value.Peek();
		}
	}
}

/*
 * Wraps a System.Random built from a stored seed so random results can be replayed; each call can
 * choose between that generator and UnityEngine.Random.
 */
using System;
using UnityEngine;

public static class RoboRandom
{
	private static int _startSeed;
	private static System.Random _random;
	
	public static void Initialize(int newSeed)
	{		
		_startSeed = newSeed;
		RoboRandom.Reset();
	}
	
	public static void Reset()
	{
		Debug.Log("SEED: " + _startSeed);
		// Recreating the generator from the same start seed restarts the identical sequence.
		_random = new System.Random(_startSeed);
	}
	
	public static int Next(int num, bool useSeed=true)
	{
		return useSeed ? _random.Next(num) : UnityEngine.Random.Range (0, num);
	}
	
	public static int Range(int v1, int v2)
	{
		// Reversed bounds are swapped, so Range(5, 2) acts like Range(2, 5); the upper bound is
		// excluded either way.
		if(v2 < v1)
		{
			int t = v2;
			v2 = v1;
			v1 = t;
		}
		if(_random != null)
		{
			return _random.Next(v1, v2);
		}
		else
		{
			Debug.LogWarning("RoboRandom Not Initialized, using UnityRandom");
			return UnityEngine.Random.Range(v1, v2);
		}
	}
	
	public static float Range(float v1, float v2)
	{
		return (float)(v1 + ( (v2 - v1) * _random.NextDouble() ));
	}

	/// <summary>
	/// Picks numSamples distinct indexes below maxNum. Counting down, index i-1 is kept with chance
	/// remaining/i and written from the end of the array, so results come out ascending. For 2
	/// samples out of 5, index 4 is kept with chance 2/5.
	/// </summary>
	public static int[] SampleRemove(int maxNum, int numSamples, bool useSeed) {
		int [] result = new int[numSamples];
		int sampleIndex = numSamples;
		for (int i = maxNum; i > 0; i--) {
			float prob = ((float)sampleIndex) / ((float)i); 
			float roll = useSeed ? (float)_random.NextDouble() : UnityEngine.Random.value;
			if (roll < prob) {
				result[--sampleIndex] = i-1;
			}
			if (sampleIndex == 0) break;
		}
		if (sampleIndex != 0)
			result[0] = 0;
		return result;
	}

	public static void Shuffle (int [] ints, bool useSeed=true)
	{
		int temp;

		for (int i= 0; i < ints.Length; ++i)
		{
			temp = ints [i];
			// Swapping only with this index or a later one gives every order the same chance.
			int randomIndex = useSeed ? Range(i, ints.Length) : UnityEngine.Random.Range (i, ints.Length);
			ints[i] = ints[randomIndex];
			ints[randomIndex] = temp;
		}
	}
}

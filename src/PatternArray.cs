/*
 * Builds per-frame on/off sequences for a stimulus at a given frequency, with one entry per frame
 * over duration seconds.
 */
using UnityEngine;
using System;

public class PatternArray {
	public PatternArray ()
	{
	}
	
	public int[] getPatternArray(int hz, int duration, int fps)
	{
		int addTo = fps * duration;
		int[] arrayPattern = new int[addTo];
		
		if (hz == 0) {
			return arrayPattern;
		}
		
		// Integer division, so hz 7 at 60 fps steps every 8 frames; hz above fps steps every
		// frame.
		int timeToSkip = Math.Max(1, fps / hz);
		
		for (int i = 0; i < addTo; i += timeToSkip)
		{
			// With hz 10 at 60 fps the step is 6, so frames 0, 6, …, 54 are set, which gives ten
			// 1s among 60 entries; all other entries stay 0.
			arrayPattern[i] =  1;
		}
		
		return arrayPattern;
	}
	
	public int[] getPatternArrayYuTe(double frequency, int duration, double fps, bool usePrecisePi)
	{
		double PI;
		
		if (usePrecisePi)
			PI = 3.1415927410125732; //single-precision value of pi
		else
			PI = 3.14;
			
		int arraySize = (int) (fps * duration);
		double[] sineArray = new double[arraySize];
		int[] transformArray = new int[arraySize];

		if (frequency == 0)
			return transformArray;

		// j runs one ahead of i, so entry i holds the sign of sin(2π·f·(i+1)/fps), which is 1, -1
		// or 0.
		for (int i = 0, j = 1; i < sineArray.Length; i++, j++)
		{
			sineArray[i] =  2 * PI * frequency * (j/ fps);
			transformArray[i] = System.Math.Sign(Math.Sin(sineArray[i]));
		}

		return transformArray;
	}
}

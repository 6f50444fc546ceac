/*
 * Static frame-sequence builders. GetPatternArray sets every (fps/hz)-th frame to 1. The two
 * GetPatternArraySineWave overloads differ only in whether duration is an int or a double, and
 * each gives every frame the sign of a sine at the given frequency.
 */
using System;
using UnityEngine;

public static class PatternArrayGenerator
{
	public static int[] GetPatternArray(int hz, int duration, int fps)
	{
		int addTo = fps * duration;
		int[] arrayPattern = new int[addTo];

	    if (hz == 0)
	        return arrayPattern;

	    // Integer division: the step is rounded down, and when hz exceeds fps the step is 1, so
	    // every frame is marked.
	    int timeToSkip = Math.Max(1, fps / hz);

		for (int i = 0; i < addTo; i += timeToSkip)
		{
			arrayPattern[i] = 1;
		}
		
		return arrayPattern;
	}
	
	public static int[] GetPatternArraySineWave(double frequency, int duration, double fps, bool usePrecisePi)
	{
		double PI;
		
		if (usePrecisePi) {
			PI = 3.1415927410125732; //single-precision value of pi
		} else {
			PI = 3.14;
		}
			
		// The cast truncates toward zero, and a frequency of zero returns that many zeros before
		// the loop runs.
		int arraySize = (int) (fps * duration);
		double[] sineArray = new double[arraySize];
		int[] transformArray = new int[arraySize];

		if (frequency == 0)
			return transformArray;

		for (int i = 0, j = 1; i < sineArray.Length; i++, j++)
		{
			// The choice of pi matters at zero crossings. With frequency 15 at 60 fps, entry 1 has
			// a phase of PI. The single-precision value lies slightly above π, so its sine is
			// negative and gives -1, while 3.14 gives 1.
			sineArray[i] =  2 * PI * frequency * (j/ fps);
			transformArray[i] = Math.Sign(Math.Sin(sineArray[i]));
		}

		return transformArray;
	}

    public static int[] GetPatternArraySineWave(double frequency, double duration, double fps, bool usePrecisePi)
    {
        double PI;

        if (usePrecisePi)
        {
            PI = 3.1415927410125732; //single-precision value of pi
        }
        else
        {
            PI = 3.14;
        }

        // A double duration allows fractions, so 0.5 s at 60 fps gives 30 entries.
        int arraySize = (int)(fps * duration);
        double[] sineArray = new double[arraySize];
        int[] transformArray = new int[arraySize];

        if (frequency == 0)
            return transformArray;

        for (int i = 0, j = 1; i < sineArray.Length; i++, j++)
        {
            sineArray[i] = 2 * PI * frequency * (j / fps);
            transformArray[i] = Math.Sign(Math.Sin(sineArray[i]));
        }

        return transformArray;
    }
}

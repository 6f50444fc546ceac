/*
 * Shuffles a list in place using a cryptographic random source. From the end downward, each
 * position is swapped with a uniformly chosen position at or before it.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

public static class Randomizer
{
	/// <summary>
	/// Fisher-Yates shuffle in place; four random bytes per step.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
    {
	    using RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();
	    int n = list.Count;
	    while (n > 1)
	    {
	        byte[] box = new byte[4];
	        do provider.GetBytes(box);
	        while (!(BitConverter.ToUInt32(box, 0) < n * (UInt32.MaxValue / n)));
	        int k = (int)(BitConverter.ToUInt32(box, 0) % n);
	        n--;
	        T value = list[k];
	        list[k] = list[n];
	        list[n] = value;
	    }
	}
}

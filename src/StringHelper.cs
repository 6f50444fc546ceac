/*
 * Parses comma-separated strings into int arrays, float arrays or jagged float arrays.
 */
using System.Globalization;
using UnityEngine;

public class StringHelper : MonoBehaviour {

    public static int[] decodeArrayToInt(string str)
    {
        string[] tokens = str.Split(',');
        print("token len: " + tokens.Length);
        // The last token is dropped, so input must end with a comma: "1,2,3," gives [1,2,3],
        // "1,2,3" gives [1,2], and an empty string gives an empty array.
        int[] strToInt = new int[tokens.Length - 1];


        for (int i = 0; i < tokens.Length - 1; i++)
        {
            strToInt[i] = int.Parse(tokens[i].Trim());
        }

        return strToInt;
    }

    /// <summary>
    /// Same trailing-comma rule as decodeArrayToInt; values are read with a dot for the decimal
    /// point, whatever the device's culture.
    /// </summary>
    public static float[] decodeArrayToFloat(string str)
    {
        string[] tokens = str.Split(',');
        float [] strToFloat = new float [tokens.Length-1];
		
		
		for (int i = 0; i < tokens.Length-1; i++)
		{
		    strToFloat[i] = float.Parse(tokens[i].Trim(), CultureInfo.InvariantCulture);
		}
		
		return strToFloat;
    }

	public static float[][] decodeTwoDimensionalArray(int[] firstDimensionLength ,string str)
	{
	    string[] tokens = str.Split(',');
		int index = 0;
		float[][] strToFloat = new float[firstDimensionLength.Length][];
     	
		
		for (int i = 0; i < firstDimensionLength.Length; i++)
		{
		    // Row i takes the next firstDimensionLength[i] tokens in order, so lengths [2,1] with
		    // "1,2,3" give [[1,2],[3]]. Extra tokens are ignored, and too few throw an
		    // IndexOutOfRangeException.
		    strToFloat[i] = new float[firstDimensionLength[i]];
			for (int j = 0; j < firstDimensionLength[i]; j++)
			{
				// Unlike decodeArrayToFloat, this float.Parse uses the current culture.
				strToFloat[i][j] = float.Parse(tokens[index++]);
			}
		}
		
		return strToFloat;
	}

}

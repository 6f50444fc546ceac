using System.Collections.Generic;
using UnityEngine;

public class GarrinixSequenceReader {
	
	public static List<Dictionary<string, object>> ParseFrameSequence(string sequenceCsvFilePath) {
		List<Dictionary<string, object>> garrinixSeqData = CSVReader.Read(sequenceCsvFilePath);
		for (int i = 0; i < garrinixSeqData.Count; i++) {
			// Every row must have "ft", "fs" and "chip_seq" keys, or this log line throws.
			Debug.Log("ft " + garrinixSeqData[i]["ft"] + " fs " + garrinixSeqData[i]["fs"] + " chip_seq " + garrinixSeqData[i]["chip_seq"]);
		}

		return garrinixSeqData;
	}

	/// <summary>
	/// Parses the sequence data, find the frequency in data, convert the sequence and return the sequence in the array form
	/// </summary>
	public static int[] GetFrameSequence(float frequency, List<Dictionary<string, object>> garrinixSeqData) {
		for(int i=0; i<garrinixSeqData.Count; i++) {
			// The cell must be a string. Matching uses exact float equality after a
			// current-culture parse.
			if (float.Parse((string)(garrinixSeqData[i]["ft"])) == frequency) { //only find frequency
				Debug.Log("Sequence for ft = " + frequency + " found!");
				string s = (string)garrinixSeqData[i]["chip_seq"];

				//parse foreach char into a number
				char[] chars = s.ToCharArray();
				int[] result = new int[chars.Length];
				for(int j=0; j<chars.Length; j++) {
					// Each character must be a single digit. For example, "0110" gives {0, 1, 1,
					// 0}.
					result[j] = int.Parse(chars[j] + string.Empty);
				}

				return result; //achieved the frequency in dataset!
			}
		}

		Debug.Log("Sequence for ft = " + frequency + " NOT FOUND!");
		// A miss returns a one-element {0} array, not null.
		return new int[1];
	}

	/// <summary>
	/// Parses the sequence data, find the frequency in data and return the length of its sequence
	/// </summary>
	public static int GetFrameSequenceLength(float frequency, List<Dictionary<string, object>> garrinixSeqData) {
        for(int i=0; i<garrinixSeqData.Count; i++) {
            if (float.Parse((string)(garrinixSeqData[i]["ft"])) == frequency) { //only find frequency
                Debug.Log("Sequence length for ft = " + frequency + " found!");
                string s = (string)garrinixSeqData[i]["seq_length"];
                return int.Parse(s);
            }
        }

        Debug.Log("Sequence length for ft = " + frequency + " NOT FOUND!");
        // -1 marks a missing frequency. GetLongestSequenceLength ignores it.
        return -1;
	}

	public static int GetLongestSequenceLength(float[] frequencies, List<Dictionary<string, object>> garrinixSeqData) {
		int longestSeqLength = 0;
		int currSeqLength = 0;

		for (int i = 0; i < frequencies.Length; i++) {
			currSeqLength = GarrinixSequenceReader.GetFrameSequenceLength (frequencies[i], garrinixSeqData);
			
			if (currSeqLength > 0 && longestSeqLength < currSeqLength)
				longestSeqLength = currSeqLength;
		}

		// The result is 0 when no frequency is found or the array is empty.
		return longestSeqLength;
	}
}

/*
 * Writes stimulus sequences through a FileWriter opened on one path. Each WriteSequence call
 * writes a frequency label and then the values joined by commas, and CloseFile closes the writer.
 */
using UnityEngine;
using System.Linq;

public class PatternArrayFileWriter {
	
	private FileWriter writer;
	
	public PatternArrayFileWriter(string outputFilePath)
	{
		writer = new FileWriter();
		writer.Init(outputFilePath);
	}
	
	public void WriteSequence(double frequency, int[] sequences)
	{
		string[] sequencesStr = new string[sequences.Length];
		
		for (int i = 0; i < sequences.Length; i++)
		{
			sequencesStr[i] = sequences[i] + string.Empty;
		}

		writer.Write (frequency + "Hz:");
		writer.Write(string.Join(",", sequencesStr));
	}
	
	public void CloseFile()
	{
		writer.Close();
	}
}

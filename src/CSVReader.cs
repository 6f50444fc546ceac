using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Reads a CSV TextAsset from Resources: the first line names the columns, and each further
/// non-empty line becomes a row of column name to value, the values kept as strings.
/// </summary>
public class CSVReader
{
    public static List<Dictionary<string, object>> Read(string file)
    {
        List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();
        TextAsset data = Resources.Load<TextAsset>(file);
        string[] lines = data.text.Split('\n');
        string[] header = lines[0].Trim().Split(',');

        for (int i = 1; i < lines.Length; i++)
        {
            string line = lines[i].Trim();
            if (line.Length == 0)
            {
                continue;
            }

            string[] values = line.Split(',');
            Dictionary<string, object> row = new Dictionary<string, object>();
            for (int j = 0; j < header.Length; j++)
            {
                row[header[j]] = values[j];
            }
            rows.Add(row);
        }

        return rows;
    }
}

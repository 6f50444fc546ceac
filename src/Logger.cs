using UnityEngine;

/// <summary>
/// Writes a message to the log.
/// </summary>
public class Logger
{
    public static void Print(string message)
    {
        Debug.Log(message);
    }
}

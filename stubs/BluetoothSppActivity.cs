// Stand-in for the Android activity that holds the Bluetooth SPP link to the paired phone. The
// player hands it each line of standard input that is not a key line; a message is
// "<command> <param> <param> ..." split on spaces, and the latest one waits until ClearData.
using System;
using System.Linq;

public class BluetoothSppActivity
{
    private string command = string.Empty;
    private string[] param = new string[0];

    /// <summary>A newer message replaces the one waiting.</summary>
    public void Receive(string message)
    {
        string[] words = message.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        command = words[0];
        param = words.Skip(1).ToArray();
    }

    public bool InitBluetoothSppServer()
    {
        return true;
    }

    public bool HasData()
    {
        return command.Length > 0;
    }

    public string GetVisualStimuliCommand()
    {
        return command;
    }

    public string[] GetVisualStimuliParam()
    {
        return param;
    }

    public void ClearData()
    {
        command = string.Empty;
        param = new string[0];
    }

    public void SendStartStimuliResponse(bool result)
    {
        Console.WriteLine("start_stimuli_response " + result.ToString().ToLowerInvariant());
    }

    public void SendStopStimuliResponse(bool result)
    {
        Console.WriteLine("stop_stimuli_response " + result.ToString().ToLowerInvariant());
    }
}

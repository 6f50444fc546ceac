using System.IO;
using UnityEngine;

/// <summary>
/// Wraps one StreamWriter; Init must be called before Write, and Close must be called once.
/// </summary>
public class FileWriter : MonoBehaviour
{
    private StreamWriter writer;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void Init(string filepath)
    {
        // Creates or overwrites the file.
        writer = new StreamWriter(filepath);
    }

    public void Write(string content)
    {
        writer.WriteLine(content);
    }

    public void Close()
    {
        writer.Close();
    }
}

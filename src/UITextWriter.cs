using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows log text in a child UI Text found at Start.
/// </summary>
public class UITextWriter : MonoBehaviour
{
    private Text mText;

    // Use this for initialization
    void Start()
    {
        mText = gameObject.GetComponentInChildren<Text>();
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void SetText(string text)
    {
        mText.text = text;
    }

    public void AppendText(string text)
    {
        // Each append starts on a new line, so the text begins with an empty line after ClearText.
        mText.text += ("\n" + text);
    }

    public void ClearText()
    {
        mText.text = string.Empty;
    }
}

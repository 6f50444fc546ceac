// Stand-in for Unity's UI components (UnityEngine.UI.Graphic, Image, Text): only the members that
// src/ uses. A Text's text is written as "screen: text" when it changes.
using System;

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public class Image : Graphic
    {
        public float fillAmount = 1;
    }

    public class Text : Graphic
    {
        private string shown = string.Empty;

        public string text
        {
            get { return shown; }
            set
            {
                if (value != shown)
                {
                    Console.WriteLine("screen: " + value);
                }
                shown = value;
            }
        }
    }
}

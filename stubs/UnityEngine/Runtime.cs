// Stand-in for Unity's runtime services (Debug, Time, Application, Screen, Input, KeyCode, GUI,
// Resources, Sprite, TextAsset, Renderer, SpriteRenderer) and for the Android bridge
// (AndroidJavaObject, AndroidJavaClass): only the members that src/ uses.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>Writes to standard output.</summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.WriteLine(exception);
        }
    }

    public static class Time
    {
        public static float deltaTime;
    }

    public static class Application
    {
        /// <summary>-1 when unset; the player then paces frames at 60 a second.</summary>
        public static int targetFrameRate = -1;

        public static string persistentDataPath
        {
            get { return Directory.GetCurrentDirectory(); }
        }

        public static string dataPath
        {
            get { return AppContext.BaseDirectory; }
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width = 1920;
        public static int height = 1080;
        public static int sleepTimeout;
    }

    public enum KeyCode
    {
        Space, Return, LeftArrow, RightArrow, UpArrow, DownArrow, LeftShift, LeftControl, F1, F2, F12,
        Alpha1, Alpha2, Alpha3, Alpha4, Alpha5,
        Joystick1Button0, Joystick1Button1, Joystick1Button4, Joystick1Button5, Joystick1Button6,
        Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button12,
        Joystick1Button14
    }

    /// <summary>The keys pressed for a frame are held and down for that frame alone.</summary>
    public static class Input
    {
        private static readonly HashSet<KeyCode> pressed = new HashSet<KeyCode>();

        public static void Press(KeyCode key)
        {
            pressed.Add(key);
        }

        internal static void Release()
        {
            pressed.Clear();
        }

        public static bool GetKey(KeyCode key)
        {
            return pressed.Contains(key);
        }

        /// <summary>A digit names its Alpha key.</summary>
        public static bool GetKey(string name)
        {
            return GetKey(Enum.Parse<KeyCode>(char.IsDigit(name[0]) ? "Alpha" + name : name));
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return pressed.Contains(key);
        }
    }

    public enum TextAnchor
    {
        UpperLeft
    }

    public class GUIStyleState
    {
        public Color textColor;
    }

    public class GUIStyle
    {
        public TextAnchor alignment;
        public int fontSize;
        public GUIStyleState normal = new GUIStyleState();
    }

    /// <summary>The screen: a label's text is written as "screen: text" when it changes.</summary>
    public static class GUI
    {
        internal static object owner;
        private static readonly Dictionary<object, string> shown = new Dictionary<object, string>();

        public static void Label(Rect position, string text, GUIStyle style)
        {
            shown.TryGetValue(owner, out string before);
            if (before != text)
            {
                shown[owner] = text;
                Console.WriteLine("screen: " + text);
            }
        }
    }

    public class Sprite : Object
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    /// <summary>Loads from the Resources folder beside the program; null when absent.</summary>
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            if (typeof(T) == typeof(Sprite) && File.Exists(file + ".png"))
            {
                return (T)(Object)new Sprite { name = path };
            }
            foreach (string extension in new[] { ".csv", ".txt" })
            {
                if (typeof(T) == typeof(TextAsset) && File.Exists(file + extension))
                {
                    return (T)(Object)new TextAsset { name = path, text = File.ReadAllText(file + extension) };
                }
            }
            return null;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public int sortingOrder;
    }

    /// <summary>Stands in for a Java object: Call and Call&lt;T&gt; invoke the method of that name on the object it wraps.</summary>
    public class AndroidJavaObject
    {
        private readonly object target;

        public AndroidJavaObject(object target)
        {
            this.target = target;
        }

        public void Call(string methodName, params object[] args)
        {
            Invoke(methodName, args);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return (T)Invoke(methodName, args);
        }

        private object Invoke(string methodName, object[] args)
        {
            return target.GetType().GetMethod(methodName).Invoke(target, args);
        }
    }

    /// <summary>Static fields are those set with SetStatic.</summary>
    public class AndroidJavaClass : AndroidJavaObject
    {
        private static readonly Dictionary<string, object> statics = new Dictionary<string, object>();
        private readonly string className;

        public AndroidJavaClass(string className) : base(null)
        {
            this.className = className;
        }

        public void SetStatic<T>(string fieldName, T value)
        {
            statics[className + "." + fieldName] = value;
        }

        public T GetStatic<T>(string fieldName)
        {
            return (T)statics[className + "." + fieldName];
        }
    }
}

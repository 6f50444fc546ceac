// Stand-in for Unity's player loop and scene loading (UnityEngine.SceneManagement.SceneManager):
// the scene builders that the player registers, and one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        internal static readonly List<GameObject> scene = new List<GameObject>();
        private static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        private static readonly List<IEnumerator> coroutines = new List<IEnumerator>();
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static string pendingScene;

        public static string CurrentScene { get; private set; }

        public static void RegisterScene(string name, Action builder)
        {
            builders[name] = builder;
        }

        internal static bool HasScene(string name)
        {
            return builders.ContainsKey(name);
        }

        internal static void Add(GameObject gameObject)
        {
            scene.Add(gameObject);
        }

        internal static GameObject Find(string name)
        {
            return scene.FirstOrDefault(o => o.name == name);
        }

        internal static MethodInfo Method(Type type, string name)
        {
            return type.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes);
        }

        internal static void RequestLoad(string name)
        {
            pendingScene = name;
        }

        /// <summary>OnDestroy on the old scene's objects, then the new scene's builder.</summary>
        public static void LoadScene(string name)
        {
            pendingScene = null;
            foreach (MonoBehaviour behaviour in Behaviours())
            {
                Send(behaviour, "OnDestroy");
            }
            scene.Clear();
            started.Clear();
            coroutines.Clear();
            CurrentScene = name;
            builders[name]();
        }

        internal static void StartCoroutine(IEnumerator routine)
        {
            if (Resume(routine))
            {
                coroutines.Add(routine);
            }
        }

        /// <summary>Start for new behaviours, Update, coroutines, OnGUI; then a requested scene load.</summary>
        public static void Step()
        {
            Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
            clock.Restart();
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => started.Add(b)))
            {
                Send(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Send(behaviour, "Update");
            }
            // Whatever a coroutine yields is ignored, so it resumes on the very next frame, unlike
            // Unity, which holds a coroutine until its yield instruction (such as WaitForSeconds)
            // completes.
            coroutines.RemoveAll(routine => !Resume(routine));
            foreach (MonoBehaviour behaviour in behaviours)
            {
                GUI.owner = behaviour;
                // OnGUI runs once a frame here, unlike Unity, which can call it several times a
                // frame, once per GUI event.
                Send(behaviour, "OnGUI");
            }
            Input.Release();
            if (pendingScene != null)
            {
                LoadScene(pendingScene);
            }
        }

        private static List<MonoBehaviour> Behaviours()
        {
            return scene.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        private static bool Resume(IEnumerator routine)
        {
            try
            {
                return routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return false;
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            MethodInfo method = Method(behaviour.GetType(), message);
            try
            {
                method?.Invoke(behaviour, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame; a scene with no builder is not in the build.</summary>
        public static void LoadScene(string sceneName)
        {
            if (!Engine.HasScene(sceneName))
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
                return;
            }
            Engine.RequestLoad(sceneName);
        }
    }
}

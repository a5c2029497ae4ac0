// Stand-in for Unity's API: the player's frame loop, time, input, screen, application and log,
// with the hooks a host uses to drive them (Engine.Step, Input.ReleaseKey).
using System;
using System.IO;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// One frame: Start for behaviours that have not started, Update, then the coroutines
        /// whose wait is over.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.frameCount++;
            Time._time += deltaTime;
            Time.deltaTime = deltaTime;

            MonoBehaviour[] behaviours = MonoBehaviour._all.ToArray();
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour._enabled && !behaviour._started)
                {
                    behaviour._started = true;
                    behaviour.Send("Start");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                if (behaviour._enabled && behaviour._started)
                {
                    behaviour.Send("Update");
                }
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                behaviour.ResumeCoroutines();
            }
            Input._releasedKey = null;
        }

        /// <summary>
        /// Destroys every object and restarts time, as a fresh start of the player.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject go in GameObject._all.ToArray())
            {
                Object.Destroy(go);
            }
            Time.frameCount = 0;
            Time._time = 0;
            Time.deltaTime = 0;
            Input._releasedKey = null;
            Application.isQuitRequested = false;
        }

        /// <summary>
        /// The objects without a parent, in the order they were made.
        /// </summary>
        public static GameObject[] Roots()
        {
            return GameObject._all.FindAll(go => go.transform.parent == null).ToArray();
        }
    }

    public static class Time
    {
        internal static double _time;

        public static float time
        {
            get { return (float)_time; }
        }

        public static float deltaTime { get; internal set; }

        public static int frameCount { get; internal set; }
    }

    public enum KeyCode
    {
        Escape,
    }

    public static class Input
    {
        internal static KeyCode? _releasedKey;

        public static Vector3 mousePosition { get; set; }

        public static bool GetKeyUp(KeyCode key)
        {
            return _releasedKey == key;
        }

        /// <summary>
        /// Host hook: the key reads as released during the next frame only.
        /// </summary>
        public static void ReleaseKey(KeyCode key)
        {
            _releasedKey = key;
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static bool fullScreen { get; set; } = true;
        public static int sleepTimeout { get; set; } = -2;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
    }

    public static class Application
    {
        private static string _persistentDataPath;

        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
            set { _persistentDataPath = value; }
        }

        public static int targetFrameRate { get; set; } = -1;

        /// <summary>
        /// Host hook: set once Quit was called, so the host ends.
        /// </summary>
        public static bool isQuitRequested { get; internal set; }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            isQuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }

        public static void LogException(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }
    }
}

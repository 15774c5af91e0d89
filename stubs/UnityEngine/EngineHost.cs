// Stand-in for the engine (UnityEngine): time, input, screen, log, coroutines and the game loop.
// EngineHost is the host's side: the example and the tests run frames, load scenes, press keys and
// click the GUI through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Only the letters and the two Alt keys exist here, so parsing any other Unity key name fails.
    /// </summary>
    public enum KeyCode
    {
        None,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        RightAlt = 307,
        LeftAlt = 308
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3
    }

    public class WaitForFixedUpdate
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public static class Time
    {
        public static float time { get { return (float)EngineHost.now; } }
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Fixed at 0.02 s and read-only here, while Unity lets fixedDeltaTime be set and only
        /// starts it at 0.02 s.
        /// </summary>
        public static float fixedDeltaTime { get { return 0.02f; } }
    }

    public static class Screen
    {
        /// <summary>
        /// Unity's Screen.width and height are read-only and report the real screen; here they can
        /// be set and start at 1920 by 1080.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }

    public static class Input
    {
        internal static HashSet<KeyCode> down = new HashSet<KeyCode>();

        // Keys are pressed for one frame only, so held and newly down are the same.
        public static bool GetKey(KeyCode key)
        {
            return down.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine("[" + type + "] " + text);
            // Listeners always get an empty stack trace here, where Unity normally passes the
            // trace of the logging call.
            logMessageReceived?.Invoke(text, "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Write(LogType.Log, message); }
        public static void LogWarning(object message) { Application.Write(LogType.Warning, message); }
        public static void LogError(object message) { Application.Write(LogType.Error, message); }
    }

    public static class EngineHost
    {
        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public object wait;
            public int frame, fixedStep;
            public double until;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Routine> routines = new List<Routine>();
        static readonly List<KeyValuePair<Object, double>> doomed = new List<KeyValuePair<Object, double>>();
        static readonly Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
        static HashSet<KeyCode> queuedKeys = new HashSet<KeyCode>();
        internal static double now;
        static double fixedNow;
        static int frameCount, fixedCount;

        public static float FrameTime = 1f / 60f;
        public static List<string> LastDraw = new List<string>();

        public static void PressKeys(params KeyCode[] keys)
        {
            queuedKeys.UnionWith(keys);
        }

        public static void ClickButton(string text)
        {
            GUILayout.clicked = text;
        }

        public static void MoveSlider(int number, float value)
        {
            GUILayout.moved[number] = value;
        }

        public static void Run(float seconds)
        {
            double end = now + seconds;
            while (now < end - 1e-6) Frame();
        }

        public static void Frame()
        {
            frameCount++;
            Input.down = queuedKeys;
            queuedKeys = new HashSet<KeyCode>();
            double next = now + FrameTime;
            ForEachLive(null);
            // Fixed steps of 0.02 s that fall within this frame; Time.time reads the step's time.
            while (fixedNow + Time.fixedDeltaTime <= next + 1e-6)
            {
                fixedNow += Time.fixedDeltaTime;
                now = fixedNow;
                fixedCount++;
                ForEachLive("FixedUpdate");
                Resume(routine => routine.wait is WaitForFixedUpdate && routine.fixedStep < fixedCount);
            }
            now = next;
            Time.deltaTime = FrameTime;
            ForEachLive("Update");
            Resume(routine => routine.wait is WaitForSeconds ? now >= routine.until - 1e-6 : !(routine.wait is WaitForFixedUpdate) && routine.frame < frameCount);
            GUILayout.drawn.Clear();
            GUILayout.sliders = 0;
            ForEachLive("OnGUI");
            LastDraw = new List<string>(GUILayout.drawn);
            GUILayout.clicked = null;
            GUILayout.moved.Clear();
            Input.down = new HashSet<KeyCode>();
            foreach (KeyValuePair<Object, double> entry in doomed.ToArray())
            {
                if (entry.Value > now + 1e-6) continue;
                doomed.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        // Destroys every object in the scene that DontDestroyOnLoad did not mark.
        public static void LoadScene()
        {
            foreach (GameObject item in objects.ToArray())
                if (item.transform.parent == null && !item.keepOnLoad) DestroyNow(item);
        }

        internal static void QueueDestroy(Object target, float delay)
        {
            if (target != null) doomed.Add(new KeyValuePair<Object, double>(target, now + delay));
        }

        // Gives each behaviour of the hierarchy the messages its new state calls for: Awake on its
        // object's first activation, then OnEnable or OnDisable; deactivation ends its coroutines.
        internal static void Refresh(GameObject root)
        {
            foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                bool active = !behaviour.destroyed && behaviour.gameObject.activeInHierarchy;
                if (!active) routines.RemoveAll(routine => routine.owner == behaviour);
                if (active && !behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Send(behaviour, "Awake");
                }
                bool live = active && behaviour.isEnabled;
                if (live == behaviour.live) continue;
                behaviour.live = live;
                Send(behaviour, live ? "OnEnable" : "OnDisable");
            }
        }

        static void DestroyNow(Object target)
        {
            if (target == null) return;
            GameObject item = target as GameObject;
            // The object reads as null once marked, so the branches test the reference itself.
            bool whole = !ReferenceEquals(item, null);
            // Unity refuses to destroy a Transform and logs an error; this stub returns silently.
            if (target is Transform) return;
            if (!whole && !(target is Component))
            {
                target.destroyed = true;
                return;
            }
            Component[] parts = whole ? item.GetComponentsInChildren<Component>(true) : new[] { (Component)target };
            foreach (Component part in parts)
            {
                if (!(part is MonoBehaviour behaviour) || !behaviour.live) continue;
                behaviour.live = false;
                Send(behaviour, "OnDisable");
            }
            foreach (Component part in parts)
                if (part is MonoBehaviour behaviour && behaviour.awoken) Send(behaviour, "OnDestroy");
            foreach (Component part in parts)
            {
                part.destroyed = true;
                if (part is MonoBehaviour behaviour) behaviours.Remove(behaviour);
                if (!whole) part.owner.components.Remove(part);
                else if (part is Transform transform)
                {
                    transform.gameObject.destroyed = true;
                    objects.Remove(transform.gameObject);
                }
            }
            if (whole && item.transform.parent != null) item.transform.parent.children.Remove(item.transform);
            routines.RemoveAll(routine => routine.owner.destroyed);
        }

        static void ForEachLive(string message)
        {
            foreach (MonoBehaviour behaviour in behaviours.ToArray())
            {
                if (!behaviour.live) continue;
                // Start comes once, before the behaviour's first update of any kind.
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                if (message != null && behaviour.live) Send(behaviour, message);
            }
        }

        // Calls a message by name, private or not; an exception is logged and the loop goes on.
        static void Send(MonoBehaviour behaviour, string message)
        {
            Type type = behaviour.GetType();
            string key = type.FullName + ":" + message;
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                for (Type step = type; method == null && step != typeof(MonoBehaviour); step = step.BaseType)
                    method = step.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[key] = method;
            }
            if (method == null) return;
            try
            {
                IEnumerator routine = method.Invoke(behaviour, null) as IEnumerator;
                if (routine != null) StartRoutine(behaviour, routine);
            }
            catch (TargetInvocationException error)
            {
                // Unity logs an exception thrown by a message as LogType.Exception; here it
                // arrives as an Error, with the exception's text as the message.
                Debug.LogError(error.InnerException);
            }
        }

        internal static void StartRoutine(MonoBehaviour owner, IEnumerator steps)
        {
            Routine routine = new Routine { owner = owner, steps = steps };
            routines.Add(routine);
            Step(routine);
        }

        static void Resume(Predicate<Routine> due)
        {
            foreach (Routine routine in routines.ToArray())
                if (routines.Contains(routine) && due(routine)) Step(routine);
        }

        static void Step(Routine routine)
        {
            bool more;
            try
            {
                more = routine.steps.MoveNext();
            }
            catch (Exception error)
            {
                Debug.LogError(error);
                more = false;
            }
            if (!more)
            {
                routines.Remove(routine);
                return;
            }
            routine.wait = routine.steps.Current;
            routine.frame = frameCount;
            routine.fixedStep = fixedCount;
            if (routine.wait is WaitForSeconds delay) routine.until = now + delay.seconds;
        }
    }
}

// Stand-in for the Unity engine's player loop, not part of Unity's API: the example and the tests
// call it to play the engine's part. It runs frames at 60 a second, sends the scripts their
// messages, fires Invoke calls, coroutines and timed destroys, presses and releases the pointer,
// and loads the scenes registered by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        public const float FRAME_TIME = 1 / 60.0f;
        // Allows for the rounding of float times, so that 48 frames count as 0.8 s.
        private const double EPSILON = 1e-4;
        private const BindingFlags MESSAGE = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        private class Timer
        {
            public Object owner;
            public double due;
            public Func<double?> run;
            public bool done;
            public bool invoke;
        }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static string pendingScene;
        private static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        private static readonly List<MonoBehaviour> notStarted = new List<MonoBehaviour>();
        private static readonly List<Timer> timers = new List<Timer>();
        private static double clock;
        private static bool pressBegan;
        private static GameObject pressed;

        public static string Scene { get; private set; }

        public static void AddScene(string name, Action build) { scenes[name] = build; }

        /// <summary>A new run of the program: the next scene load takes the objects kept across loads too.</summary>
        public static void Restart() { objects.ForEach(o => o.kept = false); }

        public static void Press(Vector2 point)
        {
            Input.point = point;
            Input.down = true;
            pressBegan = true;
        }

        public static void Release()
        {
            Input.down = false;
            Input.up = true;
        }

        public static void Frame()
        {
            // Every frame here lasts a fixed 1/60 s times Time.timeScale, whereas Unity's frame
            // time follows the real time each frame took.
            Time.deltaTime = FRAME_TIME * Time.timeScale;
            clock += Time.deltaTime;
            Time.time = (float)clock;
            foreach (MonoBehaviour behaviour in notStarted.ToList().Where(b => b.gameObject.activeInHierarchy))
            {
                notStarted.Remove(behaviour);
                Send(behaviour, "Start");
            }
            if (pressBegan)
            {
                pressBegan = false;
                pressed = Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Input.point.x, Input.point.y)), out RaycastHit hit, Mathf.Infinity)
                    ? hit.transform.gameObject : null;
                SendAll(pressed, "OnMouseDown");
            }
            if (Input.up)
            {
                SendAll(pressed, "OnMouseUp");
                pressed = null;
            }
            foreach (MonoBehaviour behaviour in Behaviours(objects.Where(o => o.activeInHierarchy)).Where(b => !notStarted.Contains(b)))
            {
                if (behaviour != null)
                {
                    Send(behaviour, "Update");
                }
            }
            foreach (Timer timer in timers.ToList())
            {
                // A timer here ends only once its owner is destroyed, so a coroutine goes on while
                // its owner's object is inactive; Unity stops coroutines when the object is
                // deactivated.
                if (timer.owner == null)
                {
                    timer.done = true;
                }
                else if (!timer.done && clock >= timer.due - EPSILON)
                {
                    double? next = timer.run();
                    timer.done |= next == null;
                    timer.due = next ?? timer.due;
                }
            }
            timers.RemoveAll(t => t.done);
            Input.up = false;
            if (pendingScene != null)
            {
                foreach (GameObject gameObject in objects.Where(o => !o.kept && o.transform.parent == null).ToList())
                {
                    Object.Destroy(gameObject);
                }
                Scene = pendingScene;
                pendingScene = null;
                scenes[Scene]();
            }
        }

        internal static void Awake(MonoBehaviour behaviour)
        {
            notStarted.Add(behaviour);
            // Awake goes out as soon as the component is added, even on an inactive object such as
            // a hidden clone, whereas Unity holds Awake back until the object first becomes
            // active.
            Send(behaviour, "Awake");
        }

        internal static void After(Object owner, float seconds, Action action)
        {
            timers.Add(new Timer { owner = owner, due = clock + seconds, run = () => { action(); return null; } });
        }

        internal static void InvokeRepeating(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            MethodInfo method = owner.GetType().GetMethod(methodName, MESSAGE);
            Timer timer = new Timer { owner = owner, due = clock + time, invoke = true };
            timer.run = () => { method.Invoke(owner, null); return timer.due + repeatRate; };
            timers.Add(timer);
        }

        internal static void CancelInvoke(MonoBehaviour owner)
        {
            timers.Where(t => t.invoke && ReferenceEquals(t.owner, owner)).ToList().ForEach(t => t.done = true);
        }

        // Runs the routine up to its first yield at once; a WaitForSeconds resumes it after that
        // much scaled time, anything else on the next frame.
        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Timer timer = new Timer { owner = owner };
            timer.run = () => routine.MoveNext() ? clock + ((routine.Current as WaitForSeconds)?.seconds ?? 0) : null;
            double? due = timer.run();
            if (due != null)
            {
                timer.due = due.Value;
                timers.Add(timer);
            }
        }

        private static IEnumerable<MonoBehaviour> Behaviours(IEnumerable<GameObject> gameObjects)
        {
            return gameObjects.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        }

        private static void SendAll(GameObject gameObject, string message)
        {
            if (gameObject != null)
            {
                foreach (MonoBehaviour behaviour in Behaviours(new[] { gameObject }))
                {
                    Send(behaviour, message);
                }
            }
        }

        private static void Send(MonoBehaviour behaviour, string message)
        {
            behaviour.GetType().GetMethod(message, MESSAGE, Type.EmptyTypes)?.Invoke(behaviour, null);
        }
    }
}

// Stand-in for the Unity engine (UnityEngine), not Unity's code: only the members that src/ calls,
// doing their work in plain C#. Engine.cs beside it plays the rest of the engine's part: frames,
// the pointer and scene loading.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in Unity, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aDead = ReferenceEquals(a, null) || a.destroyed;
            bool bDead = ReferenceEquals(b, null) || b.destroyed;
            return aDead && bDead || ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object other) { return ReferenceEquals(this, other); }

        public override int GetHashCode() { return base.GetHashCode(); }

        internal Object Copy() { return (Object)MemberwiseClone(); }

        public static GameObject Instantiate(GameObject original) { return original.Clone(null); }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject clone = original.Clone(null);
            clone.transform.position = position;
            return clone;
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                // The object and its children leave Engine.objects at once, so later lookups in
                // the same frame miss them; Unity only marks them and destroys them after the
                // current frame's updates.
                gameObject.Remove();
            }
            else if (obj != null)
            {
                obj.destroyed = true;
            }
        }

        public static void Destroy(Object obj, float t) { Engine.After(obj, t, () => Destroy(obj)); }

        /// <summary>
        /// Only a GameObject is accepted here, and passing a component throws an
        /// InvalidCastException; Unity also takes a component and keeps that component's object.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { ((GameObject)target).kept = true; }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class MonoBehaviour : Component
    {
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Engine.InvokeRepeating(this, methodName, time, repeatRate);
        }

        public void CancelInvoke() { Engine.CancelInvoke(this); }

        public void StartCoroutine(IEnumerator routine) { Engine.StartCoroutine(this, routine); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true;
        internal bool kept;

        public Transform transform { get; }
        public bool activeSelf { get { return active; } }
        public bool activeInHierarchy
        {
            get { return active && !destroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public GameObject()
        {
            name = "New Game Object";
            transform = new Transform();
            Attach(transform);
            Engine.objects.Add(this);
        }

        public void SetActive(bool value) { active = value; }

        public T GetComponent<T>() { return components.Where(c => !c.destroyed).OfType<T>().FirstOrDefault(); }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            Attach(component);
            return component;
        }

        /// <summary>
        /// Names are compared whole, so a name with '/' never acts as a hierarchy path as it does
        /// in Unity.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.activeInHierarchy && o.name == name);
        }

        private void Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.Awake(behaviour);
            }
        }

        // Copies the object with its components' fields and its children; only the copy's root
        // gets "(Clone)" in its name.
        internal GameObject Clone(Transform parent)
        {
            GameObject clone = new GameObject { name = parent == null ? name + "(Clone)" : name, active = active };
            clone.transform.parent = parent;
            clone.transform.localPosition = transform.localPosition;
            clone.transform.localScale = transform.localScale;
            foreach (Component component in components.Where(c => !(c is Transform)))
            {
                // Each component is a field-by-field copy, so a field that pointed at the original
                // or one of its children still points there; Unity re-aims such references at the
                // matching parts of the clone.
                clone.Attach((Component)component.Copy());
            }
            foreach (Transform child in transform)
            {
                child.gameObject.Clone(clone.transform);
            }
            return clone;
        }

        internal void Remove()
        {
            foreach (Transform child in transform)
            {
                child.gameObject.Remove();
            }
            transform.parent = null;
            destroyed = true;
            components.ForEach(c => c.destroyed = true);
            Engine.objects.Remove(this);
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform parentTransform;
        private readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        public Transform parent
        {
            get { return parentTransform; }
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        // Scale and rotation are left out: a position is the sum of the local positions up the chain.
        public Vector3 position
        {
            get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
            set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
        }

        public IEnumerator GetEnumerator() { return children.ToList().GetEnumerator(); }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y) : this(x, y, 0) { }

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }

        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Quaternion
    {
        public static Quaternion identity { get { return new Quaternion(); } }
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform;
    }

    /// <summary>Not Unity's: marks an object that the pointer can hit, a box of size around its position.</summary>
    public class BoxCollider : Component
    {
        public Vector3 size = new Vector3(1, 1, 1);

        internal bool Contains(Vector3 point)
        {
            // Scale, rotation, z and any center offset are ignored; in Unity a box collider's
            // center and its object's scale move and size it.
            Vector3 center = transform.position;
            return Math.Abs(point.x - center.x) <= size.x / 2 && Math.Abs(point.y - center.y) <= size.y / 2;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            // The first active collider in creation order that holds the point wins, and
            // maxDistance is ignored; Unity's raycast gives the nearest hit along the ray.
            BoxCollider box = Engine.objects.Where(o => o.activeInHierarchy)
                .Select(o => o.GetComponent<BoxCollider>())
                .FirstOrDefault(c => c != null && c.Contains(ray.origin));
            hitInfo = new RaycastHit { transform = box?.transform };
            return box != null;
        }
    }

    /// <summary>The camera looks straight at the scene: a screen point is the same point in the world.</summary>
    public class Camera
    {
        public static Camera main { get; } = new Camera();

        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, position.y, -10), new Vector3(0, 0, 1));
        }
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        internal static bool down;
        internal static bool up;
        internal static Vector2 point;

        public static bool GetMouseButton(int button) { return button == 0 && down; }

        public static bool GetMouseButtonUp(int button) { return button == 0 && up; }

        public static Touch[] touches
        {
            get { return down || up ? new[] { new Touch { position = point } } : new Touch[0]; }
        }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;

        public static int Min(int a, int b) { return Math.Min(a, b); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    /// <summary>Art is blank: a sprite is only its name.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>There is no audio device: a clip is only its name, and playing it prints that name.</summary>
    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = true;
            Console.WriteLine("music: " + clip.name);
        }

        public void Stop()
        {
            isPlaying = false;
            Console.WriteLine("music stopped: " + clip.name);
        }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position)
        {
            // No temporary audio object is made, unlike Unity, which adds one for the length of
            // the clip.
            Console.WriteLine("sound: " + clip.name);
        }
    }

    /// <summary>Saved in the file playerprefs.txt in the working folder, one "key=value" a line.</summary>
    public static class PlayerPrefs
    {
        private const string FILE = "playerprefs.txt";

        private static Dictionary<string, int> Load()
        {
            return File.Exists(FILE)
                ? File.ReadAllLines(FILE).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
                : new Dictionary<string, int>();
        }

        public static bool HasKey(string key) { return Load().ContainsKey(key); }

        public static int GetInt(string key, int defaultValue = 0)
        {
            return Load().TryGetValue(key, out int value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            // Every SetInt rewrites the file at once, whereas Unity keeps changes in memory until
            // PlayerPrefs.Save or quit.
            Dictionary<string, int> prefs = Load();
            prefs[key] = value;
            File.WriteAllLines(FILE, prefs.Select(p => p.Key + "=" + p.Value));
        }
    }

    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    public static class Debug
    {
        public static void Log(object message) { Console.Error.WriteLine(message); }
    }

    public static class Random
    {
        private static System.Random random = new System.Random();

        public static void InitState(int seed) { random = new System.Random(seed); }

        public static int Range(int minInclusive, int maxExclusive) { return random.Next(minInclusive, maxExclusive); }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Takes effect at the end of the frame.</summary>
        public static void LoadScene(string sceneName) { Engine.pendingScene = sceneName; }
    }
}

// Stand-in for the Unity engine (UnityEngine): the objects, components and helpers that the game's
// scripts call, and Engine, the engine's loop, which the host (examples/Play and the tests) drives.
// Nothing is drawn: the camera takes a screen point as the world point with the same x and y, and a
// transform keeps only its world position.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Every GameObject joins Engine.objects when made and leaves it when destroyed; its components
    /// sit in a list that starts with its Transform. Until Engine.Load sets live, SetActive,
    /// AddComponent and Instantiate wake nothing. After that, they send Awake once, and OnEnable to
    /// scripts that become active. Start, Update, coroutines and tweens advance only inside the
    /// frames that the host runs. Settle stops after at most 10000 frames.
    /// </summary>
    public class Object
    {
        public string name;
        internal bool destroyed;

        /// <summary>False once destroyed, as in the engine.</summary>
        public static implicit operator bool(Object o) => o != null && !o.destroyed;

        /// <summary>
        /// Takes effect at once and sends no OnDisable or OnDestroy, unlike Unity, which finishes
        /// destroying after the current frame's updates and calls OnDestroy.
        /// </summary>
        public static void Destroy(Object o)
        {
            o.destroyed = true;
            if (o is GameObject go)
            {
                go.components.ForEach(c => c.destroyed = true);
                go.transform.children.ToList().ForEach(child => Destroy(child.gameObject));
                Engine.objects.Remove(go);
            }
        }

        /// <summary>
        /// Clones a GameObject with its children and components; references inside the original
        /// point into the clone.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = Clone(original as GameObject, map);
            foreach (Component c in map.Values.OfType<Component>())
                c.Remap(map);
            if (Engine.live && copy.activeInHierarchy)
                Engine.Activate(copy);
            return (T)map[original];
        }

        static GameObject Clone(GameObject source, Dictionary<Object, Object> map)
        {
            // The clone keeps the original's name, unlike Unity, which appends "(Clone)".
            var copy = new GameObject(source.name) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.position = source.transform.position;
            copy.transform.rotation = source.transform.rotation;
            foreach (Component c in source.components.Skip(1))
            {
                // This is a shallow copy: fields that are neither Object references nor Object
                // arrays, such as lists, stay shared with the original. Unity instead copies
                // serialized fields.
                var clone = (Component)c.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                map[c] = clone;
            }
            foreach (Transform child in source.transform.children)
                Clone(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        /// <summary>The components of active objects.</summary>
        public static T[] FindObjectsOfType<T>() =>
            Engine.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        public Transform transform { get; }
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            Engine.objects.Add(this);
        }

        public bool activeInHierarchy =>
            activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            activeSelf = value;
            // Deactivating sends no OnDisable, unlike Unity.
            if (Engine.live && !was && activeInHierarchy)
                Engine.Activate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (Engine.live && activeInHierarchy && component is MonoBehaviour script)
                Engine.Wake(script);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        /// <summary>
        /// Searches inactive children too, unlike Unity's default, which skips them.
        /// </summary>
        public T GetComponentInChildren<T>() where T : Component =>
            GetComponent<T>() ?? transform.children.Select(c => c.gameObject.GetComponentInChildren<T>()).FirstOrDefault(c => c != null);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();

        /// <summary>Points this clone's references to cloned objects at their clones.</summary>
        internal void Remap(Dictionary<Object, Object> map)
        {
            for (Type type = GetType(); type != typeof(Object); type = type.BaseType)
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                object value = field.GetValue(this);
                if (value is Object o && map.TryGetValue(o, out Object clone))
                    field.SetValue(this, clone);
                else if (value is Object[] array)
                {
                    var copy = (Object[])array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                        if (copy[i] != null && map.TryGetValue(copy[i], out clone))
                            copy[i] = clone;
                    field.SetValue(this, copy);
                }
            }
        }
    }

    public class Transform : Component
    {
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Transform parent { get; private set; }
        internal readonly List<Transform> children = new List<Transform>();

        public Transform GetChild(int index) => children[index];

        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// Setting it sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs to the first yield at once, then one step a frame.</summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Run(this, routine);

        public static void print(object message) => Debug.Log(message);
    }

    /// <summary>
    /// The engine's loop: loading a scene, frames, coroutines, tweens, mouse, keys and app pause.
    /// Messages (Awake, OnEnable, Start, Update, OnMouseDown ...) are found by name, private too.
    /// </summary>
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<(MonoBehaviour owner, IEnumerator routine)> routines = new List<(MonoBehaviour, IEnumerator)>();
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        internal static bool live;
        static GameObject pressed;

        /// <summary>Set once Application.Quit has run.</summary>
        public static bool HasQuit { get; internal set; }

        /// <summary>Ends the running scene, as a new start of the app would; PlayerPrefs are read again.</summary>
        public static void Reset()
        {
            live = HasQuit = false;
            objects.ToList().ForEach(Object.Destroy);
            routines.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            keys.Clear();
            pressed = null;
            PlayerPrefs.Load();
            GoogleMobileAds.Api.RewardBasedVideoAd.instance = null;
        }

        /// <summary>Loads the built scene: every active object is woken; Start waits for the first frame.</summary>
        public static void Load()
        {
            live = true;
            foreach (GameObject root in objects.Where(o => o.transform.parent == null && o.activeSelf).ToList())
                Activate(root);
        }

        internal static void Activate(GameObject go)
        {
            go.components.OfType<MonoBehaviour>().ToList().ForEach(Wake);
            foreach (Transform child in go.transform.children.ToList())
                if (child.gameObject.activeSelf)
                    Activate(child.gameObject);
        }

        internal static void Wake(MonoBehaviour script)
        {
            if (!script.awoken)
            {
                script.awoken = true;
                Send(script, "Awake");
            }
            if (script.enabled)
                Send(script, "OnEnable");
        }

        static void Send(Component target, string message, params object[] args)
        {
            MethodInfo method = target.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, method.GetParameters().Length == 0 ? null : args, null);
        }

        static void SendTo(GameObject go, string message) =>
            go?.components.OfType<MonoBehaviour>().ToList().ForEach(s => Send(s, message));

        /// <summary>Sends a message to every script of every active object.</summary>
        internal static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>())
                Send(script, message, args);
        }

        internal static void Run(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine.MoveNext())
                routines.Add((owner, routine));
        }

        /// <summary>One frame: Start where due, Update, mouse drag, coroutines, tweens; Time advances by Time.deltaTime.</summary>
        public static void Frame()
        {
            MonoBehaviour[] scripts = Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.enabled).ToArray();
            foreach (MonoBehaviour script in scripts)
                if (!script.started && script.gameObject.activeInHierarchy)
                {
                    script.started = true;
                    Send(script, "Start");
                }
            foreach (MonoBehaviour script in scripts)
                if (script.gameObject.activeInHierarchy)
                    Send(script, "Update");
            SendTo(pressed, "OnMouseDrag");
            // Each routine advances once a frame whatever it yields, unlike Unity, where a yielded
            // WaitForSeconds or nested coroutine delays it longer.
            foreach (var step in routines.ToList())
                if (!step.owner || !step.owner.gameObject.activeInHierarchy || !step.routine.MoveNext())
                    routines.Remove(step);
            DG.Tweening.DOTween.Step(Time.deltaTime);
            keys.Clear();
        }

        /// <summary>Runs frames until no coroutine and no finite tween is left.</summary>
        public static void Settle()
        {
            int frames = 0;
            do Frame();
            while ((routines.Count > 0 || DG.Tweening.DOTween.Busy) && ++frames < 10000);
        }

        /// <summary>A mouse press at a screen point: OnMouseDown to the object whose collider lies under it.</summary>
        public static void Press(Vector3 point)
        {
            Input.mousePosition = point;
            Collider2D hit = Physics2D.OverlapPoint(Camera.main.ScreenToWorldPoint(point));
            pressed = hit ? hit.gameObject : null;
            SendTo(pressed, "OnMouseDown");
        }

        public static void Move(Vector3 point) => Input.mousePosition = point;

        public static void Release()
        {
            SendTo(pressed, "OnMouseUp");
            pressed = null;
        }

        /// <summary>Input.GetKeyDown sees the key in the next frame.</summary>
        public static void PressKey(KeyCode key) => keys.Add(key);

        /// <summary>The app goes to the background and comes back.</summary>
        public static void Pause()
        {
            Broadcast("OnApplicationPause", true);
            Broadcast("OnApplicationPause", false);
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new Vector3(0, 0);
        public static Vector3 up => new Vector3(0, 1);
        public static Vector3 down => new Vector3(0, -1);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    /// <summary>Kept as Euler angles: nothing here composes rotations.</summary>
    public struct Quaternion
    {
        public Vector3 eulerAngles;
        public static Quaternion identity => default;
        public static Quaternion Euler(Vector3 euler) => new Quaternion { eulerAngles = euler };
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new Color(1, 1, 1, 1);
    }

    public static class Mathf
    {
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        /// <summary>max is exclusive.</summary>
        public static int Range(int min, int max) => random.Next(min, max);
        public static float value => (float)random.NextDouble();
    }

    public static class Time
    {
        /// <summary>
        /// A fixed 1/60 s, unlike Unity, which measures each frame.
        /// </summary>
        public static float deltaTime => 1 / 60f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void LogWarning(object message) => Console.WriteLine("warning: " + message);
        public static void LogErrorFormat(string format, params object[] args) => Console.WriteLine("error: " + string.Format(format, args));
    }

    public enum KeyCode { Escape }

    public static class Input
    {
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKeyDown(KeyCode key) => Engine.keys.Contains(key);
    }

    public static class Application
    {
        /// <summary>Sends OnApplicationQuit; the host ends when it sees Engine.HasQuit.</summary>
        public static void Quit()
        {
            Engine.Broadcast("OnApplicationQuit");
            Engine.HasQuit = true;
        }

        public static void OpenURL(string url) => Console.WriteLine("open: " + url);
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// The first active Camera, unlike Unity, which looks for the camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();
        public Vector3 ScreenToWorldPoint(Vector3 position) => new Vector3(position.x, position.y);
    }

    public class Sprite : Object { }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public int sortingOrder;
    }

    public class Collider2D : Behaviour
    {
        public virtual bool OverlapPoint(Vector2 point) => false;
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);

        /// <summary>
        /// Ignores rotation and scale, unlike Unity.
        /// </summary>
        public override bool OverlapPoint(Vector2 point) =>
            Math.Abs(point.x - transform.position.x) <= size.x / 2 && Math.Abs(point.y - transform.position.y) <= size.y / 2;
    }

    public static class Physics2D
    {
        /// <summary>Enabled colliders of active objects that hold the point.</summary>
        public static Collider2D[] OverlapPointAll(Vector2 point) =>
            Object.FindObjectsOfType<Collider2D>().Where(c => c.enabled && c.OverlapPoint(point)).ToArray();

        public static Collider2D OverlapPoint(Vector2 point) => OverlapPointAll(point).FirstOrDefault();
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public void Play() => Console.WriteLine("sound: " + clip.name);
    }

    /// <summary>
    /// Kept in a JSON file, PLAYERPREFS_FILE or playerprefs.json in the working folder, written on
    /// every change and read at each start.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values = new Dictionary<string, string>();
        static string FilePath => Environment.GetEnvironmentVariable("PLAYERPREFS_FILE") ?? "playerprefs.json";

        internal static void Load() => values = File.Exists(FilePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
            : new Dictionary<string, string>();

        static void Set(string key, string value)
        {
            values[key] = value;
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }

        public static int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out string v) ? int.Parse(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value.ToString());
        public static string GetString(string key, string defaultValue = "") => values.TryGetValue(key, out string v) ? v : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);

        public static void DeleteAll()
        {
            values.Clear();
            File.Delete(FilePath);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }
}

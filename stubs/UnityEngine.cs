// A plain stand-in for the Unity engine, the scripts' host: only the members that they call, and Engine, what
// the start needs to do the engine's part. It draws nothing and plays nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
    public static Vector2 one => new Vector2(1, 1);
    public static float Distance(Vector2 a, Vector2 b) => MathF.Sqrt((a.x - b.x) * (a.x - b.x) + (a.y - b.y) * (a.y - b.y));
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y);
}

/// <summary>
/// Holds only x and y, unlike Unity's Vector3, which also has z.
/// </summary>
public struct Vector3
{
    public float x, y;
    public Vector3(float x, float y) { this.x = x; this.y = y; }
    public static Vector3 zero => default;
    public static Vector3 one => new Vector3(1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d);
    public override string ToString() => $"({x:F2}, {y:F2})";
}

/// <summary>
/// identity is the all-zero default here, while Unity's identity is (0, 0, 0, 1).
/// </summary>
public struct Quaternion { public static Quaternion identity => default; }

public struct Color
{
    public float r, g, b, a;
    public static Color white => new Color { r = 1, g = 1, b = 1, a = 1 };
    public static Color black => new Color { a = 1 };
    public override string ToString() => $"RGBA({r}, {g}, {b}, {a})";
}

public static class Mathf
{
    public static float MoveTowards(float current, float target, float maxDelta) =>
        Math.Abs(target - current) <= maxDelta ? target : current + Math.Sign(target - current) * maxDelta;
}

public static class Random
{
    static readonly System.Random random = new System.Random();
    public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
}

public static class Time { public static float deltaTime; }

public enum KeyCode { Escape }

public static class Input
{
    public static bool GetMouseButtonDown(int button) => button == 0 && Engine.mouseDown;
    public static bool GetKeyUp(KeyCode key) => Engine.keyUp == key;
}

public enum RuntimePlatform { Android, LinuxPlayer }

public static class Application
{
    public static RuntimePlatform platform = RuntimePlatform.Android;
    public static string identifier;
    public static void OpenURL(string url) => Console.WriteLine("Application.OpenURL " + url);
    public static void Quit() { Console.WriteLine("Application.Quit"); Engine.quit = true; }
}

public static class PlayerPrefs
{
    static readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    public static int GetInt(string key) => ints.GetValueOrDefault(key);
    public static void SetInt(string key, int value) => ints[key] = value;
    /// <summary>
    /// Save does nothing and values last only as long as the process, unlike Unity, which writes
    /// PlayerPrefs to storage.
    /// </summary>
    public static void Save() { }
    public static void DeleteAll() => ints.Clear();
}

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => a is null || b is null ? Gone(a) && Gone(b) : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    static bool Gone(Object o) => o is null || o.destroyed;

    /// <summary>
    /// The rotation argument is ignored here, unlike Unity, which applies it to the copy.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        var copy = Copy(original, null);
        copy.name = original.name + "(Clone)";
        copy.transform.position = position;
        copy.Wake();
        return copy;
    }

    static GameObject Copy(GameObject original, Transform parent)
    {
        var copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
        copy.transform.parent = parent;
        copy.transform.localPosition = original.transform.localPosition;
        foreach (var component in original.components.Skip(1))
        {
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        foreach (var child in original.transform.children) Copy(child.gameObject, copy.transform);
        return copy;
    }

    public static void Destroy(Object target)
    {
        // Destruction happens at once here, while Unity delays it until after the current Update
        // loop.
        if (target is Component component) component.gameObject.components.Remove(component);
        else if (target is GameObject gameObject) gameObject.transform.parent?.children.Remove(gameObject.transform);
        Kill(target);
    }

    static void Kill(Object target)
    {
        target.destroyed = true;
        if (target is not GameObject gameObject) return;
        Engine.objects.Remove(gameObject);
        gameObject.components.ForEach(Kill);
        gameObject.transform.children.ForEach(child => Kill(child.gameObject));
    }

    public static void DontDestroyOnLoad(GameObject target) => target.keep = true;

    public static T FindObjectOfType<T>() where T : Object =>
        Engine.active.SelectMany(o => o.components).OfType<T>().FirstOrDefault();
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool keep;
    public string tag;
    public bool activeSelf { get; internal set; } = true;
    public bool active => activeSelf;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
    public Transform transform => (Transform)components[0];

    public GameObject(string name)
    {
        this.name = name;
        components.Add(new Transform { gameObject = this });
        Engine.objects.Add(this);
    }

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        Wake();
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) { activeSelf = value; Wake(); }

    // Calls the method, private ones too, on each behaviour.
    public void SendMessage(string methodName, object value = null) =>
        components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Call(methodName, value));

    public static GameObject Find(string name) => Engine.active.FirstOrDefault(o => o.name == name);

    // Awake, once, for each behaviour on an active object.
    internal void Wake()
    {
        if (!activeInHierarchy) return;
        foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awoken).ToList())
        {
            behaviour.awoken = true;
            behaviour.Call("Awake");
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform parentTransform;
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;

    public Vector3 position
    {
        get => parentTransform == null ? localPosition : parentTransform.position + localPosition;
        set => localPosition = parentTransform == null ? value : value - parentTransform.position;
    }

    public Transform parent
    {
        get => parentTransform;
        set
        {
            var world = position;
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
            position = world;
        }
    }

    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
}

public class Behaviour : Component { public bool enabled = true; }

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal readonly List<IEnumerator> routines = new List<IEnumerator>();
    internal bool live => !destroyed && enabled && gameObject.activeInHierarchy;

    public void StartCoroutine(IEnumerator routine) { if (routine.MoveNext()) routines.Add(routine); }

    public static void print(object message) => Console.WriteLine(message);

    internal void Call(string methodName, object value = null)
    {
        var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A method the behaviour lacks is skipped silently, while Unity's SendMessage by default
        // logs an error when no receiver has the method.
        method?.Invoke(this, method.GetParameters().Length == 0 ? null : new[] { value });
    }

    internal void Resume()
    {
        foreach (var routine in routines.ToList())
        {
            if (routine.Current is WaitForSeconds wait && (wait.seconds -= Time.deltaTime) > 0) continue;
            if (!routine.MoveNext()) routines.Remove(routine);
        }
    }
}

public class WaitForSeconds { internal float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }

public class Sprite : Object { }
public class AudioClip : Object { }
public class SpriteRenderer : Component { public Sprite sprite; public bool flipX; }

public class AudioSource : Behaviour { public AudioClip clip; public bool mute; public void PlayOneShot(AudioClip clip) { } }

public class Animator : Behaviour { public string state; public void Play(string stateName) => state = stateName; }

public enum RigidbodyType2D { Dynamic, Kinematic }

public class Rigidbody2D : Component
{
    public Vector2 velocity;
    public float gravityScale = 1;
    public RigidbodyType2D bodyType;
}

public class Collider2D : Behaviour { }
public class BoxCollider2D : Collider2D { public Vector2 offset; }
public class Collision2D { public Collider2D collider; }

// The Unity player's Android activity and its ad SDK: each call is written out, and nothing else is done.
public delegate void AndroidJavaRunnable();

public class AndroidJavaObject
{
    readonly string name;
    public AndroidJavaObject(string name) { this.name = name; }

    public void Call(string methodName, params object[] args)
    {
        Console.WriteLine($"{name}.{methodName}({string.Join(", ", args)})");
        // The runnable runs at once on the calling thread, instead of being handed to Android's UI
        // thread.
        if (methodName == "runOnUiThread") ((AndroidJavaRunnable)args[0])();
    }

    public T CallStatic<T>(string methodName, params object[] args)
    {
        Call(methodName, args);
        return Member<T>(methodName + "()");
    }

    public T GetStatic<T>(string fieldName) => Member<T>(fieldName);
    T Member<T>(string member) => typeof(T) == typeof(AndroidJavaObject) ? (T)(object)new AndroidJavaObject(name + "." + member) : default;
    public override string ToString() => name;
}

public class AndroidJavaClass : AndroidJavaObject { public AndroidJavaClass(string className) : base(className) { } }

// The host's part: frames, their input, the scene builder, the end.
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    internal static IEnumerable<GameObject> active => objects.Where(o => o.activeInHierarchy);
    public static List<GameObject> roots => objects.Where(o => o.transform.parent == null).ToList();
    public static Action<string> buildScene;
    public static bool mouseDown, pointerOverUI, quit;
    public static KeyCode? keyUp;

    public static void Frame()
    {
        var behaviours = active.SelectMany(o => o.components.OfType<MonoBehaviour>()).Where(b => b.enabled).ToList();
        foreach (var b in behaviours.Where(b => b.live && !b.started)) { b.started = true; b.Call("Start"); }
        foreach (var b in behaviours.Where(b => b.live)) b.Call("Update");
        foreach (var b in behaviours.Where(b => b.live)) b.Resume();
        // Bodies move once a frame, after Update and coroutines, and no collisions or triggers are
        // ever detected. Unity steps 2D physics on a fixed timestep before Update and reports
        // contacts.
        foreach (var body in active.Select(o => o.GetComponent<Rigidbody2D>()).Where(r => r != null))
        {
            if (body.bodyType == RigidbodyType2D.Dynamic) body.velocity.y -= 9.81f * body.gravityScale * Time.deltaTime;
            body.transform.position += (Vector3)body.velocity * Time.deltaTime;
        }
        mouseDown = pointerOverUI = false;
        keyUp = null;
    }

    public static void Reset()
    {
        roots.ForEach(Object.Destroy);
        PlayerPrefs.DeleteAll();
        Application.platform = RuntimePlatform.Android;
        quit = false;
    }
}

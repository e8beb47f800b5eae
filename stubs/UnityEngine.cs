// Stand-in for Unity's UnityEngine core (objects, components, the frame step, scenes, input, prefs):
// not the engine, a plain replacement that lets the game's scripts run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public enum SendMessageOptions
{
    RequireReceiver,
    DontRequireReceiver
}

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute
{
}

[AttributeUsage(AttributeTargets.Field)]
public class HideInInspector : Attribute
{
}

public class Object
{
    [NonSerialized] private string objectName;
    [NonSerialized] internal bool destroyed;

    public virtual string name
    {
        get => objectName;
        set => objectName = value;
    }

    // A destroyed object compares equal to null, as in Unity.
    private static bool IsNull(Object o) => o is null || o.destroyed;

    public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;

    public override int GetHashCode() => base.GetHashCode();

    internal Object CloneMembers() => (Object)MemberwiseClone();

    public static T Instantiate<T>(T original) where T : Object
    {
        GameObject source = original is Component component ? component.gameObject : original as GameObject;
        if (source is null)
        {
            Object clone = original.CloneMembers();
            clone.objectName = original.objectName + "(Clone)";
            return (T)clone;
        }
        var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
        GameObject copy = Engine.CopyTree(source, null, map);
        copy.name = source.name + "(Clone)";
        foreach (KeyValuePair<object, object> pair in map)
        {
            if (pair.Key is Component from)
            {
                Engine.CopyFields(from, (Component)pair.Value, map);
            }
        }
        Engine.AwakeTree(copy);
        return (T)map[original];
    }

    public static void Destroy(Object obj)
    {
        // Takes effect at once and calls no OnDestroy here; Unity's Destroy runs OnDestroy and
        // removes the object after the current Update loop. A Transform is silently ignored, where
        // Unity logs an error.
        if (obj is GameObject go)
        {
            Engine.DestroyTree(go);
        }
        else if (obj is Component c && !(c is Transform) && !c.destroyed)
        {
            Engine.RemoveRef(c.gameObject.components, c);
            c.destroyed = true;
        }
    }

    public static void DontDestroyOnLoad(Object obj)
    {
        Transform t = (obj as GameObject)?.transform ?? (obj as Component)?.transform;
        while (t?.parent is not null)
        {
            t = t.parent;
        }
        if (t is not null)
        {
            t.gameObject.kept = true;
        }
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    internal bool active = true;
    internal bool kept;

    public GameObject() : this("New Game Object")
    {
    }

    public GameObject(string name)
    {
        this.name = name;
        transform = (Transform)Attach(new Transform());
        Engine.roots.Add(this);
    }

    public Transform transform { get; }

    public GameObject gameObject => this;

    public bool activeSelf => active;

    public bool activeInHierarchy => active && (transform.parentT is null || transform.parentT.gameObject.activeInHierarchy);

    internal Component Attach(Component c)
    {
        c.owner = this;
        components.Add(c);
        return c;
    }

    public T AddComponent<T>() where T : Component
    {
        T c = (T)Attach((T)Activator.CreateInstance(typeof(T)));
        if (c is MonoBehaviour m)
        {
            Engine.TryAwake(m);
        }
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public void SetActive(bool value)
    {
        if (active != value)
        {
            active = value;
            // Only Awake runs for behaviours that become active; OnEnable and OnDisable are never
            // called here, unlike Unity.
            Engine.AwakeTree(this);
        }
    }

    // Calls the method on each component that has it (with value when it takes one parameter).
    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        // Messages reach components even on inactive objects here, and a missing receiver with
        // RequireReceiver throws; Unity sends nothing to inactive objects and only logs an error.
        bool received = false;
        foreach (Component c in components.ToArray())
        {
            MethodInfo method = Engine.Find(c.GetType(), methodName);
            if (method != null && !c.destroyed)
            {
                received = true;
                Engine.Invoke(c, method, value);
            }
        }
        if (!received && options == SendMessageOptions.RequireReceiver)
        {
            throw new InvalidOperationException("SendMessage " + methodName + " has no receiver on " + name);
        }
    }
}

public class Component : Object
{
    [NonSerialized] internal GameObject owner;

    public GameObject gameObject => owner;

    // A component's name is its GameObject's, as in Unity.
    public override string name
    {
        get => owner.name;
        set => owner.name = value;
    }

    public Transform transform => owner.transform;

    public T GetComponent<T>() => owner.GetComponent<T>();

    public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
    {
        owner.SendMessage(methodName, value, options);
    }
}

public class Behaviour : Component
{
    public bool enabled { get; set; } = true;
}

public class MonoBehaviour : Behaviour
{
    [NonSerialized] internal bool awoken;
    [NonSerialized] internal bool started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        // Starts even when the object is inactive; Unity refuses to start a coroutine on an
        // inactive GameObject and logs an error.
        var co = new Coroutine { owner = this, routine = routine };
        Engine.coroutines.Add(co);
        Engine.Advance(co);
        return co;
    }
}

public class Transform : Component
{
    [NonSerialized] internal Transform parentT;
    [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

    public Vector3 localPosition { get; set; }

    public Vector3 localScale { get; set; } = Vector3.one;

    public Transform parent
    {
        get => parentT;
        set
        {
            if (!ReferenceEquals(value, parentT))
            {
                // Keeps localPosition, so the world position moves with the new parent; Unity's
                // parent setter keeps the world position instead.
                Reparent(value);
                Engine.AwakeTree(gameObject);
            }
        }
    }

    internal void Detach()
    {
        if (parentT is null)
        {
            Engine.RemoveRef(Engine.roots, gameObject);
        }
        else
        {
            Engine.RemoveRef(parentT.children, this);
        }
    }

    internal void Reparent(Transform value)
    {
        Detach();
        parentT = value;
        if (value is null)
        {
            Engine.roots.Add(gameObject);
        }
        else
        {
            value.children.Add(this);
        }
    }

    public Vector3 position
    {
        get => parentT is null ? localPosition : parentT.TransformPoint(localPosition);
        set => localPosition = parentT is null ? value : parentT.InverseTransformPoint(value);
    }

    // The product of the local scales up the chain (no rotation here).
    private Vector3 LossyScale() => parentT is null ? localScale : Scale(localScale, parentT.LossyScale());

    private static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    public Vector3 TransformPoint(Vector3 local) => position + Scale(LossyScale(), local);

    public Vector3 InverseTransformPoint(Vector3 world)
    {
        Vector3 s = LossyScale();
        Vector3 d = world - position;
        return new Vector3(s.x == 0 ? 0 : d.x / s.x, s.y == 0 ? 0 : d.y / s.y, s.z == 0 ? 0 : d.z / s.z);
    }

    public int childCount => children.Count;

    public Transform GetChild(int index) => children[index];
}

public class Coroutine
{
    internal MonoBehaviour owner;
    internal IEnumerator routine;
    internal double resumeAt;
    internal int frame;
    internal bool done;
}

public class WaitForSeconds
{
    internal readonly float seconds;

    public WaitForSeconds(float seconds)
    {
        this.seconds = seconds;
    }
}

public class AsyncOperation
{
}

// Stand-in only: the frame loop that Unity runs, driven by the Player.
public static class Engine
{
    public const float DeltaTime = 1f / 60f;
    internal static readonly List<GameObject> roots = new List<GameObject>();
    internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
    private static readonly List<MonoBehaviour> pendingAwake = new List<MonoBehaviour>();
    private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();
    private static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
    internal static string pendingScene;
    internal static int frame;
    internal static double time;
    private const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static bool Loading { get; private set; }

    public static List<GameObject> Objects()
    {
        var list = new List<GameObject>();
        foreach (GameObject root in roots)
        {
            Collect(root.transform, list);
        }
        return list;
    }

    private static void Collect(Transform t, List<GameObject> list)
    {
        list.Add(t.gameObject);
        foreach (Transform child in t.children)
        {
            Collect(child, list);
        }
    }

    private static List<MonoBehaviour> Behaviours()
    {
        var list = new List<MonoBehaviour>();
        foreach (GameObject go in Objects())
        {
            foreach (Component c in go.components)
            {
                if (c is MonoBehaviour m)
                {
                    list.Add(m);
                }
            }
        }
        return list;
    }

    private static bool Runs(MonoBehaviour m) => !m.destroyed && m.awoken && m.enabled && m.owner.activeInHierarchy;

    public static void Step()
    {
        frame++;
        time += DeltaTime;
        Time.deltaTime = DeltaTime;
        List<MonoBehaviour> live = Behaviours();
        foreach (MonoBehaviour m in live)
        {
            if (!m.started && Runs(m))
            {
                m.started = true;
                if (Call(m, "Start", null) is IEnumerator routine)
                {
                    m.StartCoroutine(routine);
                }
            }
        }
        // No FixedUpdate or LateUpdate pass exists here, unlike Unity's frame.
        foreach (MonoBehaviour m in live)
        {
            if (m.started && Find(m.GetType(), "Update") != null && Runs(m))
            {
                Call(m, "Update", null);
            }
        }
        foreach (Coroutine co in coroutines.ToArray())
        {
            // Coroutines of a deactivated owner keep running here; Unity stops them when the
            // GameObject is set inactive.
            if (!co.done && !co.owner.destroyed && co.frame != frame && time + 1e-6 >= co.resumeAt)
            {
                Advance(co);
            }
        }
        coroutines.RemoveAll(co => co.done || co.owner.destroyed);
        Input.keys.Clear();
        if (pendingScene != null)
        {
            LoadScene();
        }
    }

    private static void LoadScene()
    {
        string scene = pendingScene;
        pendingScene = null;
        roots.Where(root => !root.kept).ToList().ForEach(DestroyTree);
        SceneManager.ActiveScene = scene;
        Loading = true;
        try
        {
            SceneManager.builders[scene]();
        }
        finally
        {
            Loading = false;
        }
        List<MonoBehaviour> deferred = pendingAwake.ToList();
        pendingAwake.Clear();
        deferred.ForEach(TryAwake);
    }

    public static void Pause(bool paused)
    {
        foreach (MonoBehaviour m in Behaviours().Where(m => !m.destroyed && m.awoken && m.owner.activeInHierarchy))
        {
            Call(m, "OnApplicationPause", paused);
        }
    }

    public static void Reset()
    {
        roots.ToList().ForEach(DestroyTree);
        coroutines.Clear();
        pendingAwake.Clear();
        pendingScene = null;
        Loading = false;
        frame = 0;
        time = 0;
        Time.deltaTime = 0;
        Input.touches = new Touch[0];
        Input.keys.Clear();
        SceneManager.ActiveScene = null;
        RenderTexture.active = null;
        PlayerPrefs.loadedPath = null;
    }

    internal static void TryAwake(MonoBehaviour m)
    {
        if (m.awoken || m.destroyed)
        {
            return;
        }
        if (Loading)
        {
            pendingAwake.Add(m);
        }
        else if (m.owner.activeInHierarchy)
        {
            m.awoken = true;
            Call(m, "Awake", null);
        }
    }

    // Awake for the components of go and its descendants that are now active in hierarchy.
    internal static void AwakeTree(GameObject go)
    {
        if (go.destroyed || !go.activeInHierarchy)
        {
            return;
        }
        foreach (Component c in go.components.ToArray())
        {
            if (c is MonoBehaviour m)
            {
                TryAwake(m);
            }
        }
        foreach (Transform child in go.transform.children.ToArray())
        {
            AwakeTree(child.gameObject);
        }
    }

    internal static void Advance(Coroutine co)
    {
        co.frame = frame;
        bool more;
        try
        {
            more = co.routine.MoveNext();
        }
        catch
        {
            co.done = true;
            throw;
        }
        if (!more)
        {
            co.done = true;
            return;
        }
        // Any other yielded value, including null, a nested IEnumerator or a Coroutine, just
        // resumes next frame; Unity waits for a nested routine to finish.
        co.resumeAt = co.routine.Current is WaitForSeconds wait ? time + wait.seconds : 0;
    }

    // The named method with at most one parameter, most derived first, private ones too.
    internal static MethodInfo Find(Type type, string name)
    {
        if (!methods.TryGetValue(type, out Dictionary<string, MethodInfo> byName))
        {
            methods[type] = byName = new Dictionary<string, MethodInfo>();
        }
        if (!byName.TryGetValue(name, out MethodInfo found))
        {
            for (Type t = type; found == null && t != null; t = t.BaseType)
            {
                found = t.GetMethods(Declared).FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            byName[name] = found;
        }
        return found;
    }

    internal static object Invoke(Component c, MethodInfo method, object arg)
    {
        object[] args = method.GetParameters().Length == 1 ? new[] { arg } : null;
        return method.Invoke(c, BindingFlags.DoNotWrapExceptions, null, args, null);
    }

    private static object Call(Component c, string name, object arg) => Find(c.GetType(), name) is MethodInfo m ? Invoke(c, m, arg) : null;

    internal static GameObject CopyTree(GameObject source, Transform parent, Dictionary<object, object> map)
    {
        var copy = new GameObject(source.name);
        if (parent is not null)
        {
            copy.transform.Reparent(parent);
        }
        copy.active = source.active;
        map[source] = copy;
        foreach (Component c in source.components)
        {
            map[c] = c is Transform ? copy.transform : copy.Attach((Component)Activator.CreateInstance(c.GetType()));
        }
        foreach (Transform child in source.transform.children)
        {
            CopyTree(child.gameObject, copy.transform, map);
        }
        return copy;
    }

    internal static void CopyFields(Component from, Component to, Dictionary<object, object> map)
    {
        Type type = from.GetType();
        if (!fields.TryGetValue(type, out FieldInfo[] list))
        {
            var found = new List<FieldInfo>();
            for (Type t = type; t != typeof(Object); t = t.BaseType)
            {
                // Private fields without NonSerialized are copied too, and arrays and objects
                // other than List<> are shared with the original; Unity's Instantiate copies only
                // public or [SerializeField] fields and duplicates serialized arrays and classes.
                found.AddRange(t.GetFields(Declared).Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false)));
            }
            fields[type] = list = found.ToArray();
        }
        foreach (FieldInfo f in list)
        {
            f.SetValue(to, Repoint(f.GetValue(from), map));
        }
    }

    private static object Repoint(object value, Dictionary<object, object> map)
    {
        if (value is Object o)
        {
            return map.TryGetValue(o, out object twin) ? twin : o;
        }
        if (value is IList list && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>))
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
            {
                copy.Add(item is Object ? Repoint(item, map) : item);
            }
            return copy;
        }
        return value;
    }

    internal static void DestroyTree(GameObject go)
    {
        if (go.destroyed)
        {
            return;
        }
        go.transform.Detach();
        Mark(go);
    }

    private static void Mark(GameObject go)
    {
        go.destroyed = true;
        foreach (Component c in go.components)
        {
            c.destroyed = true;
        }
        foreach (Transform child in go.transform.children)
        {
            Mark(child.gameObject);
        }
    }

    internal static void RemoveRef<T>(List<T> list, T item) where T : class
    {
        int i = list.FindLastIndex(x => ReferenceEquals(x, item));
        if (i >= 0)
        {
            list.RemoveAt(i);
        }
    }
}

public static class Time
{
    public static float deltaTime { get; internal set; }
}

public enum TouchPhase
{
    Began,
    Moved,
    Stationary,
    Ended,
    Canceled
}

public enum KeyCode
{
    None = 0,
    Escape = 27
}

public struct Touch
{
    public Vector2 position { get; set; }

    public TouchPhase phase { get; set; }

    public int fingerId { get; set; }
}

public static class Input
{
    internal static Touch[] touches = new Touch[0];
    internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();

    public static int touchCount => touches.Length;

    public static Touch GetTouch(int index) => touches[index];

    public static bool GetKeyDown(KeyCode key) => keys.Contains(key);

    // Stand-in only: the touches seen from the next frame step on, until set again.
    public static void SetTouches(params Touch[] touches) => Input.touches = (Touch[])touches?.Clone() ?? new Touch[0];

    // Stand-in only: the key is down during the next frame step.
    public static void PressKey(KeyCode key) => keys.Add(key);
}

public static class Screen
{
    public static int width { get; set; } = 640;

    public static int height { get; set; } = 1136;
}

public static class Application
{
    private static string persistent;
    private static string temporary;

    public static string persistentDataPath
    {
        get => persistent;
        set => persistent = Folder(value);
    }

    public static string temporaryCachePath
    {
        get => temporary;
        set => temporary = Folder(value);
    }

    private static string Folder(string path)
    {
        if (path != null)
        {
            Directory.CreateDirectory(path);
        }
        return path;
    }
}

// Values kept in PlayerPrefs.txt under persistentDataPath: a line "i KEY VALUE" or "s KEY VALUE",
// key and value %-escaped. Re-read when the folder changes; written on every change.
public static class PlayerPrefs
{
    internal static string loadedPath;
    private static readonly Dictionary<string, object> values = new Dictionary<string, object>();

    private static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");

    private static Dictionary<string, object> Values()
    {
        if (FilePath != loadedPath)
        {
            values.Clear();
            foreach (string[] p in (File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0]).Select(line => line.Split(' ')).Where(p => p.Length == 3))
            {
                string value = Uri.UnescapeDataString(p[2]);
                values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture) : value;
            }
            loadedPath = FilePath;
        }
        return values;
    }

    public static int GetInt(string key, int defaultValue) => Values().TryGetValue(key, out object v) && v is int i ? i : defaultValue;

    public static string GetString(string key, string defaultValue) => Values().TryGetValue(key, out object v) && v is string s ? s : defaultValue;

    public static void SetInt(string key, int value)
    {
        Values()[key] = value;
        Save();
    }

    public static void SetString(string key, string value)
    {
        Values()[key] = value ?? string.Empty;
        Save();
    }

    public static void Save()
    {
        File.WriteAllLines(FilePath, Values().Select(e => (e.Value is int ? "i " : "s ") + Uri.EscapeDataString(e.Key) + " "
            + Uri.EscapeDataString(Convert.ToString(e.Value, CultureInfo.InvariantCulture))));
    }
}

public static class Debug
{
    public static void Log(object message) => Console.Out.WriteLine(message);
}

public class Random
{
    private static readonly System.Random source = new System.Random();

    public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);

    public static int Range(int min, int max) => max > min ? source.Next(min, max) : min;
}

public class AudioClip : Object
{
}

public class AudioSource : Behaviour
{
    public void PlayOneShot(AudioClip clip)
    {
        // Prints the clip name instead of playing any sound, unlike Unity.
        if (clip is not null)
        {
            Console.Out.WriteLine("Sound: " + clip.name);
        }
    }
}

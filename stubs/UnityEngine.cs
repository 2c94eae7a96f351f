// Stand-in for the Unity engine: only what the scripts, the example and the tests call. GameObject.Frame
// plays the player loop. Nothing is drawn; physics is box overlaps and a ray that tests its end point;
// a parent's turn is not applied to its children; Destroy takes effect at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    static bool Alive(Object target) => target is not null && !target.destroyed;
    public static bool operator ==(Object a, Object b) => !(Alive(a) || Alive(b)) || ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    public static void Destroy(Object target)
    {
        target.destroyed = true;
        if (target is Component component)
            component.gameObject.components.Remove(component);
        if (target is not GameObject gameObject)
            return;
        GameObject.all.Remove(gameObject);
        foreach (var part in gameObject.components)
            part.destroyed = true;
        foreach (var child in gameObject.transform.children)
            Destroy(child.gameObject);
    }

    /// <summary>
    /// Builds a new object by running the layout again instead of copying the original, so later
    /// changes to the original, including SetActive(false), do not carry over, and
    /// worldPositionStays is ignored; Unity clones the original as it stands.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent = null, bool worldPositionStays = true)
    {
        var copy = original.layout();
        copy.transform.parent = parent;
        return copy;
    }

    public static T[] FindObjectsOfType<T>() => GameObject.all.Where(o => o.activeInHierarchy)
        .SelectMany(o => o.components.Prepend<Object>(o)).OfType<T>().ToArray();
}

public class GameObject : Object
{
    internal static List<GameObject> all = new();
    static List<(MonoBehaviour owner, IEnumerator routine, float due)> routines = new();
    static HashSet<(Collider2D, Collider2D)> touching = new();
    static float time;

    internal List<Component> components = new();
    public string tag;
    public int layer;
    public bool activeSelf = true;
    public Transform transform;
    public Func<GameObject> layout;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        all.Add(this);
    }

    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unity runs Awake on AddComponent for an active object; here nothing runs until Start at the
    /// next frame.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value) => activeSelf = value;
    public static GameObject Find(string name) => all.Find(o => o.activeInHierarchy && o.name == name);

    public static void Frame(float deltaTime = 0.125f)
    {
        StartAll();
        var colliders = FindObjectsOfType<Collider2D>();
        // Any two active colliders that overlap raise trigger messages both ways; Unity also needs
        // a Rigidbody2D and a trigger collider.
        var now = colliders.SelectMany(a => colliders.Where(b => a != b && a.Holds(b.transform.position, b.size))
            .Select(b => (a, b))).ToHashSet();
        foreach (var (self, other) in now.Except(touching))
            Send(self.gameObject, "OnTriggerEnter2D", other);
        foreach (var (self, other) in touching.Except(now))
            Send(self.gameObject, "OnTriggerExit2D", other);
        touching = now;
        foreach (var behaviour in FindObjectsOfType<MonoBehaviour>())
            Call(behaviour, "Update");
        StartAll();
        // A routine that yields null or WaitForEndOfFrame is queued as due now, so it resumes
        // again within this same loop; Unity resumes yield null on the next frame.
        for (int due; (due = routines.FindIndex(r => r.due <= time)) >= 0;)
        {
            var (owner, routine, _) = routines[due];
            routines.RemoveAt(due);
            Resume(owner, routine);
        }
        Input.Clear();
        time += deltaTime;
    }

    static void StartAll()
    {
        foreach (var behaviour in FindObjectsOfType<MonoBehaviour>().Where(b => !b.started))
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
    }

    static void Send(GameObject target, string message, Collider2D other)
    {
        foreach (var behaviour in target.components.OfType<MonoBehaviour>().ToList())
            Call(behaviour, message, other);
    }

    static void Call(MonoBehaviour behaviour, string message, params object[] args)
    {
        if (behaviour != null)
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(behaviour, args);
    }

    internal static void Resume(MonoBehaviour owner, IEnumerator routine)
    {
        if (owner != null && routine.MoveNext())
            routines.Add((owner, routine, time + ((routine.Current as WaitForSeconds)?.seconds ?? 0)));
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool started;
    public void StartCoroutine(IEnumerator routine) => GameObject.Resume(this, routine);
}

public record WaitForSeconds(float seconds);
public class WaitForEndOfFrame { }

public class Transform : Component
{
    Transform parentTransform;
    public List<Transform> children = new();
    public Vector3 localPosition;

    public Transform parent
    {
        get => parentTransform;
        // The local position is kept, so the world position shifts with the new parent; Unity's
        // setter keeps the world position.
        set
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }
    }

    Vector3 origin => parent == null ? default : parent.position;
    public Vector3 position { get => origin + localPosition; set => localPosition = value - origin; }
    public Transform Find(string name) => children.Find(child => child.gameObject.name == name);
}

public record struct Vector2(float x, float y)
{
    public static Vector2 up => new(0, 1);
    public static Vector2 down => new(0, -1);
    public static Vector2 left => new(-1, 0);
    public static Vector2 right => new(1, 0);
    public Vector2 normalized => this * (1 / MathF.Sqrt(x * x + y * y));
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public override string ToString() => $"({x}, {y})";
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
}

public record struct Color(float r, float g, float b, float a = 1)
{
    public static Color green => new(0, 1, 0);
}

public static class Mathf
{
    public static int Min(int a, int b) => Math.Min(a, b);
}

public enum KeyCode { W, A, S, D, R }

public static class Input
{
    public static Vector3 mousePosition;
    static HashSet<object> held = new(), down = new(), up = new();

    public static void Press(object keyOrButton)
    {
        held.Add(keyOrButton);
        down.Add(keyOrButton);
    }

    public static void Release(object keyOrButton)
    {
        held.Remove(keyOrButton);
        up.Add(keyOrButton);
    }

    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    public static bool GetMouseButton(int button) => held.Contains(button);
    public static bool GetMouseButtonDown(int button) => down.Contains(button);
    public static bool GetMouseButtonUp(int button) => up.Contains(button);

    internal static void Clear()
    {
        down.Clear();
        up.Clear();
    }
}

public class Camera
{
    public static Camera main = new();
    /// <summary>
    /// Returns the point unchanged, so mouse coordinates are world coordinates; Unity maps them
    /// through the camera.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

public class Rigidbody2D : Component { public float rotation; }
public class SpriteRenderer : Component { public Color color = new(1, 1, 1); }

public class Animator : Component
{
    public Dictionary<string, int> integers = new();
    public void SetInteger(string name, int value) => integers[name] = value;
}

public class Collider2D : Component
{
    public float size;

    internal bool Holds(Vector2 point, float extent)
    {
        var distance = (Vector2)transform.position - point;
        return Math.Abs(distance.x) < (size + extent) / 2 && Math.Abs(distance.y) < (size + extent) / 2;
    }
}

public record struct RaycastHit2D(Collider2D collider);

public struct LayerMask
{
    public int value;
    public static implicit operator int(LayerMask mask) => mask.value;
}

public static class Physics2D
{
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask) =>
        new(Object.FindObjectsOfType<Collider2D>().FirstOrDefault(collider =>
            (layerMask >> collider.gameObject.layer & 1) == 1 && collider.Holds(origin + direction * distance, 0)));
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void DrawRay(Vector3 start, Vector3 direction, Color color, float duration) { }
}

// Stand-in for Unity's engine (UnityEngine), not the engine itself: objects, GameObjects with their components and
// transforms, the assets that the plug-in loads, and a bundle read from the placeholder's text format. It keeps the
// hierarchy, copies it on Instantiate and runs Awake, Start and OnDestroy as Unity would; it draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    private string objectName = "";
    internal bool destroyed;

    public virtual string name { get => objectName; set => objectName = value; }

    // Unity's null check: false for null and for a destroyed object
    public static implicit operator bool(Object exists) => exists is not null && !exists.destroyed;

    // Copies the hierarchy under parent; references into it, also inside lists and arrays, point at the copies
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        var copies = new Dictionary<Object, Object>();
        var copy = CopyHierarchy(original, copies);
        copy.name = original.name + "(Clone)";
        foreach (var pair in copies)
        {
            if (pair.Key is Component and not Transform)
            {
                foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    field.SetValue(pair.Value, Remap(field.GetValue(pair.Key), copies));
                }
            }
        }
        copy.transform.SetParent(parent);
        if (copy.activeInHierarchy)
        {
            var components = copy.GetComponentsInChildren<Component>(true);
            Send(components, "Awake");
            // Unity calls Start later, before the copy's first frame update; this stub calls it
            // right after Awake, inside Instantiate.
            Send(components, "Start");
        }
        return copy;
    }

    public static void Destroy(GameObject gameObject)
    {
        var components = gameObject.GetComponentsInChildren<Component>(true);
        // Unity defers destruction to the end of the frame and sends OnDestroy only to objects
        // that were once active; this stub destroys at once and messages every component, inactive
        // ones included.
        Send(components, "OnDestroy");
        foreach (var component in components)
        {
            component.destroyed = component.gameObject.destroyed = true;
        }
        gameObject.transform.SetParent(null);
    }

    // No scene is loaded or unloaded here, so there is nothing to keep alive
    public static void DontDestroyOnLoad(Object target) { }

    internal static void Send(IEnumerable<Component> components, string message)
    {
        foreach (var component in components)
        {
            component.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    private static GameObject CopyHierarchy(GameObject original, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(original.name) { active = original.active };
        copies[original] = copy;
        copies[original.transform] = copy.transform;
        foreach (var component in original.components.Skip(1))
        {
            copies[component] = copy.Attach((Component)Activator.CreateInstance(component.GetType(), true));
        }
        foreach (var child in original.transform.children)
        {
            CopyHierarchy(child.gameObject, copies).transform.SetParent(copy.transform);
        }
        return copy;
    }

    private static object Remap(object value, Dictionary<Object, Object> copies)
    {
        if (value is Object obj && copies.TryGetValue(obj, out var copy)) return copy;
        if (value is not IList list) return value;
        var items = list.Cast<object>().Select(item => Remap(item, copies)).ToArray();
        if (list is Array)
        {
            var array = Array.CreateInstance(list.GetType().GetElementType(), items.Length);
            items.CopyTo(array, 0);
            return array;
        }
        var newList = (IList)Activator.CreateInstance(list.GetType());
        foreach (var item in items) newList.Add(item);
        return newList;
    }
}

public sealed class GameObject : Object
{
    // components[0] is always the transform
    internal readonly List<Component> components = [];
    internal bool active = true;

    public GameObject(string name)
    {
        this.name = name;
        Attach(new Transform());
    }

    public Transform transform => (Transform)components[0];
    public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Unity runs Awake on a first activation; this stub only sets the flag and sends no message.
    /// </summary>
    public void SetActive(bool value) => active = value;

    public T AddComponent<T>() where T : Component
    {
        var component = Attach((T)Activator.CreateInstance(typeof(T), true));
        if (activeInHierarchy)
        {
            Send([component], "Awake");
            Send([component], "Start");
        }
        return component;
    }

    internal T Attach<T>(T component) where T : Component
    {
        component.gameObject = this;
        components.Add(component);
        return component;
    }

    public T GetComponent<T>() => GetComponents<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

    public T[] GetComponentsInChildren<T>(bool includeInactive) =>
    [
        .. includeInactive || activeInHierarchy ? GetComponents<T>() : [],
        .. transform.children.SelectMany(child => child.gameObject.GetComponentsInChildren<T>(includeInactive)),
    ];
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }

    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public T[] GetComponents<T>() => gameObject.GetComponents<T>();

    // This object first, then up through its parents
    public T GetComponentInParent<T>()
    {
        for (var current = transform; current is not null; current = current.parent)
        {
            var component = current.GetComponent<T>();
            if (component is not null) return component;
        }
        return default;
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = [];

    public Transform parent { get; private set; }

    public Transform GetChild(int index) => children[index];

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    // Walks the children by name along "a/b/c"; null when one is missing
    public Transform Find(string path)
    {
        var current = this;
        foreach (var name in path.Split('/'))
        {
            current = current?.children.FirstOrDefault(child => child.name == name);
        }
        return current;
    }
}

public class MonoBehaviour : Component { }

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new();
}

public class Shader : Object { }
public class Material : Object { public Shader shader; }
public class Sprite : Object { }
public class Mesh : Object { }
public class Renderer : Component { }
public class SkinnedMeshRenderer : Renderer { public Transform[] bones = []; }
public class Light : Component { }

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
}

// Reads the placeholder format: a line an asset, "Type name"; the lines under a GameObject, indented a space a level,
// name its child transforms. Lines starting with '#' are comments. Each asset is named after its file name.
public class AssetBundle : Object
{
    private readonly Dictionary<string, Object> assets = [];

    public static AssetBundle LoadFromStream(Stream stream)
    {
        var bundle = new AssetBundle();
        var levels = new List<Transform>();
        using var reader = new StreamReader(stream);
        for (var line = reader.ReadLine(); line is not null; line = reader.ReadLine())
        {
            if (line.Trim().Length == 0 || line.StartsWith("#")) continue;
            var depth = line.Length - line.TrimStart(' ').Length;
            if (depth > 0)
            {
                var child = new GameObject(line.Trim()).transform;
                child.SetParent(levels[depth - 1]);
                levels.RemoveRange(depth, levels.Count - depth);
                levels.Add(child);
                continue;
            }
            var parts = line.Split([' '], 2);
            var name = Path.GetFileNameWithoutExtension(parts[1].Replace('\\', '/'));
            Object asset = parts[0] switch
            {
                "Material" => new Material(),
                "Sprite" => new Sprite(),
                "Mesh" => new Mesh(),
                "GameObject" => new GameObject(name),
                _ => throw new InvalidDataException($"Unknown asset type in \"{line}\""),
            };
            asset.name = name;
            bundle.assets[parts[1]] = asset;
            levels = asset is GameObject gameObject ? [gameObject.transform] : [];
        }
        return bundle;
    }

    /// <summary>
    /// Unity also finds an asset by its plain name; this stub matches only the exact path text
    /// written in the bundle file.
    /// </summary>
    public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var asset) ? asset as T : null;
}

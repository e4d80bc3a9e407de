/*
 * Utility methods for building skins. ClonePrefab makes inactive template copies kept under one
 * persistent holder, and the With helpers add and configure components in a fluent chain. The
 * ThrowIf helpers raise ElementException carrying an element index, and TryCatchThrow wraps any
 * failure in a FieldException labelled with a field name. The plugin's catch blocks unwrap these
 * two exception types to log which field and element failed.
 */
using System;
using UnityEngine;

namespace VicBoss;
public static class Helpers
{
    private static GameObject? prefabHolder;

    //creates an inactive clone of the gameObject and keeps it as a child to the PrefabHolder GameObject to be destroyed later
    public static GameObject ClonePrefab(GameObject gameObject)
    {
        if (!prefabHolder)
        {
            prefabHolder = new("PrefabHolder");
            UnityEngine.Object.DontDestroyOnLoad(prefabHolder);
            prefabHolder.SetActive(false);
        }

        // Under the inactive holder the clone is inactive in the hierarchy, so Awake on its added
        // components, such as RemoveClone and InsertBones, waits until a copy is instantiated into
        // an active scene.
        var clone = UnityEngine.Object.Instantiate(gameObject, prefabHolder.transform);
        clone.AddComponent<RemoveClone>();
        // Instantiate appended "(Clone)", so restoring the name lets RemoveClone trim each later
        // copy back to this name.
        clone.name = gameObject.name;
        return clone;
    }

    //Intercepts the child it gets so you can pass it to another call instead of making the currently running code messier
    public static Transform GetChild(this Transform transform, int index, out Transform child)
    {
        return child = transform.GetChild(index);
    }

    public static GameObject WithComponent<T>(this GameObject gameObject, Action<T>? modifier = null) where T : Component
    {
        var component = gameObject.AddComponent<T>();
        modifier?.Invoke(component);
        return gameObject;
    }

    public static GameObject WithTryComponent<T>(this GameObject gameObject, Action<T>? modifier = null) where T : Component
    {
        if (gameObject && !gameObject.GetComponent<T>())
        {
            var component = gameObject.AddComponent<T>();
            modifier?.Invoke(component);
        }
        return gameObject;
    }

    public static T ThrowIfEquals<T>(int index, string message, T value, T expected) where T : Enum
    {
        if (value.Equals(expected)) throw new ElementException(index, message);
        return value;
    }

    public static T ThrowIfOutOfBounds<T>(int index, string message, T[] array, int elementIndex) where T : class
    {
        if (array is null || array.Length <= elementIndex) throw new ElementException(index, message);
        return array[elementIndex];
    }

    public static T ThrowIfNull<T>(int index, string message, T value) where T : class
    {
        if (value is null) throw new ElementException(index, message);
        return value;
    }

    public static void TryCatchThrow(string message, Action action)
    {
        try
        {
            action?.Invoke();
        }
        catch (Exception e)
        {
            throw new FieldException(message, e);
        }
    }
}

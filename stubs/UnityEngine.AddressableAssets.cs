// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets): loads from the game's asset catalog, which the
// host fills, at once.
using System.Collections.Generic;

namespace UnityEngine.AddressableAssets;

public static class Addressables
{
    // The game's asset catalog: key to asset
    public static readonly Dictionary<object, object> catalog = [];

    public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) =>
        new(catalog.TryGetValue(key, out var asset) && asset is T found ? found : default);
}

public readonly struct AsyncOperationHandle<T>(T result)
{
    public T WaitForCompletion() => result;
}

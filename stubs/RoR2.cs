// Stand-in for the game's own types (namespace RoR2) that the plug-in uses: the skin definitions, the model's
// components, the body catalog, survivors, unlockables and the language. The host fills them as the game would.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Rendering;

namespace RoR2;

public class ModelSkinController : MonoBehaviour
{
    public SkinDef[] skins = [];
}

public class ModelLocator : MonoBehaviour
{
    public Transform modelTransform;
}

public class CharacterModel : MonoBehaviour
{
    public struct RendererInfo
    {
        public Material defaultMaterial;
        public ShadowCastingMode defaultShadowCastingMode;
        public bool ignoreOverlays, hideOnDeath, ignoresMaterialOverrides;
        public Renderer renderer;
    }
}

public class SkinDef : ScriptableObject
{
    public SkinDefParams skinDefParams;
    public string nameToken;
    public GameObject rootObject;
    public Sprite icon;
    public UnlockableDef unlockableDef;
    public SkinDef[] baseSkins;
}

public class SkinDefParams : ScriptableObject
{
    public GameObjectActivation[] gameObjectActivations;
    public CharacterModel.RendererInfo[] rendererInfos;
    public MeshReplacement[] meshReplacements;
    public LightInfo[] lightReplacements;
    public MinionSkinReplacement[] minionSkinReplacements;
    public ProjectileGhostReplacement[] projectileGhostReplacements;
}

public struct GameObjectActivation
{
    public GameObject gameObject, prefab;
    public bool shouldActivate, spawnPrefabOnModelObject;
    public Vector3 localPosition, localRotation, localScale;
}

public struct MeshReplacement
{
    public Mesh mesh;
    public Renderer renderer;
}

public struct LightInfo;
public struct MinionSkinReplacement;
public struct ProjectileGhostReplacement;

public class UnlockableDef : ScriptableObject
{
    public string cachedName;
}

public class SurvivorDef : ScriptableObject
{
    public GameObject bodyPrefab, displayPrefab;
}

// Runs the actions given to it once the resource is available, or at once after that
public class ResourceAvailability
{
    private Action pending;
    private bool available;

    public void CallWhenAvailable(Action action)
    {
        if (available) action();
        else pending += action;
    }

    public void MakeAvailable()
    {
        available = true;
        var actions = pending;
        pending = null;
        actions?.Invoke();
    }
}

public static class BodyCatalog
{
    private static GameObject[] bodyPrefabs = [];

    public static readonly ResourceAvailability availability = new();

    // The game's catalog init: takes the body prefabs, then makes the catalog available
    public static void SetBodyPrefabs(params GameObject[] prefabs)
    {
        bodyPrefabs = prefabs;
        availability.MakeAvailable();
    }

    public static GameObject FindBodyPrefab(string name) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == name);
}

public class Language(Dictionary<string, string> ownStrings)
{
    private readonly Dictionary<string, string> strings = [];

    // Not inlined, so that a hook on it is reached
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadStrings()
    {
        foreach (var pair in ownStrings) strings[pair.Key] = pair.Value;
    }

    public void SetStringByToken(string token, string localizedString) => strings[token] = localizedString;

    public string GetLocalizedStringByToken(string token) => strings.TryGetValue(token, out var text) ? text : token;
}

public static class Util
{
    // The names below root down to transform, joined by '/', so that root.Find(path) is transform
    public static string BuildPrefabTransformPath(Transform root, Transform transform)
    {
        var names = new List<string>();
        for (var current = transform; current != root; current = current.parent) names.Insert(0, current.name);
        return string.Join("/", names);
    }
}

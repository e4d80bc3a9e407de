/*
 * Registers a BepInEx plugin that adds one extra skin to the Bandit2 body, both on its in-game
 * model and on its lobby display model. Start loads an asset bundle embedded in the assembly,
 * hooks language loading to define the skin's name token, defers skin creation until the body
 * catalog is available, and gives the bundle's materials a shader loaded through Addressables.
 * CreateBandit2BodyBigBossDefinitionSkin builds a SkinDef from bundle assets, wrapping each field
 * group in Helpers.TryCatchThrow. AddBandit2BodyBigBossDefinitionSkin appends the result to each
 * model's ModelSkinController.skins and turns FieldException and ElementException into warnings
 * naming the field and element.
 */
using BepInEx;
using BepInEx.Logging;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;
using static RoR2.CharacterModel;

namespace VicBoss;

[BepInPlugin(MODUID, "Vic Boss", VERSION)]
public class VicBossPlugin : BaseUnityPlugin
{
    private const string MODUID = "com.BrariTra.VicBoss";
    private const string VERSION = "1.0.0";

    /// <summary>
    /// Set in Start; until then InstanceLogger yields null.
    /// </summary>
    internal static VicBossPlugin Instance { get; private set; } = null!;
    internal static ManualLogSource? InstanceLogger => Instance?.Logger;

    private static AssetBundle assetBundle = null!;

    private void Start()
    {
        Instance = this;

        using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("VicBoss.braritravicboss");
        // Every loader below reads assetBundle, so the bundle is loaded before the catalog
        // callback, the hook and the shader swap are set up.
        assetBundle = AssetBundle.LoadFromStream(stream);

        // FindBodyPrefab needs a populated body catalog, so skin creation waits for the catalog's
        // availability callback.
        BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);
        // Detours Language.LoadStrings, found by name through reflection; in LanguageLoadStrings
        // the first argument calls the original method and the second is the Language instance.
        HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new Action<Action<Language>, Language>(LanguageLoadStrings));

        ReplaceShaders();
    }

    private static readonly List<Material> materialsWithRoRShader = [];

    private static void ReplaceShaders()
    {
        // These are the four bundle materials that the renderer infos later load by the same
        // paths, so the body, pistol, shotgun and knife render with the game's standard shader.
        LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader", "Assets/Resources/BigBossMat.mat", "Assets/Resources/BBPatriot.mat", "Assets/Resources/BBSpas.mat", "Assets/Resources/BBKnife.mat");
    }

    private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
    {
        // WaitForCompletion blocks until the Addressables load finishes, so Start returns only
        // after the shader is available.
        var shader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

        foreach (var materialPath in materialPaths)
        {
            var material = assetBundle.LoadAsset<Material>(materialPath);
            material.shader = shader;
            materialsWithRoRShader.Add(material);
        }
    }

    private static void LanguageLoadStrings(Action<Language> orig, Language self)
    {
        // The original runs first, so this token is set after the loaded strings and overrides any
        // value they gave it, on every reload of the language.
        orig(self);
        self.SetStringByToken("BRARITRA_SKIN_BIGBOSSDEFINITION_NAME", "Vic Boss");
    }

    private static void BodyCatalogInit()
    {
        AddBandit2BodyBigBossDefinitionSkin();
    }

    /// <summary>
    /// Builds one SkinDef for the model rooted at mdl. It is called once for the in-game model and
    /// once for the lobby display model, so each gets its own SkinDef, SkinDefParams and bandana
    /// template. Each field group runs inside TryCatchThrow, so the first failure aborts the build
    /// with a FieldException labelled by that group.
    /// </summary>
    private static SkinDef CreateBandit2BodyBigBossDefinitionSkin(GameObject mdl, ModelSkinController skinController)
    {

        // These are various examples of fields you can change
        var renderers = mdl.GetComponentsInChildren<Renderer>(true);
        var lights = mdl.GetComponentsInChildren<Light>(true);

        var skinnedRendererPaths = new List<string>();

        // Paths are relative to mdl, which in both calls is the object holding the
        // ModelSkinController, the same root InsertBones searches from. This makes every skinned
        // renderer of the model a candidate for bone insertion.
        foreach (var meshRenderer in renderers)
        {
            if (meshRenderer is SkinnedMeshRenderer)
            {
                skinnedRendererPaths.Add(Util.BuildPrefabTransformPath(mdl.transform,meshRenderer.transform));
            }
        }


        // In 1.5, be sure to use ScriptableObject.CreateInstance to instantiate SkinDefs and SkinDefParams
        // Do not use "new SkinDef" or else your skin will not appear

        var skin = ScriptableObject.CreateInstance<SkinDef>();
        var skinParams = ScriptableObject.CreateInstance<SkinDefParams>();

        // Many fields in the API that don't have defaults will throw NullReferenceExceptions if they are not set

        skin.skinDefParams = skinParams;
        skin.name = "BigBossDefinition";
        // This token receives its display text in LanguageLoadStrings.
        skin.nameToken = "BRARITRA_SKIN_BIGBOSSDEFINITION_NAME";
        skin.rootObject = mdl;

        Helpers.TryCatchThrow("Icon", () =>
        {
            // LoadAsset returns null rather than throwing for a missing asset, so a wrong path
            // leaves the icon unset without an error.
            skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\VicBoss\\Icons\\BigBossDefinitionIcon.png");
        });
        // Unlockables can be left null, but then you have to be sure that the skin's SkinDef is stored in your desired body's SkinCatalog
        Helpers.TryCatchThrow("Unlockable Name", () =>
        {
            // FirstOrDefault yields null when no unlockable has that cached name.
            skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Vic Boss");
        });

        // Be sure to use the ModelSkinController and its skins array to get base skins like this, and not Resources or anything else
        // The Resources.Load method will load a brand new asset and create duplicate materials, which will break certain aspects of model skins
        Helpers.TryCatchThrow("Base Skins", () =>
        {
            // This runs before the new skin is appended, so index 0 is an existing skin;
            // ThrowIfOutOfBounds throws when the controller has no skins.
            skin.baseSkins = [
                Helpers.ThrowIfOutOfBounds(0, "Index 0 is out of bounds of skins array", skinController.skins, 0),
                ];
        });

        // These are your GameObjectActivations. They will activate or deactivate GameObjects after the model has loaded

        Helpers.TryCatchThrow("Game Object Activations", () =>
        {
            skinParams.gameObjectActivations = [
                new () {
                    // The head transform is set inactive, and a copy of the bandana template is
                    // spawned with the given local position, rotation and scale. A missing head
                    // makes ThrowIfNull throw before .gameObject is read.
                    gameObject = Helpers.ThrowIfNull(0, "There is no renderer at path \"BanditArmature/ROOT/base/stomach/chest/head\"", mdl.transform.Find("BanditArmature/ROOT/base/stomach/chest/head")).gameObject,
                    shouldActivate = false,
                    spawnPrefabOnModelObject = true,
                    localPosition = new Vector3(-6.883383E-15f, 0.09864785f, -4.656608E-10f),
                    localRotation = new Vector3(270.229f, 180.024f, 179.9761f),
                    localScale = new Vector3(1f, 1f, 1f),
                    prefab = Helpers.ClonePrefab(assetBundle.LoadAsset<GameObject>("Assets/Prefabs/bandana_base.prefab"))
                        .WithComponent<InsertBones>(c =>
                        {
                            // The modifier runs on the inactive template before any Awake, so
                            // these settings are in place when a spawned copy's InsertBones.Awake
                            // runs; renderers without the hat bone are skipped there.
                            c.rendererPaths.AddRange(skinnedRendererPaths);
                            c.afterPath = "BanditArmature/ROOT/base/stomach/chest/head/hat";

                            // The root goes first because InsertBones.OnDestroy finds the inserted
                            // block by its own transform.
                            var root = c.transform;
                            c.newBones.Add(root);

                            // Bones are added in this order: the root, its child 0, that child's
                            // chain through child 0 twice, then its child 1 and that child's child
                            // 0, six in all. This is also the order they take in each bones array.
                            // A missing child makes GetChild throw, which is reported under "Game
                            // Object Activations".
                            root.GetChild(0, out var b1);
                            c.newBones.Add(b1);
                            b1.GetChild(0, out var b2);
                            c.newBones.Add(b2);
                            b2.GetChild(0, out var b3);
                            c.newBones.Add(b3);

                            b1.GetChild(1, out var b4);
                            c.newBones.Add(b4);
                            b4.GetChild(0, out var b5);
                            c.newBones.Add(b5);
                        }),
                }
                ];
        });

        // Finally, change your model's renderers as you need
        Helpers.TryCatchThrow("Renderer Infos", () =>
        {
            // Each renderer is found by name among all renderers, inactive ones included. The
            // index given to ThrowIfNull is the entry's position, so a logged element number
            // points to the entry whose renderer was missing.
            skinParams.rendererInfos = [
                new () {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/BigBossMat.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Bandit2BodyMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2BodyMesh")),
                    hideOnDeath = false,
                    ignoresMaterialOverrides = false,
                },
                new () {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/BBPatriot.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"BanditPistolMesh\"", renderers.FirstOrDefault(r => r.name == "BanditPistolMesh")),
                    hideOnDeath = false,
                    ignoresMaterialOverrides = false,
                },
                new () {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/BBSpas.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"BanditShotgunMesh\"", renderers.FirstOrDefault(r => r.name == "BanditShotgunMesh")),
                    hideOnDeath = false,
                    ignoresMaterialOverrides = false,
                },
                new () {
                    defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Resources/BBKnife.mat"),
                    defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.On,
                    ignoreOverlays = false,
                    renderer = Helpers.ThrowIfNull(3, "There is no renderer with the name \"BladeMesh\"", renderers.FirstOrDefault(r => r.name == "BladeMesh")),
                    hideOnDeath = false,
                    ignoresMaterialOverrides = false,
                },
                ];
        });

        // If your model doesn't have a particular Mesh you want to replace, you can set it null here
        // The renderer is what determines which mesh is replaced

        Helpers.TryCatchThrow("MeshReplacements", () =>
        {
            // Indexes 0 to 7 again follow array position. The body, pistol, shotgun and blade
            // renderers also appear in the renderer infos, so both their mesh and their material
            // change.
            skinParams.meshReplacements = [
                new () {
                    mesh = null,
                    renderer = Helpers.ThrowIfNull(0, "There is no renderer with the name \"Bandit2AccessoriesMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2AccessoriesMesh")),
                },
                new () {
                    mesh = null,
                    renderer = Helpers.ThrowIfNull(1, "There is no renderer with the name \"Bandit2ArmsMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2ArmsMesh")),
                },
                new () {
                    mesh = null,
                    renderer = Helpers.ThrowIfNull(2, "There is no renderer with the name \"Bandit2CoatMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2CoatMesh")),
                },
                new () {
                    mesh = null,
                    renderer = Helpers.ThrowIfNull(3, "There is no renderer with the name \"Bandit2HatMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2HatMesh")),
                },
                new () {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\VicBoss\\Meshes\\spas.mesh"),
                    renderer = Helpers.ThrowIfNull(4, "There is no renderer with the name \"BanditShotgunMesh\"", renderers.FirstOrDefault(r => r.name == "BanditShotgunMesh")),
                },
                new () {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\VicBoss\\Meshes\\patriot.mesh"),
                    renderer = Helpers.ThrowIfNull(5, "There is no renderer with the name \"BanditPistolMesh\"", renderers.FirstOrDefault(r => r.name == "BanditPistolMesh")),
                },
                new () {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\VicBoss\\Meshes\\bigboss.mesh"),
                    renderer = Helpers.ThrowIfNull(6, "There is no renderer with the name \"Bandit2BodyMesh\"", renderers.FirstOrDefault(r => r.name == "Bandit2BodyMesh")),
                },
                new () {
                    mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\VicBoss\\Meshes\\bossknife.mesh"),
                    renderer = Helpers.ThrowIfNull(7, "There is no renderer with the name \"BladeMesh\"", renderers.FirstOrDefault(r => r.name == "BladeMesh")),
                },
                ];
        });

        Helpers.TryCatchThrow("Light Infos", () =>
        {
            // The remaining replacement lists are set to empty arrays rather than left null.
            skinParams.lightReplacements = [];
        });

        Helpers.TryCatchThrow("Minion Skin Replacements", () =>
        {
            skinParams.minionSkinReplacements = [];
        });

        Helpers.TryCatchThrow("Projectile Ghost Replacements", () =>
        {
            skinParams.projectileGhostReplacements = [];
        });

        return skin;
    }

    /// <summary>
    /// Adds the skin to the Bandit2 body's model, then, in a second independent try block, to its
    /// survivor's lobby display model. A failure caught by the first catch blocks still lets the
    /// lobby attempt run. Each early return, however, ends the whole method, so a missing
    /// ModelLocator or controller on the body also skips the lobby skin.
    /// </summary>
    private static void AddBandit2BodyBigBossDefinitionSkin()
    {
        var bodyPrefabPath = "Bandit2Body";
        var skinName = "BigBossDefinition";

        var bodyPrefab = BodyCatalog.FindBodyPrefab(bodyPrefabPath);
        // FindBodyPrefab gives null for an unknown name, and returning here skips both skins.
        if (!bodyPrefab)
        {
            InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyPrefabPath}\" doesn't exist");
            return;
        }

        try
        {
            var modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            if (!modelLocator)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabPath}\" because it doesn't have \"ModelLocator\" component");
                return;
            }

            // A null modelTransform throws here and reaches the general catch below.
            var model = modelLocator.modelTransform.gameObject;

            var skinController = model ? model.GetComponent<ModelSkinController>() : null;

            if (!skinController)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabPath}\" because it doesn't have \"ModelSkinController\" component");
                return;
            }

            var skin = CreateBandit2BodyBigBossDefinitionSkin(model, skinController);

            // Resizing the skins field by ref grows the controller's own array. The new skin takes
            // the last slot: with 3 existing skins it lands at index 3, leaving the base skin at
            // index 0 untouched.
            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;
        }
        catch (FieldException e)
        {
            // TryCatchThrow put the field label in Message; when the inner exception is an
            // ElementException, its Index names the failing entry within that field.
            if (e.InnerException is ElementException ee)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabPath}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                InstanceLogger.LogWarning(ee.Message);
                InstanceLogger.LogError(e.InnerException);
            }
            else
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabPath}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
        } catch (Exception e)
        {
            // Exceptions thrown outside TryCatchThrow, such as from the model lookup, arrive here
            // without a field label.
            InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyPrefabPath}\"");
            InstanceLogger.LogError(e);
        }

        try { 
            // The survivor is matched by reference to the same body prefab.
            var survivorDef = ContentManager.survivorDefs.FirstOrDefault(d => d.bodyPrefab == bodyPrefab);
            // These are also added to survivor defs to allow them to work in the lobby
            // Refer to the Risky Mod Tool implementation to see how to do this
            if (!survivorDef)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabPath}\" because SurvivorDef doesn't exist");
                return;
            }

            // The lobby controller may sit on a child of the display prefab, so it is searched for
            // among its children.
            var skinController = survivorDef.displayPrefab.GetComponentInChildren<ModelSkinController>();

            if (!skinController)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabPath}\" because it doesn't have \"ModelSkinController\" component");
                return;
            }

            // The controller's own object is the model root here, so transform paths such as the
            // head and hat bones must resolve from it.
            var skin = CreateBandit2BodyBigBossDefinitionSkin(skinController.gameObject, skinController);
            Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
            skinController.skins[skinController.skins.Length - 1] = skin;
        }
        catch (FieldException e)
        {
            if (e.InnerException is ElementException ee)
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabPath}\"");
                InstanceLogger!.LogWarning($"Field causing issue: {e.Message}, element: {ee.Index}");
                InstanceLogger.LogWarning(ee.Message);
                InstanceLogger.LogError(e.InnerException);
            }
            else
            {
                InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabPath}\"");
                InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
                InstanceLogger.LogError(e.InnerException);
            }
        }
        catch (Exception e)
        {
            InstanceLogger!.LogWarning($"Failed to add \"{skinName}\" lobby skin to \"{bodyPrefabPath}\"");
            InstanceLogger.LogError(e);
        }
    }
}

using System;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.Rendering;
using VicBoss;
using VicBoss.Example;
using Xunit;
using Object = UnityEngine.Object;

// The plug-in's state is static, so tests run one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VicBoss.Tests;

public class VicBossTests
{
    /// <summary>
    /// Expected bone names in order, both in the prefab's inserted bones and in each renderer's
    /// bone list after the spawn.
    /// </summary>
    private static readonly string[] BandanaBones = ["bandana_base", "bandana_1", "bandana_2", "bandana_3", "bandana_4", "bandana_5"];

    // The host's order: the game's content, the body catalog, then the plug-in as BepInEx adds it; returns its log
    private static (GameContent game, string log) Start(Action<GameContent>? change = null, GameObject[]? bodies = null)
    {
        // The change runs before the catalog is filled and before the plug-in starts, so tests can
        // break the content the plug-in reads.
        var game = new GameContent();
        change?.Invoke(game);
        BodyCatalog.SetBodyPrefabs(bodies ?? [game.Body]);
        var console = Console.Out;
        var log = new StringWriter();
        // The plug-in writes its warnings to the console, so swapping the writer lets the test
        // return them; the finally block restores it even when the plug-in throws.
        Console.SetOut(log);
        try
        {
            // The new object is active, so in the stub AddComponent runs the plug-in's Awake and
            // Start right here, inside the capture.
            new GameObject("BepInEx_Manager").AddComponent<VicBossPlugin>();
        }
        finally
        {
            Console.SetOut(console);
        }
        return (game, log.ToString());
    }

    private static SkinDef[] Skins(GameObject model) => model.GetComponent<ModelSkinController>().skins;
    private static GameObject LobbyModel(GameContent game) => game.Display.GetComponentInChildren<ModelSkinController>().gameObject;
    private static string[] Names(Transform[] bones) => [.. bones.Select(bone => bone.name)];

    [Fact]
    public void Start_GivesTheFourMaterialsTheGameShader()
    {
        // Index 0 is the game's default skin and index 1 the appended one, as the catalog test
        // below checks.
        var (game, _) = Start();
        var materials = Skins(game.Model)[1].skinDefParams.rendererInfos.Select(info => info.defaultMaterial).ToArray();
        Assert.Equal(["BigBossMat", "BBPatriot", "BBSpas", "BBKnife"], materials.Select(material => material.name));
        Assert.All(materials, material => Assert.Same(game.Shader, material.shader));
    }

    [Fact]
    public void LanguageLoad_SetsSkinNameOverTheLanguagesOwn()
    {
        var (game, _) = Start();
        // The strings are loaded after the plug-in started, so the skin token must survive the
        // language's own load while an unrelated token keeps the game's text.
        game.Language.LoadStrings();
        Assert.Equal("Vic Boss", game.Language.GetLocalizedStringByToken("BRARITRA_SKIN_BIGBOSSDEFINITION_NAME"));
        Assert.Equal("Bandit", game.Language.GetLocalizedStringByToken("BANDIT2_BODY_NAME"));
    }

    [Fact]
    public void CatalogReady_AppendsInGameSkinWithEveryField()
    {
        // Two unlockables are given so that matching the second one proves the skin picks by name
        // rather than taking the first.
        var unlockables = new[] { "Other", "Vic Boss" }.Select(name =>
        {
            var unlockable = ScriptableObject.CreateInstance<UnlockableDef>();
            unlockable.cachedName = name;
            return unlockable;
        }).ToArray();
        var (game, log) = Start(_ => ContentManager.unlockableDefs = unlockables);

        var skins = Skins(game.Model);
        Assert.Equal(["skinBandit2Default", "BigBossDefinition"], skins.Select(skin => skin.name));
        var skin = skins[1];
        Assert.Equal("BRARITRA_SKIN_BIGBOSSDEFINITION_NAME", skin.nameToken);
        Assert.Same(game.Model, skin.rootObject);
        Assert.Equal("BigBossDefinitionIcon", skin.icon.name);
        Assert.Same(unlockables[1], skin.unlockableDef);
        Assert.Equal([skins[0]], skin.baseSkins);

        var parameters = skin.skinDefParams;
        Assert.Equal(["Bandit2BodyMesh BigBossMat", "BanditPistolMesh BBPatriot", "BanditShotgunMesh BBSpas", "BladeMesh BBKnife"],
            parameters.rendererInfos.Select(info => $"{info.renderer.name} {info.defaultMaterial.name}"));
        Assert.All(parameters.rendererInfos, info => Assert.Equal(ShadowCastingMode.On, info.defaultShadowCastingMode));
        // A replacement whose mesh is null prints nothing after the space, so the first four
        // entries here carry no mesh.
        Assert.Equal(["Bandit2AccessoriesMesh ", "Bandit2ArmsMesh ", "Bandit2CoatMesh ", "Bandit2HatMesh ", "BanditShotgunMesh spas",
            "BanditPistolMesh patriot", "Bandit2BodyMesh bigboss", "BladeMesh bossknife"],
            parameters.meshReplacements.Select(replacement => $"{replacement.renderer.name} {replacement.mesh?.name}"));

        var activation = Assert.Single(parameters.gameObjectActivations);
        Assert.Same(game.Model.transform.Find("BanditArmature/ROOT/base/stomach/chest/head").gameObject, activation.gameObject);
        Assert.False(activation.shouldActivate);
        Assert.True(activation.spawnPrefabOnModelObject);
        // Vector3 is a struct, so Equal compares the three floats field by field and these exact
        // values must match.
        Assert.Equal(new Vector3(-6.883383E-15f, 0.09864785f, -4.656608E-10f), activation.localPosition);
        Assert.Equal(new Vector3(270.229f, 180.024f, 179.9761f), activation.localRotation);
        Assert.Equal(new Vector3(1f, 1f, 1f), activation.localScale);
        Assert.Equal("bandana_base", activation.prefab.name);
        var insertBones = activation.prefab.GetComponent<InsertBones>();
        Assert.Equal(GameContent.HatPath, insertBones.afterPath);
        Assert.Equal(GameContent.RendererNames[..5], insertBones.rendererPaths);
        Assert.Equal(BandanaBones, Names([.. insertBones.newBones]));

        Assert.Empty(parameters.lightReplacements);
        Assert.Empty(parameters.minionSkinReplacements);
        Assert.Empty(parameters.projectileGhostReplacements);
        // A skin built without trouble leaves the captured log empty.
        Assert.Empty(log);
    }

    [Fact]
    public void CatalogReady_AppendsLobbySkinBuiltAnew()
    {
        var (game, _) = Start();
        var model = LobbyModel(game);
        var skins = Skins(model);
        Assert.Equal(["skinBandit2Default", "BigBossDefinition"], skins.Select(skin => skin.name));
        var skin = skins[1];
        // The lobby skin is a separate object with its own prefab, rooted at the lobby model
        // rather than shared with the in-game one.
        Assert.NotSame(Skins(game.Model)[1], skin);
        Assert.Same(model, skin.rootObject);
        Assert.Equal([skins[0]], skin.baseSkins);
        Assert.Same(model.transform.Find("Bandit2BodyMesh").GetComponent<Renderer>(), skin.skinDefParams.rendererInfos[0].renderer);
        Assert.NotSame(Skins(game.Model)[1].skinDefParams.gameObjectActivations[0].prefab, skin.skinDefParams.gameObjectActivations[0].prefab);
    }

    [Fact]
    public void BandanaSpawn_InsertsBonesAfterHat_DestroyRemovesThem()
    {
        var (game, _) = Start();
        var renderers = game.Model.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        // A renderer whose bones lack hat is left alone
        var arms = renderers.Single(renderer => renderer.name == "Bandit2ArmsMesh");
        // Cutting the arms' bones down to head alone removes hat, the anchor after which the
        // bandana bones go.
        arms.bones = [arms.bones[0]];
        var activation = Skins(game.Model)[1].skinDefParams.gameObjectActivations[0];

        var bandana = Object.Instantiate(activation.prefab, activation.gameObject.transform);
        // Before the spawn each renderer holds head, hat and chest, so the six bandana bones land
        // between hat and chest.
        Assert.All(renderers.Except([arms]), renderer => Assert.Equal(["head", "hat", .. BandanaBones, "chest"], Names(renderer.bones)));
        // Index 2 is the first inserted bone, which is the bandana root itself.
        Assert.Same(bandana.transform, renderers[0].bones[2]);
        Assert.Equal(["head"], Names(arms.bones));

        // In the stub Destroy sends OnDestroy at once, so the bones are already removed when the
        // next assertion runs.
        Object.Destroy(bandana);
        Assert.All(renderers.Except([arms]), renderer => Assert.Equal(["head", "hat", "chest"], Names(renderer.bones)));
        Assert.Equal(["head"], Names(arms.bones));
    }

    [Fact]
    public void AddDynamicColliders_AddsCollidersAtItsPathsToEachBone_SkipsMissingPath()
    {
        // The model is built without the plug-in, so only the colliders added here exist.
        var model = GameContent.BuildModel();
        var head = model.transform.Find("BanditArmature/ROOT/base/stomach/chest/head");
        // The colliders sit on head and hat, matching the first and last listed paths, and the
        // order of this array is the order expected on each bone.
        var colliders = new[] { head, head.Find("hat") }.Select(bone => bone.gameObject.AddComponent<DynamicBoneCollider>()).ToArray();
        var prefab = Helpers.ClonePrefab(new GameObject("hair"))
            .WithComponent<DynamicBone>()
            .WithComponent<DynamicBone>()
            .WithComponent<AddDynamicColliders>(component =>
                component.paths.AddRange(["BanditArmature/ROOT/base/stomach/chest/head", "missing", GameContent.HatPath]));

        // Instantiating runs Awake and Start, so both DynamicBone components get colliders for the
        // paths that resolve, and "missing" adds none.
        var hair = Object.Instantiate(prefab, head);
        var bones = hair.GetComponents<DynamicBone>();
        Assert.Equal(2, bones.Length);
        Assert.All(bones, bone => Assert.Equal(colliders, bone.m_Colliders));
    }

    [Fact]
    public void ClonePrefab_KeepsInactiveCopyUnderHolder_InstanceDropsClone()
    {
        var original = new GameObject("bandana");
        var prefab = Helpers.ClonePrefab(original);
        Assert.Equal("bandana", prefab.name);
        Assert.Equal("PrefabHolder", prefab.transform.parent.name);
        Assert.False(prefab.activeInHierarchy);
        // Two clones share one holder, so prefabs are gathered under a single parent.
        Assert.Same(prefab.transform.parent, Helpers.ClonePrefab(original).transform.parent);

        var instance = Object.Instantiate(prefab, new GameObject("head").transform);
        // The stub's Instantiate names the copy "bandana(Clone)", so the plain name shows the copy
        // is renamed while it wakes or starts.
        Assert.Equal("bandana", instance.name);
    }

    [Theory]
    [InlineData("BladeMesh", "Renderer Infos", 3)]
    [InlineData("Bandit2HatMesh", "MeshReplacements", 3)]
    public void MissingRenderer_ReportsFieldAndElement_LeavesSkinsUnchanged(string renderer, string field, int element)
    {
        // Renaming one renderer makes its lookup fail; BladeMesh is the fourth renderer info and
        // Bandit2HatMesh the fourth mesh replacement, so both report element 3.
        var (game, log) = Start(game => game.Model.transform.Find(renderer).name = "Renamed");
        Assert.Contains($"[Warning:Vic Boss] Failed to add \"BigBossDefinition\" skin to \"Bandit2Body\"", log);
        Assert.Contains($"[Warning:Vic Boss] Field causing issue: {field}, element: {element}", log);
        // A failed build appends nothing, leaving only the default skin.
        Assert.Single(Skins(game.Model));
    }

    [Fact]
    public void EmptySkins_ReportsBaseSkinsElementZero()
    {
        // With no skins there is no default to use as base, so the report names Base Skins at
        // element 0 and the list stays empty.
        var (game, log) = Start(game => game.Model.GetComponent<ModelSkinController>().skins = []);
        Assert.Contains("Field causing issue: Base Skins, element: 0", log);
        Assert.Empty(Skins(game.Model));
    }

    [Fact]
    public void MissingBodyOrModelLocator_Warns_AddsNoSkin()
    {
        // With no body in the catalog, the lobby model also keeps only its default skin.
        var (game, log) = Start(bodies: []);
        Assert.Contains("[Warning:Vic Boss] Failed to add \"BigBossDefinition\" skin because \"Bandit2Body\" doesn't exist", log);
        Assert.Single(Skins(LobbyModel(game)));

        (game, log) = Start(bodies: [new GameObject("Bandit2Body")]);
        Assert.Contains("to \"Bandit2Body\" because it doesn't have \"ModelLocator\" component", log);
        Assert.Single(Skins(LobbyModel(game)));
    }

    [Fact]
    public void MissingSurvivorDef_Warns_KeepsInGameSkin()
    {
        // Without a SurvivorDef only the lobby skin is skipped, and the in-game model still gets
        // its second skin.
        var (game, log) = Start(_ => ContentManager.survivorDefs = []);
        Assert.Contains("lobby skin to \"Bandit2Body\" because SurvivorDef doesn't exist", log);
        Assert.Equal(2, Skins(game.Model).Length);
    }
}

using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace VicBoss.Example;

// The game's content as the example host builds it: the Bandit2 body and its model, the survivor with a display model
// of its own, the HGStandard shader in the asset catalog and a language with its own strings. The tests reuse it.
public class GameContent
{
    private const string ShaderKey = "RoR2/Base/Shaders/HGStandard.shader";
    public const string HatPath = "BanditArmature/ROOT/base/stomach/chest/head/hat";

    // The Bandit2 meshes are skinned, the weapons are plain renderers
    public static readonly string[] RendererNames = ["Bandit2BodyMesh", "Bandit2AccessoriesMesh", "Bandit2ArmsMesh",
        "Bandit2CoatMesh", "Bandit2HatMesh", "BanditPistolMesh", "BanditShotgunMesh", "BladeMesh"];

    public readonly GameObject Body = new("Bandit2Body");
    public readonly GameObject Model = BuildModel();
    public readonly GameObject Display = new("Bandit2Display");
    public readonly Shader Shader = new() { name = "HGStandard" };
    public readonly Language Language = new(new()
    {
        ["BANDIT2_BODY_NAME"] = "Bandit",
        ["BRARITRA_SKIN_BIGBOSSDEFINITION_NAME"] = "BigBossDefinition",
    });

    public GameContent()
    {
        Model.transform.SetParent(Body.transform);
        Body.AddComponent<ModelLocator>().modelTransform = Model.transform;
        BuildModel().transform.SetParent(Display.transform);
        var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
        survivor.bodyPrefab = Body;
        survivor.displayPrefab = Display;
        ContentManager.survivorDefs = [survivor];
        Addressables.catalog[ShaderKey] = Shader;
    }

    // A model holding one default skin, the armature down to the hat and the renderers; each skinned renderer's bones
    // are head, hat and chest, so one bone follows hat
    public static GameObject BuildModel()
    {
        var model = new GameObject("mdlBandit2");
        var skin = ScriptableObject.CreateInstance<SkinDef>();
        skin.name = "skinBandit2Default";
        model.AddComponent<ModelSkinController>().skins = [skin];

        var hat = model.transform;
        foreach (var name in HatPath.Split('/')) hat = AddChild(hat, name).transform;
        var head = hat.parent;
        foreach (var name in RendererNames)
        {
            var child = AddChild(model.transform, name);
            if (name.StartsWith("Bandit2")) child.AddComponent<SkinnedMeshRenderer>().bones = [head, hat, head.parent];
            else child.AddComponent<Renderer>();
        }
        return model;
    }

    private static GameObject AddChild(Transform parent, string name)
    {
        var child = new GameObject(name);
        child.transform.SetParent(parent);
        return child;
    }
}

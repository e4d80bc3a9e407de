using System;
using System.Linq;
using RoR2;
using UnityEngine;
using VicBoss;
using VicBoss.Example;

// The example host: builds the game's content, adds the plug-in as BepInEx would, then plays the game's part
var game = new GameContent();
new GameObject("BepInEx_Manager").AddComponent<VicBossPlugin>();
BodyCatalog.SetBodyPrefabs(game.Body);
game.Language.LoadStrings();

var skins = game.Model.GetComponent<ModelSkinController>().skins;
var lobbySkins = game.Display.GetComponentInChildren<ModelSkinController>().skins;
var skin = skins[^1];
foreach (var info in skin.skinDefParams.rendererInfos)
{
    Console.WriteLine($"Material {info.defaultMaterial.name}: shader {info.defaultMaterial.shader?.name}");
}
Console.WriteLine($"In-game skins: {Names(skins)}");
Console.WriteLine($"Lobby skins: {Names(lobbySkins)}");
Console.WriteLine($"{skin.nameToken}: {game.Language.GetLocalizedStringByToken(skin.nameToken)}");

// The game spawns the skin's activation prefab on its model object, the head, and destroys it with the model
var bodyMesh = game.Model.transform.Find("Bandit2BodyMesh").GetComponent<SkinnedMeshRenderer>();
void PrintBones(string when) => Console.WriteLine($"Bandit2BodyMesh bones {when}: {Names(bodyMesh.bones)}");
PrintBones("before the spawn");
var activation = skin.skinDefParams.gameObjectActivations[0];
var bandana = UnityEngine.Object.Instantiate(activation.prefab, activation.gameObject.transform);
PrintBones("while spawned");
UnityEngine.Object.Destroy(bandana);
PrintBones("after the destroy");

static string Names(UnityEngine.Object[] objects) => string.Join(", ", objects.Select(o => o.name));

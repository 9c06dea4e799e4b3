// The host's part: does what BepInEx and Risk of Rain 2 would do with the plugin, then prints each body's skins.
using RoR2;
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using WindieMod;

// Started before the catalog is filled, so anything queued on BodyCatalog.availability runs once
// SetBodyPrefabs makes it available.
Host.StartPlugin();
var bodyNames = args.Length > 0 ? args : new[] { "CommandoBody", "RailgunnerBody" };
BodyCatalog.SetBodyPrefabs(bodyNames.Select(bodyName => Host.Body(bodyName, 4)).ToArray());
var language = new Language();
// Loaded after the plugin starts, so a hook on LoadStrings is already in place; an unknown token
// prints as the token itself.
language.LoadStrings();

for (int i = 0; i < bodyNames.Length; i++)
{
	Console.WriteLine(bodyNames[i]);
	foreach (var skin in BodyCatalog.skins[i])
	{
		Console.WriteLine($"\t{skin.name}: {language.GetLocalizedStringByToken(skin.nameToken)}");
		foreach (var info in skin.rendererInfos)
		{
			// Each renderer info needs a replacement for the same renderer; otherwise
			// FirstOrDefault gives a default struct whose mesh is null.
			var mesh = skin.meshReplacements.FirstOrDefault(replacement => replacement.renderer == info.renderer).mesh;
			Console.WriteLine($"\t\t{info.renderer.name}: {mesh.name}, {info.defaultMaterial.name}, {info.defaultMaterial.shader.name}");
		}
	}
}

public static class Host
{
	public static void StartPlugin()
	{
		var plugin = new GameObject("BepInEx_Manager").AddComponent<WindieModPlugin>();
		typeof(WindieModPlugin).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(plugin, null);
	}

	// A body prefab whose model holds the renderers and a ModelSkinController with a default skin.
	public static GameObject Body(string bodyName, int rendererCount)
	{
		var model = new GameObject(bodyName + "Model");
		for (int i = 0; i < rendererCount; i++)
		{
			model.AddComponent<Renderer>().name = "Renderer" + i;
		}
		model.AddComponent<ModelSkinController>().skins = [new SkinDef { name = "Default", nameToken = "Default", rendererInfos = [] }];
		var body = new GameObject(bodyName);
		body.AddComponent<ModelLocator>().modelTransform = model.transform;
		return body;
	}
}

// Plain stand-ins for the hosts of WindieMod: UnityEngine (the Unity engine), RoR2 (the game Risk of Rain 2), BepInEx (the plugin loader);
// and MonoMod.RuntimeDetour.HookGen, a replacement for MonoMod's hook manager that detours through Harmony.
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		/// <summary>
		/// In this stub this gives false only for null, unlike Unity, which also gives false for an
		/// object that has been destroyed.
		/// </summary>
		public static implicit operator bool(Object exists) => exists is object;
	}

	public class GameObject : Object
	{
		private readonly List<Component> components = new();

		public GameObject(string name) => this.name = name;

		public Transform transform => GetComponent<Transform>() ?? AddComponent<Transform>();

		public T AddComponent<T>() where T : Component, new()
		{
			var component = new T { gameObject = this };
			components.Add(component);
			return component;
		}

		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

		/// <summary>
		/// This stub returns only this object's own components and ignores includeInactive, unlike
		/// Unity, which also searches the object's children.
		/// </summary>
		public T[] GetComponentsInChildren<T>(bool includeInactive) => components.OfType<T>().ToArray();
	}

	public class Component : Object
	{
		public GameObject gameObject;
	}

	public class Transform : Component { }

	public class MonoBehaviour : Component { }

	public class Renderer : Component { }

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	public class Shader : Object { }

	public class Material : Object
	{
		public Shader shader;
	}

	public class Sprite : Object { }

	public class Mesh : Object { }

	// Holds a blank asset for each name that the bundle's file lists, one a line.
	public class AssetBundle : Object
	{
		private Dictionary<string, Object> assets;

		public static AssetBundle LoadFromStream(Stream stream) => new AssetBundle { assets = new StreamReader(stream).ReadToEnd().Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries).ToDictionary(assetName => assetName, assetName => (Object)null) };

		public T LoadAsset<T>(string name) where T : Object, new() => assets.TryGetValue(name, out var asset) ? (T)(assets[name] = asset ?? new T { name = name }) : null;
	}
}

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { TwoSided = 2 }
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		/// <summary>
		/// This stub returns a new blank object named after the key, whatever the key is, unlike
		/// Addressables, which loads the asset the key points to.
		/// </summary>
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(string key) where T : Object, new() => new AsyncOperationHandle<T>(new T { name = key });
	}

	public struct AsyncOperationHandle<T>(T result)
	{
		public T WaitForCompletion() => result;
	}
}

namespace RoR2
{
	public enum BodyIndex { }

	public class ResourceAvailability
	{
		private bool available;
		private Action onAvailable;

		public void CallWhenAvailable(Action callback)
		{
			if (available)
			{
				callback();
				return;
			}
			onAvailable += callback;
		}

		public void MakeAvailable()
		{
			available = true;
			onAvailable?.Invoke();
			onAvailable = null;
		}
	}

	public static class BodyCatalog
	{
		public static readonly ResourceAvailability availability = new();
		public static SkinDef[][] skins;
		private static GameObject[] bodyPrefabs;

		// For the host: registers the bodies and their skins, and makes the catalog available.
		public static void SetBodyPrefabs(GameObject[] newBodyPrefabs)
		{
			bodyPrefabs = newBodyPrefabs;
			skins = bodyPrefabs.Select(prefab => prefab.GetComponent<ModelLocator>()?.modelTransform.gameObject.GetComponent<ModelSkinController>()?.skins ?? []).ToArray();
			availability.MakeAvailable();
		}

		public static GameObject FindBodyPrefab(string bodyName) => bodyPrefabs.FirstOrDefault(prefab => prefab.name == bodyName);

		public static BodyIndex FindBodyIndex(GameObject bodyPrefab) => (BodyIndex)Array.IndexOf(bodyPrefabs, bodyPrefab);
	}

	public class Language
	{
		private Dictionary<string, string> stringsByToken;

		// With no string files here, the table starts afresh. Not inlined, so that hooks hold.
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void LoadStrings() => stringsByToken = new();

		public void SetStringByToken(string token, string localizedString) => stringsByToken[token] = localizedString;

		public string GetLocalizedStringByToken(string token) => stringsByToken.TryGetValue(token, out var localizedString) ? localizedString : token;
	}

	public class ModelLocator : MonoBehaviour
	{
		public Transform modelTransform;
	}

	public class ModelSkinController : MonoBehaviour
	{
		public SkinDef[] skins;
	}

	public class CharacterModel : MonoBehaviour
	{
		public struct RendererInfo
		{
			public Material defaultMaterial;
			public UnityEngine.Rendering.ShadowCastingMode defaultShadowCastingMode;
			public bool ignoreOverlays;
			public Renderer renderer;
		}
	}

	public class SkinDef : ScriptableObject
	{
		public Sprite icon;
		public string nameToken;
		public GameObject rootObject;
		public SkinDef[] baseSkins;
		public UnlockableDef unlockableDef;
		public GameObjectActivation[] gameObjectActivations;
		public CharacterModel.RendererInfo[] rendererInfos;
		public MeshReplacement[] meshReplacements;
		public MinionSkinReplacement[] minionSkinReplacements;
		public ProjectileGhostReplacement[] projectileGhostReplacements;

		// The game bakes the skin here; the plugin hooks it.
		private void Awake() { }

		public struct GameObjectActivation { }

		public struct MeshReplacement
		{
			public Mesh mesh;
			public Renderer renderer;
		}

		public struct MinionSkinReplacement { }

		public struct ProjectileGhostReplacement { }
	}

	public class UnlockableDef : ScriptableObject
	{
		public string cachedName;
	}
}

namespace RoR2.ContentManagement
{
	public static class ContentManager
	{
		public static UnlockableDef[] unlockableDefs = [];
	}
}

namespace BepInEx
{
	public class BepInPlugin : Attribute
	{
		/// <summary>
		/// This stub keeps only Name and drops GUID and Version, which BepInEx's attribute also
		/// exposes.
		/// </summary>
		public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;

		public string Name { get; }
	}

	public abstract class BaseUnityPlugin : MonoBehaviour
	{
		protected BaseUnityPlugin() => Logger = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);

		protected ManualLogSource Logger { get; }
	}
}

namespace BepInEx.Logging
{
	public class ManualLogSource(string sourceName)
	{
		public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

		public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
	}
}

namespace MonoMod.RuntimeDetour.HookGen
{
	public static class HookEndpointManager
	{
		private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
		private static readonly Dictionary<MethodBase, List<Delegate>> hooksByMethod = new();
		[ThreadStatic] private static bool runOriginal;

		public static void Add(MethodBase method, Delegate hook)
		{
			if (!hooksByMethod.TryGetValue(method, out var hooks))
			{
				hooksByMethod[method] = hooks = new();
				harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
			}
			hooks.Add(hook);
		}

		public static void Remove(MethodBase method, Delegate hook) => hooksByMethod[method].Remove(hook);

		// Runs the hooks in place of the method, the last added outermost; the first one's orig runs the method's own body.
		private static bool Prefix(object __instance, MethodBase __originalMethod)
		{
			if (runOriginal)
			{
				runOriginal = false;
				return true;
			}
			Action<object> orig = self =>
			{
				runOriginal = true;
				__originalMethod.Invoke(self, null);
			};
			foreach (var hook in hooksByMethod[__originalMethod])
			{
				var next = orig;
				orig = self => hook.DynamicInvoke(next, self);
			}
			orig(__instance);
			return false;
		}
	}
}

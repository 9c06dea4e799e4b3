/*
 * A BepInEx plugin that adds a "Windie" skin to RailgunnerBody. On Start it loads an asset bundle
 * embedded in the assembly, hooks Language.LoadStrings to register the skin's display name, and
 * gives two bundled materials the game's HGStandard shader. Once the body catalog is available, it
 * builds a SkinDef field by field and appends it to the body's ModelSkinController. Each field is
 * set through TryCatchThrow, so a failure is logged with the label of the field that failed.
 */
using BepInEx;
using MonoMod.RuntimeDetour.HookGen;
using RoR2;
using RoR2.ContentManagement;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.AddressableAssets;


namespace WindieMod
{
	[BepInPlugin("com.BriviTix.WindieMod", "WindieMod", "1.0.0")]
	public class WindieModPlugin : BaseUnityPlugin
	{
		internal static WindieModPlugin Instance { get; private set; }
		internal static BepInEx.Logging.ManualLogSource InstanceLogger => Instance?.Logger;


		/// <summary>
		/// Set once in Start and read by the shader replacement and the skin builder, so it must be
		/// loaded before either runs.
		/// </summary>
		private static AssetBundle assetBundle;

		/// <summary>
		/// Holds references to every material whose shader was swapped.
		/// </summary>
		private static readonly List<Material> materialsWithRoRShader = new List<Material>();


		private void Start()
		{
			Instance = this;

			using (var resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("WindieMod.brivitixwindiemod"))
			{
				assetBundle = AssetBundle.LoadFromStream(resourceStream);
			}

			// Deferred because FindBodyPrefab and FindBodyIndex need the catalog to be filled.
			BodyCatalog.availability.CallWhenAvailable(BodyCatalogInit);

			HookEndpointManager.Add(typeof(Language).GetMethod("LoadStrings"), new System.Action<System.Action<Language>, Language>(LanguageLoadStrings));

			ReplaceShaders();
		}

		private static void ReplaceShaders()
		{
			LoadMaterialsWithReplacedShader("RoR2/Base/Shaders/HGStandard.shader",
				"Assets/Ror2skin/Resources/WindieBody.mat",
				"Assets/Ror2skin/Resources/WindieClothes.mat");
		}

		private static void LoadMaterialsWithReplacedShader(string shaderPath, params string[] materialPaths)
		{
			// WaitForCompletion blocks until the addressable shader is loaded, so the loop below
			// can assign it straight away.
			var replacementShader = Addressables.LoadAssetAsync<Shader>(shaderPath).WaitForCompletion();

			foreach (var materialPath in materialPaths)
			{
				var mat = assetBundle.LoadAsset<Material>(materialPath);
				mat.shader = replacementShader;
				materialsWithRoRShader.Add(mat);

			}
		}

		private static void LanguageLoadStrings(System.Action<Language> orig, Language self)
		{
			// The original runs first, so this token is added after the game's own strings for the
			// language are loaded.
			orig(self);

			self.SetStringByToken("BRIVITIX_SKIN_WINDIEMODSKINDEFINITION_NAME", "Windie");
		}

		private static void BodyCatalogInit()
		{
			// Awake runs inside ScriptableObject.CreateInstance. With this no-op hook in place,
			// the SkinDef created below starts without Awake's own code running on its still-empty
			// fields.
			var buggedMethod = typeof(SkinDef).GetMethod("Awake", BindingFlags.Instance | BindingFlags.NonPublic);

			void DoNothing(System.Action<SkinDef> orig, SkinDef self) {
			}

			HookEndpointManager.Add(buggedMethod, new System.Action<System.Action<SkinDef>, SkinDef>(DoNothing));

			AddRailgunnerBodyWindieModSkinDefinitionSkin();

			// Unhooks after the skin is built, so later SkinDefs run Awake normally.
			HookEndpointManager.Remove(buggedMethod, new System.Action<System.Action<SkinDef>, SkinDef>(DoNothing));
		}

		/// <summary>
		/// Message carries the field label given to TryCatchThrow, and InnerException carries the
		/// original error.
		/// </summary>
		private class FieldException : System.Exception
		{
			public FieldException(string message, System.Exception innerException) : base(message, innerException) { }
		};

		private static void AddRailgunnerBodyWindieModSkinDefinitionSkin()
		{
			// Add a new skin to Railgunner

			string bodyName = "RailgunnerBody";
			string skinName = "WindieModSkinDefinition";

			try
			{

				GameObject bodyPrefab = BodyCatalog.FindBodyPrefab(bodyName);
				// Each early return logs a warning and leaves the skin list unchanged.
				if (!bodyPrefab)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin because \"{bodyName}\" doesn't exist");
					return;
				}

				ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
				if (!modelLocator)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelLocator\" component");
					return;
				}

				GameObject model = modelLocator.modelTransform.gameObject;
				ModelSkinController skinController = model ? model.GetComponent<ModelSkinController>() : null;
				if (!skinController)
				{
					InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\" because it doesn't have \"ModelSkinController\" component");
					return;
				}
				// Includes inactive children. Indices 2 and 3 below depend on this order in the
				// model hierarchy.
				Renderer[] renderers = model.GetComponentsInChildren<Renderer>(true);

				var skin = ScriptableObject.CreateInstance<SkinDef>();

				TryCatchThrow("Icon", delegate
				{
					skin.icon = assetBundle.LoadAsset<Sprite>("Assets\\SkinMods\\WindieMod\\Icons\\WindieModSkinDefinitionIcon.png");
				});
				skin.name = skinName;
				skin.nameToken = "BRIVITIX_SKIN_WINDIEMODSKINDEFINITION_NAME";
				skin.rootObject = model;

				TryCatchThrow("Base Skins", delegate
				{
					// Uses the controller's first skin as the base, so an empty skins array throws
					// and is reported as "Base Skins".
					skin.baseSkins = new SkinDef[]
					{
						skinController.skins[0] // Default
					};
				});

				TryCatchThrow("Unlockable Name", delegate {
					// Null when no unlockable has the cached name "Windie".
					skin.unlockableDef = ContentManager.unlockableDefs.FirstOrDefault(def => def.cachedName == "Windie");
				});

				TryCatchThrow("Game Object Activations", delegate
				{
					skin.gameObjectActivations = System.Array.Empty<SkinDef.GameObjectActivation>();
				});
				TryCatchThrow("Renderer Infos", delegate
				{
					skin.rendererInfos = new[]
					{
						new CharacterModel.RendererInfo
						{
							// renderers[2] gets the body material and renderers[3] the clothes
							// material. An index past the end is reported as "Renderer Infos".
							defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Ror2skin/Resources/WindieBody.mat"),
							defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided,
							ignoreOverlays = false,
							renderer = renderers[2],
						},

						new CharacterModel.RendererInfo
						{
							defaultMaterial = assetBundle.LoadAsset<Material>("Assets/Ror2skin/Resources/WindieClothes.mat"),
							defaultShadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.TwoSided,
							ignoreOverlays = false,
							renderer = renderers[3],
						},
					};
				});
				TryCatchThrow("Mesh Replacements", delegate
				{

					// Pairs meshes with the same renderers as the renderer infos: BodyPaws on
					// index 2 and Clothes on index 3.
					skin.meshReplacements = new[]
					{
						new SkinDef.MeshReplacement
						{
							mesh = assetBundle.LoadAsset<Mesh>("Assets\\SkinMods\\WindieMod\\Meshes\\BodyPaws.mesh"),
							renderer = renderers[2],
						},

						new SkinDef.MeshReplacement
						{
							mesh = assetBundle.LoadAsset<Mesh>( "Assets\\SkinMods\\WindieMod\\Meshes\\Clothes.mesh"),
							renderer = renderers[3],
						},
					};
				});

				TryCatchThrow("Minion Skin Replacements", delegate
				{
					skin.minionSkinReplacements = System.Array.Empty<SkinDef.MinionSkinReplacement>();
				});
				TryCatchThrow("Projectile Ghost Replacements", delegate
				{
					skin.projectileGhostReplacements = System.Array.Empty<SkinDef.ProjectileGhostReplacement>();
				});
				// Assign Skin to Character

				System.Array.Resize(ref skinController.skins, skinController.skins.Length + 1);
				// Resize puts a copy in a new array that is one longer; for example, 3 skins
				// become length 4 and the new skin lands at index 3.
				skinController.skins[skinController.skins.Length - 1] = skin;

				// Resize produced a new array, so the catalog's entry for this body index is
				// pointed at it.
				BodyCatalog.skins[(int)BodyCatalog.FindBodyIndex(bodyPrefab)] = skinController.skins;
			}
			catch (FieldException e)
			{
				// Reports which field failed, then logs the underlying exception.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogWarning($"Field causing issue: {e.Message}");
				InstanceLogger.LogError(e.InnerException);
			}
			catch (System.Exception e)
			{
				// Catches errors from outside the wrapped field steps, such as the resize or the
				// catalog lookup.
				InstanceLogger.LogWarning($"Failed to add \"{skinName}\" skin to \"{bodyName}\"");
				InstanceLogger.LogError(e);
			}
		}

		private static void TryCatchThrow(string message, System.Action action)
		{
			// A null action does nothing. Any exception is rethrown wrapped, with the label as its
			// message.
			try { action?.Invoke(); }
			catch (System.Exception e) { throw new FieldException(message, e); }
		}
	}
}

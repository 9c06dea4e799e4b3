/*
 * Checks with xUnit that the plugin adds one extra skin to the Railgunner body and none to
 * Commando. It also checks that the skin's name token reads as Windie, and that a body or renderer
 * the plugin needs but can't find makes it log instead of throw. Each test sets the bodies,
 * unlockables or console output it relies on before it calls Host.StartPlugin.
 */
using RoR2;
using RoR2.ContentManagement;
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// One class, as the catalogs are static; each test registers its bodies before it starts the plugin.
public class WindieModTests
{
	[Fact]
	public void SkinIsAddedToRailgunner()
	{
		var unlockable = new UnlockableDef { cachedName = "Windie" };
		ContentManager.unlockableDefs = [unlockable];
		BodyCatalog.SetBodyPrefabs([Host.Body("CommandoBody", 4), Host.Body("RailgunnerBody", 4)]);
		Host.StartPlugin();

		Assert.Single(BodyCatalog.skins[0]);
		var skins = BodyCatalog.skins[1];
		Assert.Equal(new[] { "Default", "WindieModSkinDefinition" }, skins.Select(skin => skin.name));
		var windie = skins[1];
		Assert.Equal(new[] { skins[0] }, windie.baseSkins);
		Assert.Same(unlockable, windie.unlockableDef);
		Assert.NotNull(windie.icon);
		// Host.Body makes four renderers, so [2..] keeps Renderer2 and Renderer3, the only two the
		// skin is expected to cover.
		var renderers = windie.rootObject.GetComponentsInChildren<Renderer>(true)[2..];
		Assert.Equal(renderers, windie.rendererInfos.Select(info => info.renderer));
		Assert.Equal(renderers, windie.meshReplacements.Select(replacement => replacement.renderer));
		Assert.DoesNotContain(windie.meshReplacements, replacement => replacement.mesh == null);
		Assert.All(windie.rendererInfos, info => Assert.Equal("RoR2/Base/Shaders/HGStandard.shader", info.defaultMaterial.shader.name));
	}

	[Fact]
	public void SkinIsNamedWindie()
	{
		BodyCatalog.SetBodyPrefabs([Host.Body("RailgunnerBody", 4)]);
		Host.StartPlugin();
		var language = new Language();
		// LoadStrings starts the table afresh, so the Windie string passes only if it is set
		// during or after this call.
		language.LoadStrings();

		Assert.Equal("Windie", language.GetLocalizedStringByToken("BRIVITIX_SKIN_WINDIEMODSKINDEFINITION_NAME"));
	}

	[Fact]
	public void WarnsWithoutFailingWhenAPartIsMissing()
	{
		var log = new StringWriter();
		// The stub logger writes to Console, so this captures its warnings and errors.
		Console.SetOut(log);
		BodyCatalog.SetBodyPrefabs([Host.Body("CommandoBody", 4)]);
		Host.StartPlugin();
		// The first start has no RailgunnerBody registered, which gives the "doesn't exist"
		// warning. This start has only two renderers, too few for the skin's renderer infos.
		BodyCatalog.SetBodyPrefabs([Host.Body("RailgunnerBody", 2)]);
		Host.StartPlugin();

		Assert.Contains("\"RailgunnerBody\" doesn't exist", log.ToString());
		Assert.Contains("Field causing issue: Renderer Infos", log.ToString());
		// skins[0] is now the lone two-renderer Railgunner, which keeps just its default skin.
		Assert.Single(BodyCatalog.skins[0]);
	}
}

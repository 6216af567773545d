// The rules the icon swaps rest on, run in this process with the plugin loaded by the stand-in
// loader beside a quality mod that lacks the Legendary tier.
using System;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using RoR2;
using RoR2.ContentManagement;
using UnityEngine;
using Xunit;

namespace SimplifiedBuffIcons.Tests {
	/// <summary>
	/// xUnit builds LoadedPlugin once and shares it across all tests in this class. The plugin
	/// loads a single time, and the buff defs the tests change stay changed for later tests.
	/// </summary>
	public class RuleTests : IClassFixture<RuleTests.LoadedPlugin> {
		public class LoadedPlugin {
			public readonly StringWriter Log = new StringWriter();

			public LoadedPlugin() {
				// Console output goes into Log before loading starts, so the messages printed
				// during loading can be searched by the tests.
				System.Console.SetOut(Log);
				// The plugins start in a fresh temp folder, then content packs load, then the
				// catalog is built. After that, buffs can be found by name.
				Chainloader.Start(Path.Combine(Path.GetTempPath(), "sbi-" + Guid.NewGuid().ToString("N")), new[] { typeof(SimplifiedBuffIconsMain), typeof(ThreeTierQualities) });
				ContentManager.LoadContentPacks();
				BuffCatalog.Init();
			}
		}

		[BepInPlugin("com.Gorakh.ItemQualities", "ThreeTierQualities", "1.0.0")]
		public class ThreeTierQualities : BaseUnityPlugin {
			private void Awake() {
				// Only three tiers are registered, with no Legendary, which produces the error the
				// first test expects.
				foreach (var tier in new[] { "Uncommon", "Rare", "Epic" }) {
					var buff = ScriptableObject.CreateInstance<BuffDef>();
					buff.name = DLC2Content.Buffs.AttackSpeedPerNearbyAllyOrEnemyBuff.name + tier;
					// Each tier starts with a sprite named "tier", so a swapped sprite shows as a
					// change of name.
					buff.iconSprite = new Sprite { name = "tier" };
					R2API.ContentAddition.AddBuffDef(buff);
				}
			}
		}

		private readonly LoadedPlugin _plugin;

		public RuleTests(LoadedPlugin plugin) => _plugin = plugin;

		[Fact]
		public void MissingQualityTierLogsAnErrorAndTheOthersSwap() {
			// The error is logged while loading; "Error" is padded with two spaces in the level
			// field.
			Assert.Matches(@"\[Error  :Simplified Buff Icons\] \[IconStuff\.cs:\d+\] bdAttackSpeedPerNearbyAllyOrEnemyBuffLegendary: BuffDef is null!", _plugin.Log.ToString());
			var epic = BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex("bdAttackSpeedPerNearbyAllyOrEnemyBuffEpic"));
			Assert.Equal("texBuffAttackSpeedPerNearbyAllyOrEnemyBuffIconEpic", epic.iconSprite.name);
		}

		[Fact]
		public void HexColoursParseWithAndWithoutHash() {
			var buff = DLC4Content.Buffs.Clarity;

			buff.ReplaceIcon("#123456");
			Assert.Equal(new Color(0x12 / 255f, 0x34 / 255f, 0x56 / 255f), buff.buffColor);
			buff.ReplaceIcon("654321");
			Assert.Equal(new Color(0x65 / 255f, 0x43 / 255f, 0x21 / 255f), buff.buffColor);
		}

		[Fact]
		public void StockOverridePastTheEndLogsAnErrorAndKeepsTheOverrides() {
			var strikeCharge = (BuffDefStockThresholdIcon) DLC3Content.Buffs.JumpDamageStrikeCharge;

			// This def has a single override, so index 1 is past the end. It is reported, and
			// override 0 keeps #24CFFF.
			strikeCharge.ReplaceIcon(1, "FFFFFF", true);

			Assert.Contains("\"bdJumpDamageStrikeCharge\" only has 1 overrides and 1 isn't a valid index for that...", _plugin.Log.ToString());
			Assert.Equal(new Color(0x24 / 255f, 0xCF / 255f, 1f), strikeCharge.iconOverrides[0].colorOverride);
		}

		[Fact]
		public void CookingMarksPickOnlyTheExactCombination() {
			var marks = Content.StackedMarks;

			// Only 5 has its own sprite among these values. 0 and 17 fall back to the def's
			// iconSprite itself.
			Assert.Equal("texCookingMarks5", marks.GetSprite(5).name);
			Assert.Same(marks.iconSprite, marks.GetSprite(0));
			Assert.Same(marks.iconSprite, marks.GetSprite(17));
		}
	}
}

/*
 * Stand-in for the game (RoR2, RoR2.UI, RoR2.ContentManagement, HG): the buffs the plugin touches,
 * each with its own named placeholder icon and colour, the game's sprites by address, content
 * loading, the buff catalog, bodies that count buffs, the HUD's buff icons and a console that runs
 * [ConCommand] methods. It is not the game; it only lets the plugin's code run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using HG;
using RoR2.ContentManagement;
using TMPro;
using UnityEngine;

namespace HG {
	public readonly struct ReadOnlyArray<T> {
		private readonly T[] _items;

		public ReadOnlyArray(T[] items) => _items = items;

		public int Length => _items.Length;
		public T this[int index] => _items[index];
	}
}

namespace RoR2 {
	public enum BuffIndex { None = -1 }

	public class BuffDef : ScriptableObject {
		public Sprite iconSprite;
		public Color buffColor = Color.white;
		public bool isHidden;
		public BuffIndex buffIndex = BuffIndex.None;

		public virtual Sprite GetSprite(int stacks) => iconSprite;

		public virtual (Sprite sprite, Color colour) GetSpriteAndColor(int stacks) => (GetSprite(stacks), buffColor);

		/// <summary>A game buff named "bd{name}" whose icon is the placeholder "texBuff{name}Icon".</summary>
		internal static T Make<T>(string name, string colour) where T : BuffDef, new() {
			var buff = ScriptableObject.CreateInstance<T>();
			buff.name = "bd" + name;
			buff.iconSprite = Sprite.Placeholder($"texBuff{name}Icon", "game");
			ColorUtility.TryParseHtmlString(colour, out buff.buffColor);
			return buff;
		}

		internal static BuffDef Make(string name, string colour) => Make<BuffDef>(name, colour);
	}

	/// <summary>Shows the last override whose stock threshold the count reaches.</summary>
	public class BuffDefStockThresholdIcon : BuffDef {
		public StockIconOverride[] iconOverrides = new StockIconOverride[0];

		public override (Sprite sprite, Color colour) GetSpriteAndColor(int stacks) {
			var chosen = base.GetSpriteAndColor(stacks);
			foreach (var stock in iconOverrides)
				if (stacks >= stock.stockThreshold)
					chosen = (stock.iconOverride, stock.colorOverride);
			return chosen;
		}

		[Serializable]
		public struct StockIconOverride {
			public int stockThreshold;
			public Sprite iconOverride;
			public Color colorOverride;
		}
	}

	public class ResourceAvailability {
		private event Action _onAvailable;
		public bool available { get; private set; }

		/// <summary>Runs the callback now if already available, else when MakeAvailable is called.</summary>
		public void CallWhenAvailable(Action callback) {
			if (available)
				callback();
			else
				_onAvailable += callback;
		}

		public void MakeAvailable() {
			available = true;
			_onAvailable?.Invoke();
			_onAvailable = null;
		}
	}

	public static class BuffCatalog {
		public static readonly ResourceAvailability availability = new ResourceAvailability();
		public static BuffDef[] buffDefs = new BuffDef[0];

		/// <summary>Gives each loaded buff its index, then makes the catalog available.</summary>
		public static void Init() {
			buffDefs = ContentManager.buffDefs;
			for (var i = 0; i < buffDefs.Length; i++)
				buffDefs[i].buffIndex = (BuffIndex) i;
			availability.MakeAvailable();
		}

		public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int) buffIndex < buffDefs.Length ? buffDefs[(int) buffIndex] : null;

		public static BuffIndex FindBuffIndex(string buffName) => Array.FindIndex(buffDefs, x => x.name == buffName) is var i && i >= 0 ? (BuffIndex) i : BuffIndex.None;
	}

	public class CharacterBody {
		private readonly Dictionary<BuffIndex, int> _buffs = new Dictionary<BuffIndex, int>();

		public int GetBuffCount(BuffIndex buffType) => _buffs.TryGetValue(buffType, out var count) ? count : 0;

		public bool HasBuff(BuffDef buffDef) => GetBuffCount(buffDef.buffIndex) > 0;

		/// <summary>Runs through the hooks added to On.RoR2.CharacterBody.SetBuffCount.</summary>
		public void SetBuffCount(BuffIndex buffType, int newCount) => On.RoR2.CharacterBody.Run((self, buff, count) => self._buffs[buff] = Math.Max(0, count), this, buffType, newCount);

		public void AddUnmanagedBuff(BuffDef buffDef, int count) => SetBuffCount(buffDef.buffIndex, GetBuffCount(buffDef.buffIndex) + count);
	}

	public class PlayerCharacterMasterController {
		public static readonly List<PlayerCharacterMasterController> instances = new List<PlayerCharacterMasterController>();
		public CharacterBody body;
	}

	public enum ConVarFlags { None = 0 }

	[AttributeUsage(AttributeTargets.Method)]
	public class ConCommandAttribute : Attribute {
		public string commandName;
		public ConVarFlags flags;
		public string helpText;
	}

	public struct ConCommandArgs {
		public List<string> userArgs;
	}

	public static class Console {
		/// <summary>Runs the [ConCommand] static method of a loaded plugin's assembly that the first word names.</summary>
		public static void Submit(string line) {
			// Only [ConCommand] methods in the loaded plugins' assemblies are found, the line is
			// split on spaces alone, and flags and help text go unread. The game's console also
			// runs its own commands and reads quoted arguments and several commands separated by
			// semicolons.
			var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0)
				return;

			var command = Chainloader.PluginInfos.Values.Select(x => x.Instance.GetType().Assembly).Distinct()
				.SelectMany(x => x.GetTypes()).SelectMany(x => x.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
				.FirstOrDefault(x => x.GetCustomAttribute<ConCommandAttribute>()?.commandName == words[0]);
			if (command == null)
				System.Console.WriteLine($"\"{words[0]}\" is not a known command.");
			else
				command.Invoke(null, new object[] { new ConCommandArgs { userArgs = words.Skip(1).ToList() } });
		}
	}

	/// <summary>The game's sprites by address; every address that GameAssetPathsBetter names.</summary>
	internal static class GameAssets {
		internal static readonly Dictionary<string, UnityEngine.Object> byAddress = typeof(RoR2BepInExPack.GameAssetPathsBetter).GetNestedTypes()
			.SelectMany(x => x.GetFields()).Select(x => (string) x.GetValue(null))
			.ToDictionary(x => x, x => (UnityEngine.Object) Sprite.Placeholder(System.IO.Path.GetFileNameWithoutExtension(x), "game"));
	}

	public static class DLC2Content {
		public static class Buffs {
			public static BuffDef CookingChilled = BuffDef.Make("CookingChilled", "#9BE3FF");
			public static BuffDef CookingChopped = BuffDef.Make("CookingChopped", "#E0E0E0");
			public static BuffDef CookingOiled = BuffDef.Make("CookingOiled", "#D0D8DC");
			public static BuffDef CookingRoasted = BuffDef.Make("CookingRoasted", "#FF8A3D");
			public static BuffDef CookingRolled = BuffDef.Make("CookingRolled", "#C9A36B");
			public static BuffDef ExtraStatsOnLevelUpBuff = BuffDef.Make("ExtraStatsOnLevelUpBuff", "#FFD27F");
			public static BuffDef ElusiveAntlersBuff = BuffDef.Make("ElusiveAntlersBuff", "#7FD1FF");
			public static BuffDef AttackSpeedPerNearbyAllyOrEnemyBuff = BuffDef.Make("AttackSpeedPerNearbyAllyOrEnemyBuff", "#FFB347");
			public static BuffDef HealAndReviveRegenBuff = BuffDef.Make("HealAndReviveRegenBuff", "#8CFF8C");
			public static BuffDef FreeUnlocks = BuffDef.Make("FreeUnlocks", "#FFF2A8");
			public static BuffDef SoulCost = BuffDef.Make("SoulCost", "#B05CFF");
			public static BuffDef EliteAurelionite = BuffDef.Make("EliteAurelionite", "#E6B800");
			public static BuffDef EliteBead = BuffDef.Make("EliteBead", "#5A2E8C");
		}
	}

	public static class DLC3Content {
		public static class Buffs {
			public static BuffDef Accelerant = BuffDef.Make("Accelerant", "#FF7043");
			public static BuffDef AccelerantIgnited = BuffDef.Make("AccelerantIgnited", "#FF3D00");
			public static BuffDef CritChanceAndDamage = BuffDef.Make("CritChanceAndDamage", "#FF5252");
			public static BuffDef SharedSufferingStockEmpty = BuffDef.Make("SharedSufferingStockEmpty", "#9E7B5B");
			public static BuffDef StimShot = BuffDef.Make("StimShot", "#B2FF59");
			public static BuffDef SureProc = BuffDef.Make("SureProc", "#FFE082");
			public static BuffDef Parrying = BuffDef.Make("Parrying", "#E8B64C");
			public static BuffDef JumpDamageStrikeCharge = StrikeCharge();

			private static BuffDef StrikeCharge() {
				var buff = BuffDef.Make<BuffDefStockThresholdIcon>("JumpDamageStrikeCharge", "#4FC3F7");
				ColorUtility.TryParseHtmlString("#FFFFFF", out var charged);
				buff.iconOverrides = new[] { new BuffDefStockThresholdIcon.StockIconOverride { stockThreshold = 5, iconOverride = Sprite.Placeholder("texBuffJumpDamageStrikeChargedIcon", "game"), colorOverride = charged } };
				return buff;
			}
		}
	}

	public static class DLC4Content {
		public static class Buffs {
			public static BuffDef SmallSoulCost = BuffDef.Make("SmallSoulCost", "#C58CFF");
			public static BuffDef BogSlow = BuffDef.Make("BogSlow", "#6D8B3A");
			public static BuffDef RechargeableExtraJump = BuffDef.Make("RechargeableExtraJump", "#A1887F");
			public static BuffDef RechargeableExtraJumpCounter = BuffDef.Make("RechargeableExtraJumpCounter", "#BCAAA4");
			public static BuffDef SprintDamageSpeed = BuffDef.Make("SprintDamageSpeed", "#FF6E40");
			public static BuffDef SprintDamageReady = BuffDef.Make("SprintDamageReady", "#FFAB40");
			public static BuffDef SprintDamageCooldown = BuffDef.Make("SprintDamageCooldown", "#757575");
			public static BuffDef MidasTouchReady = BuffDef.Make("MidasTouchReady", "#FFD700");
			public static BuffDef MidasTouchCooldown = BuffDef.Make("MidasTouchCooldown", "#B8860B");
			public static BuffDef MidasTouchFrozen = BuffDef.Make("MidasTouchFrozen", "#80DEEA");
			public static BuffDef Clarity = BuffDef.Make("Clarity", "#E1F5FE");
			public static BuffDef SacrificeRitualMarked = BuffDef.Make("SacrificeRitualMarked", "#D50000");
			public static BuffDef Haunted = BuffDef.Make("Haunted", "#CE93D8");
			public static BuffDef MalignantAttractionActive = BuffDef.Make("MalignantAttractionActive", "#FF1744");
			public static BuffDef MalignantAttraction = BuffDef.Make("MalignantAttraction", "#F06292");
			public static BuffDef PheromoneExhaustion = BuffDef.Make("PheromoneExhaustion", "#AED581");
			public static BuffDef VengefulRage = BuffDef.Make("VengefulRage", "#00FFF5");
			public static BuffDef LowHealthOrbSpawnerReady = BuffDef.Make("LowHealthOrbSpawnerReady", "#4DB6AC");
			public static BuffDef LowHealthOrbSpawnerCooldown = BuffDef.Make("LowHealthOrbSpawnerCooldown", "#607D8B");
			public static BuffDef WeakAssHamstringJumpReduction = BuffDef.Make("WeakAssHamstringJumpReduction", "#9CCC65");
			public static BuffDef CrowdControlBuff = BuffDef.Make("CrowdControlBuff", "#4161DE");
		}
	}
}

namespace RoR2.ContentManagement {
	public readonly struct ReadOnlyContentPack {
		public ReadOnlyContentPack(string identifier, BuffDef[] buffDefs) {
			this.identifier = identifier;
			this.buffDefs = new ReadOnlyArray<BuffDef>(buffDefs);
		}

		public readonly string identifier;
		public readonly ReadOnlyArray<BuffDef> buffDefs;
	}

	public static class ContentManager {
		public static event Action<ReadOnlyArray<ReadOnlyContentPack>> onContentPacksAssigned;
		internal static BuffDef[] buffDefs = new BuffDef[0];

		/// <summary>Loads the game's buffs and those added through R2API, then tells the listeners.</summary>
		public static void LoadContentPacks() {
			// Content loads at once from the static fields of the three content classes, where the
			// game loads its content packs asynchronously as a coroutine.
			var game = new[] { typeof(DLC2Content.Buffs), typeof(DLC3Content.Buffs), typeof(DLC4Content.Buffs) }
				.SelectMany(x => x.GetFields()).Select(x => (BuffDef) x.GetValue(null)).ToArray();
			var packs = new[] { new ReadOnlyContentPack("RoR2", game), new ReadOnlyContentPack("R2API", R2API.ContentAddition.buffDefs.ToArray()) };
			buffDefs = packs.SelectMany(x => Enumerable.Range(0, x.buffDefs.Length).Select(i => x.buffDefs[i])).ToArray();
			onContentPacksAssigned?.Invoke(new ReadOnlyArray<ReadOnlyContentPack>(packs));
		}
	}
}

namespace RoR2.UI {
	public class BuffIcon {
		public BuffDef buffDef;
		public int buffCount;
		public TextMeshProUGUI stackCount = new TextMeshProUGUI();
		/// <summary>What the icon's image shows.</summary>
		public Sprite sprite;
		public Color color;

		/// <summary>Runs through the hooks added to On.RoR2.UI.BuffIcon.UpdateIcon.</summary>
		public void UpdateIcon() => On.RoR2.UI.BuffIcon.Run(static self => {
			(self.sprite, self.color) = self.buffDef.GetSpriteAndColor(self.buffCount);
			self.stackCount.enabled = self.buffCount > 1;
			self.stackCount.text = $"x{self.buffCount}";
		}, this);
	}

	public static class BuffDisplay {
		/// <summary>One line per buff the body has and that isn't hidden: its sprite, colour and stack text.</summary>
		public static IEnumerable<string> Describe(CharacterBody body) {
			foreach (var buffDef in BuffCatalog.buffDefs.Where(x => !x.isHidden && body.GetBuffCount(x.buffIndex) > 0)) {
				var icon = new BuffIcon { buffDef = buffDef, buffCount = body.GetBuffCount(buffDef.buffIndex) };
				icon.UpdateIcon();
				var c = icon.color;
				var hex = string.Concat(new[] { c.r, c.g, c.b }.Select(x => ((int) Math.Round(x * 255)).ToString("X2")));
				yield return $"{buffDef.name}: {icon.sprite.name} ({icon.sprite.source}) #{hex}" + (icon.stackCount.enabled ? $" {icon.stackCount.text}" : "");
			}
		}
	}
}

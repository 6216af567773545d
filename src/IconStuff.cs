/*
 * Swaps buff icons once content packs are assigned. For each enabled setting, it points a
 * BuffDef's iconSprite at a same-named sprite from the mod's bundle, a differently named bundle
 * sprite, or a game sprite loaded by address, and may replace its buffColor. Except for the
 * stock-threshold overload, every ReplaceIcon ends in the Sprite overload, which records the buff
 * in SimplifiedBuffIconsMain.buffsToGive and, in debug mode, writes the tinted old and new icons
 * as PNGs. Bundle sprites are cached by name in _iconCache, which SetNewIcons empties at its end.
 * Quality variants of the lantern buff are handled separately once the buff catalog is available.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using RoR2BepInExPack;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using static RoR2BepInExPack.GameAssetPathsBetter;

namespace SimplifiedBuffIcons {
	public static class IconStuff {
		/// <summary>
		/// Keyed by sprite name. Misses are stored too, so a name that fails to load is only looked
		/// up in the bundle once but warns on each use.
		/// </summary>
		private static Dictionary<string, Sprite> _iconCache = new();

		public static void Init() {
			ContentManager.onContentPacksAssigned += SetNewIcons;
			
			// Quality buffs are only looked for when that mod is present, and finding them by name
			// needs BuffCatalog to be built.
			if (SimplifiedBuffIconsMain.QualityInstalled) {
				BuffCatalog.availability.CallWhenAvailable(SetNewQualityIcons);
			}
		}

		private static void SetNewIcons(HG.ReadOnlyArray<ReadOnlyContentPack> obj) {
			try {
				// The parse results are not checked. #666666 is 102/255 = 0.4 per channel, a grey
				// reused below for several buffs.
				ColorUtility.TryParseHtmlString("#666666", out var grey);
				ColorUtility.TryParseHtmlString("#81E3A5", out var soulCostColour);
				ColorUtility.TryParseHtmlString("#394142", out var accelerantColour);

				AsyncOperationHandle<Sprite> handle;
			
				// These swaps use game sprites loaded asynchronously. The Completed callbacks may
				// run after this method returns and outside this try/catch, and they use the
				// Sprite overload, so they don't touch _iconCache.
				if (IconConfig.accelerant.Value) {
					handle = AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(RoR2_DLC2_Chef.texChefOiledDebuffIcon_png), AsyncReferenceHandleUnloadType.OnSceneUnload);
					handle.Completed += x => {
						var icon = x.Result;
					
						// Both accelerant buffs share one sprite and colour, and passing true
						// makes that colour replace buffColor.
						ReplaceIcon(DLC3Content.Buffs.Accelerant, icon, accelerantColour, true);
						ReplaceIcon(DLC3Content.Buffs.AccelerantIgnited, icon, accelerantColour, true);
					};
				}

				if (IconConfig.soulCost.Value) {
					handle = AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(RoR2_Base_EclipseRun.texBuffPermanentCurse_tif), AsyncReferenceHandleUnloadType.OnSceneUnload);
					handle.Completed += x => {
						var icon = x.Result;
					
						ReplaceIcon(DLC2Content.Buffs.SoulCost, icon, soulCostColour, true);
						ReplaceIcon(DLC4Content.Buffs.SmallSoulCost, icon, soulCostColour, true);
					};
				}

				if (IconConfig.bogSlow.Value) {
					handle = AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(RoR2_Base_Common.texBuffSlow50Icon_tif), AsyncReferenceHandleUnloadType.OnSceneUnload);
					handle.Completed += x => {
						var icon = x.Result;
					
						// No colour is given here, so BogSlow keeps its buffColor.
						ReplaceIcon(DLC4Content.Buffs.BogSlow, icon);
					};
				}
			
				if (IconConfig.gilded.Value) {
					handle = AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(RoR2_DLC2_Elites_EliteAurelionite.texBuffAffixAureleonite_png), AsyncReferenceHandleUnloadType.OnSceneUnload);
					handle.Completed += x => {
						var icon = x.Result;
					
						ReplaceIcon(DLC2Content.Buffs.EliteAurelionite, icon);
					};
				}
			
				// We wanna stack these so they don't show up
				if (IconConfig.stackedChefMarks.Value) {
					// Only visibility changes here; Hooks sets the combined buff's count.
					DLC2Content.Buffs.CookingChilled.isHidden = true;
					DLC2Content.Buffs.CookingChopped.isHidden = true;
					DLC2Content.Buffs.CookingOiled.isHidden = true;
					DLC2Content.Buffs.CookingRoasted.isHidden = true;
					DLC2Content.Buffs.CookingRolled.isHidden = true;
				}
            
				if (IconConfig.prayerBeads.Value) {
					// Hex strings go through the string overload, which adds the missing '#'
					// before parsing.
					ReplaceIcon(DLC2Content.Buffs.ExtraStatsOnLevelUpBuff, "f4e86e");
				}

				if (IconConfig.elusiveAntlers.Value) {
					ReplaceIcon(DLC2Content.Buffs.ElusiveAntlersBuff, "60d7e4");
				}

				if (IconConfig.lantern.Value) {
					ReplaceIcon(DLC2Content.Buffs.AttackSpeedPerNearbyAllyOrEnemyBuff, "5ab999");
				}

				if (IconConfig.healAndRevive.Value) {
					ReplaceIcon(DLC2Content.Buffs.HealAndReviveRegenBuff, "36EB3F");
				}

				if (IconConfig.freeUnlock.Value) {
					ReplaceIcon(DLC2Content.Buffs.FreeUnlocks, "fcff86");
				}

				if (IconConfig.hikersBoots.Value) {
					ReplaceIcon(DLC3Content.Buffs.CritChanceAndDamage, "216F87");
				}
			
				// This runs regardless of settings, and the bundle sprite is found by its override
				// name rather than the buff's own icon name.
				ReplaceIcon(DLC3Content.Buffs.SharedSufferingStockEmpty, grey, "texSharedSufferingStockIcon");

				if (IconConfig.stimShot.Value) {
					ReplaceIcon(DLC3Content.Buffs.StimShot, "c8f34d");
				}

				if (IconConfig.blessing.Value) {
					// Passing a Color replaces buffColor with it. White, (1,1,1,1), leaves the
					// sprite's own colours unchanged when tinted.
					ReplaceIcon(DLC3Content.Buffs.SureProc, Color.white);
				}

				if (IconConfig.parrying.Value) {
					ReplaceIcon(DLC3Content.Buffs.Parrying);
				}

				if (IconConfig.faradaySpur.Value) {
					// The base icon is greyed, while stock override 0 is tinted blue; both use the
					// same bundle sprite.
					var strikeCharge = DLC3Content.Buffs.JumpDamageStrikeCharge as BuffDefStockThresholdIcon;
					ReplaceIcon(strikeCharge, "9E9E9E", nameOverride: "texJumpDamageStrikeChargedIcon");
					ReplaceIcon(strikeCharge, 0, "24CFFF", true, "texJumpDamageStrikeChargedIcon");
				}

				if (IconConfig.earthboundVessel.Value) {
					ReplaceIcon(DLC4Content.Buffs.RechargeableExtraJumpCounter, "adc152");
				}

				if (IconConfig.ritualHelmet.Value) {
					ReplaceIcon(DLC4Content.Buffs.SprintDamageSpeed, "60D7E5");
					// Ready and Cooldown share one bundle sprite and differ only in tint.
					ReplaceIcon(DLC4Content.Buffs.SprintDamageReady, "b0c2ff", "texSprintDamageCooldownBuffIcon");
					ReplaceIcon(DLC4Content.Buffs.SprintDamageCooldown, grey, "texSprintDamageCooldownBuffIcon");
				}
			
				if (IconConfig.totemOfAvarice.Value) {
					ReplaceIcon(DLC4Content.Buffs.MidasTouchReady, Color.white);
					ReplaceIcon(DLC4Content.Buffs.MidasTouchCooldown, Color.white);
					ReplaceIcon(DLC4Content.Buffs.MidasTouchFrozen, Color.white, "texMidasTouchDebuffIcon");
				}

				if (IconConfig.clarity.Value) {
					ReplaceIcon(DLC4Content.Buffs.Clarity, "2ebb9f");
				}

				if (IconConfig.reincarnation.Value) {
					ReplaceIcon(DLC4Content.Buffs.SacrificeRitualMarked, "08D372");
				}

				if (IconConfig.haunted.Value) {
					ReplaceIcon(DLC4Content.Buffs.Haunted, "89e434");
				}

				if (IconConfig.infernalMark.Value) {
					ReplaceIcon(DLC4Content.Buffs.MalignantAttractionActive, "910E0E", nameOverride: "texInfernalMarkBuff");
					ReplaceIcon(DLC4Content.Buffs.MalignantAttraction);
					ReplaceIcon(DLC4Content.Buffs.PheromoneExhaustion, grey);
				}

				if (IconConfig.vengeful.Value) {
					ReplaceIcon(DLC4Content.Buffs.VengefulRage, "D33219");
				}
			
				// This is probably the coolest looking so might as well leave it alone
				ReplaceIcon(DLC4Content.Buffs.LowHealthOrbSpawnerReady);
				ReplaceIcon(DLC4Content.Buffs.LowHealthOrbSpawnerCooldown);

				if (IconConfig.hexOfLeaping.Value) {
					ReplaceIcon(DLC4Content.Buffs.WeakAssHamstringJumpReduction, "b3df3a");
				}

				if (IconConfig.crowdControl.Value) {
					ReplaceIcon(DLC4Content.Buffs.CrowdControlBuff);
				}
			
				if (IconConfig.twisted.Value) {
					ReplaceIcon(DLC2Content.Buffs.EliteBead);
				}
			} catch (Exception e) {
				// An exception stops the remaining synchronous swaps, while those already done
				// stay applied.
				Logger.Error(e);
			}

			// release the memory
			_iconCache.Clear();
		}

		/// <summary>
		/// Runs through BuffCatalog.availability, so the per-tier buffs can be found by name.
		/// </summary>
		private static void SetNewQualityIcons() {
			if (IconConfig.lantern.Value) {
				ReplaceQualityIcons(DLC2Content.Buffs.AttackSpeedPerNearbyAllyOrEnemyBuff);
			}
		}

		private static void ReplaceQualityIcons(this BuffDef buff) {
			// Covers Uncommon (0) through Legendary (3) and stops at Count (4). The enum name is
			// appended to build both the buff name and the sprite name, for example the buff name
			// followed by "Rare".
			for (var tier = QualityTier.Uncommon; tier < QualityTier.Count; tier++) {
				var qualityBuff = BuffCatalog.GetBuffDef(BuffCatalog.FindBuffIndex($"{buff.name}{tier}"));

				if (qualityBuff) {
					// changeColour is false here, so Color.white is ignored and each tier keeps
					// its own colour.
					ReplaceIcon(qualityBuff, Color.white, false, $"{buff.iconSprite.name}{tier}");
				} else {
					Logger.Error($"{buff.name}{tier}: BuffDef is null!");
				}
			}
		}

		/// <summary>
		/// For example, "f4e86e" becomes "#f4e86e", while a value already starting with '#' is kept
		/// as it is. The parse result is not checked.
		/// </summary>
		public static void ReplaceIcon(this BuffDef buff, string colour, [CanBeNull] string nameOverride = null) {
			bool hasHash = colour.StartsWith("#");
			if (!hasHash)
				colour = $"#{colour}";
			
			ColorUtility.TryParseHtmlString(colour, out var parsedColour);
			ReplaceIcon(buff, parsedColour, nameOverride: nameOverride);
		}

		public static void ReplaceIcon(this BuffDef buff, Color colour, [CanBeNull] string nameOverride = null) {
			buff.ReplaceIcon(colour, true, nameOverride);
		}
		
		public static void ReplaceIcon(this BuffDef buff) {
			buff.ReplaceIcon(Color.black, false);
		}

		/// <summary>
		/// The bundle sprite name is nameOverride or, by default, the buff's current icon name, so
		/// bundle sprites must carry the game's icon names. A
		/// failed load logs a warning and leaves the buff untouched.
		/// </summary>
		public static void ReplaceIcon(this BuffDef buff, Color colour, bool changeColour, [CanBeNull] string nameOverride = null) {
			// try get the name of the buff's iconSprite
			var buffName = nameOverride ?? buff.iconSprite.name;
			
			if (!_iconCache.TryGetValue(buffName, out var icon)) {
				icon = Content.mainBundle.LoadAsset<Sprite>(buffName);
				_iconCache.Add(buffName, icon);
			}

			if (icon) {
				buff.ReplaceIcon(icon, colour, changeColour);
			} else {
				Logger.Warning($"Failed to load \"{buffName}\" for buff \"{buff.name}\"");
			}
		}
		
		public static void ReplaceIcon(this BuffDef buff, Sprite newIcon) {
			buff.ReplaceIcon(newIcon, Color.black, false);
		}

		/// <summary>
		/// Order matters: the original sprite and colour are exported before either field is
		/// overwritten, and the second export uses the final colour.
		/// </summary>
		public static void ReplaceIcon(this BuffDef buff, Sprite newIcon, Color colour, bool changeColour) {
			buff.iconSprite.ExportTexture(buff.buffColor, buff.name, true);
			SimplifiedBuffIconsMain.buffsToGive.Add(buff);
			
			if (changeColour) {
				buff.buffColor = colour;
			}
			
			buff.iconSprite = newIcon;
			buff.iconSprite.ExportTexture(buff.buffColor, buff.name, false);
		}
		
		/// <summary>
		/// Replaces the sprite of one stock override instead of the base icon. index must be below
		/// iconOverrides.Length, otherwise only an error is logged. Exports are named after the
		/// buff with "-Override" and the index appended, for example "-Override0".
		/// </summary>
		public static void ReplaceIcon(this BuffDefStockThresholdIcon buff, int index, string colour, bool changeColour, [CanBeNull] string nameOverride = null) {
			if (buff.iconOverrides.Length > index) {
				var stockIcon = buff.iconOverrides[index];
				
				stockIcon.iconOverride.ExportTexture(stockIcon.colorOverride, $"{buff.name}-Override{index}", true);

				if (changeColour) {
					if (!colour.StartsWith("#"))
						colour = $"#{colour}";
					
					// Uses the same '#' handling as the string overload of ReplaceIcon.
					ColorUtility.TryParseHtmlString(colour, out var parsedColour);
					stockIcon.colorOverride = parsedColour;
				}
				
				var iconName = nameOverride ?? buff.iconSprite.name;
				if (!_iconCache.TryGetValue(iconName, out var icon)) {
					icon = Content.mainBundle.LoadAsset<Sprite>(iconName);
					_iconCache.Add(iconName, icon);
				}

				if (icon) {
					stockIcon.iconOverride = icon;
				
					buff.iconOverrides[index] = stockIcon;
				
					stockIcon.iconOverride.ExportTexture(stockIcon.colorOverride, $"{buff.name}-Override{index}", false);
				} else {
					Logger.Warning($"Failed to load \"{iconName}\" for buff \"{buff.name}\"");
				}
			} else {
				Logger.Error($"\"{buff.name}\" only has {buff.iconOverrides.Length} overrides and {index} isn't a valid index for that...");
			}
		}

		/// <summary>
		/// This is a debug-only dump. It returns at once unless debug mode is on, creates the
		/// export folder if needed, and overwrites any existing file of the same name.
		/// </summary>
		private static void ExportTexture(this Sprite sprite, Color color, string buffName, bool baseIcon) {
			// Blitting into a temporary RenderTexture and reading it back gives a CPU-readable
			// copy even when the source texture isn't readable. Afterwards, the previously active
			// RenderTexture is restored and the temporary one is released.
			Texture2D DuplicateTexture(Texture2D source) {
				var renderTexture = RenderTexture.GetTemporary(source.width, source.height, 0, RenderTextureFormat.ARGBFloat, RenderTextureReadWrite.sRGB);
				Graphics.Blit(source, renderTexture);
				var previousRenderTexture = RenderTexture.active;
				RenderTexture.active = renderTexture;
				var readableTexture = new Texture2D(source.width, source.height);
				readableTexture.ReadPixels(new Rect(0, 0, renderTexture.width, renderTexture.height), 0, 0);
				readableTexture.Apply();
				RenderTexture.active = previousRenderTexture;
				RenderTexture.ReleaseTemporary(renderTexture);
				return readableTexture;
			}

			if (!IconConfig.debugMode.Value)
				return;

			if (!Directory.Exists(SimplifiedBuffIconsMain.ExportDirectory))
				Directory.CreateDirectory(SimplifiedBuffIconsMain.ExportDirectory);

			if (baseIcon)
				buffName += "_orig";

			var newTexture = DuplicateTexture(sprite.texture);
			var textureColors = newTexture.GetPixels();

			// Each pixel is multiplied channel by channel, alpha included. With #666666, a white
			// pixel (1,1,1,1) becomes (0.4,0.4,0.4,1).
			for (var i = 0; i < textureColors.Length; i++)
				textureColors[i] *= color;
			
			newTexture.SetPixels(textureColors);

			var bytes = newTexture.EncodeToPNG();
			// The copy was only needed for encoding, so it is destroyed immediately.
			UnityEngine.Object.DestroyImmediate(newTexture);

			File.WriteAllBytes(Path.Combine(SimplifiedBuffIconsMain.ExportDirectory, $"{buffName}.png"), bytes);
		}
		
		/// <summary>
		/// None (-1) sits below the loop start, and Count (4) bounds the loop in
		/// ReplaceQualityIcons.
		/// </summary>
		public enum QualityTier {
			None = -1,
			Uncommon,
			Rare,
			Epic,
			Legendary,
			Count
		}
	}
}

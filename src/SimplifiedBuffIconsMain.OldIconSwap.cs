/*
 * Swaps the game's buff icons and colours for sprites from the plugin's asset bundle, or for other
 * sprites already in the game. SetNewIcons drives the work: it starts several addressable sprite
 * loads whose Completed callbacks assign game sprites, then makes synchronous ReplaceIcon calls
 * that look up bundle sprites by name through iconCache. Those calls also parse hex colours and
 * record each changed buff in buffsToGive. mainBundle must be loaded before SetNewIcons runs, and
 * instance must be set before any Log helper is used. GetReadableTexture copies a texture through
 * a temporary render texture so its pixels can be read on the CPU.
 */
using BepInEx;
using RoR2BepInExPack;
using RoR2;
using RoR2.ContentManagement;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SimplifiedBuffIcons {
    public partial class SimplifiedBuffIconsMain : BaseUnityPlugin {
        private static AssetBundle mainBundle;
        public static SimplifiedBuffIconsMain instance { get; private set; }
        /// <summary>
        /// Resolves to an "Icons" folder beside the plugin's own assembly, e.g. a DLL in
        /// plugins/Mod gives plugins/Mod/Icons.
        /// </summary>
        internal static DirectoryInfo exportDirectory = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "Icons"));

        /// <summary>
        /// Maps a sprite name to the bundle sprite found for it, null results included, so a name
        /// shared by several buffs (texSprintDamageCooldownBuffIcon) is loaded from the bundle
        /// once; SetNewIcons sets it to null when finished, so SetNewIcons can only run once.
        /// </summary>
        private Dictionary<string, Sprite> iconCache = new Dictionary<string, Sprite>();

        private void SetNewIcons() {
            // Parsed up front so the async callbacks below can capture these colours; the success
            // flag of each parse is ignored.
            ColorUtility.TryParseHtmlString("#666666", out Color topazColour); // copied from topaz brooch buff
            ColorUtility.TryParseHtmlString("#394142", out Color accelerantColour); // Dark part of accelerant icon tif
            ColorUtility.TryParseHtmlString("#d0d8dc", out Color chefColour); // Oiled icon, light part
            ColorUtility.TryParseHtmlString("#adc152", out Color cookingSpicedColour); // color of the Cooking Spiced icon
            ColorUtility.TryParseHtmlString("#81E3A5", out Color soulCostColour); // Icon inside candle
            ColorUtility.TryParseHtmlString("#24CFFF", out Color chronobauble); // Chronobauble backing on eclipse buff

            // Grab the icons from the game instead of making new ones.

            // Accelerant Icon
            AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(GameAssetPathsBetter.RoR2_DLC2_Chef.texChefOiledDebuffIcon_png), AsyncReferenceHandleUnloadType.Preload).Completed += (x) => {
                // Runs when the load finishes, possibly after SetNewIcons has returned and
                // iconCache is null, so the callbacks use only the Sprite overloads, which never
                // touch the cache.
                var accelerantIcon = x.Result;
                ReplaceIcon(DLC3Content.Buffs.Accelerant, accelerantIcon, accelerantColour, true);
                ReplaceIcon(DLC3Content.Buffs.AccelerantIgnited, accelerantIcon, accelerantColour, true);
            };

            AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(GameAssetPathsBetter.RoR2_Base_EclipseRun.texBuffPermanentCurse_tif), AsyncReferenceHandleUnloadType.Preload).Completed += (x) => {
                var permCurseIcon = x.Result;
                ReplaceIcon(DLC2Content.Buffs.SoulCost, permCurseIcon, soulCostColour, true);
                ReplaceIcon(DLC4Content.Buffs.SmallSoulCost, permCurseIcon, soulCostColour, true);
            };

            AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(GameAssetPathsBetter.RoR2_Base_Common.texBuffOnFireIcon_tif), AsyncReferenceHandleUnloadType.Preload).Completed += (x) => {
                var burnIcon = x.Result;
                ReplaceIcon(DLC2Content.Buffs.CookingRoasted, burnIcon, chefColour, true);
            };

            AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(GameAssetPathsBetter.RoR2_Base_Common.texBuffSlow50Icon_tif), AsyncReferenceHandleUnloadType.Preload).Completed += (x) => {
                var slowIcon = x.Result;
                // This overload passes changeColour false, so BogSlow keeps its existing
                // buffColor.
                ReplaceIcon(DLC4Content.Buffs.BogSlow, slowIcon);
            };

            AssetAsyncReferenceManager<Sprite>.LoadAsset(new AssetReferenceT<Sprite>(GameAssetPathsBetter.RoR2_DLC2_Elites_EliteAurelionite.texBuffAffixAureleonite_png), AsyncReferenceHandleUnloadType.Preload).Completed += (x) => {
                ReplaceIcon(DLC2Content.Buffs.EliteAurelionite, x.Result);
            };

            // Chefs Cooking
            ReplaceIcon(DLC2Content.Buffs.CookingChilled, chefColour);
            ReplaceIcon(DLC2Content.Buffs.CookingChopped, chefColour);
            ReplaceIcon(DLC2Content.Buffs.CookingOiled, chefColour);
            ReplaceIcon(DLC2Content.Buffs.CookingRolled, chefColour);

            // DLC2
            ReplaceIcon(DLC2Content.Buffs.ExtraStatsOnLevelUpBuff, "f4e86e"); // Warbanner
            ReplaceIcon(DLC2Content.Buffs.ElusiveAntlersBuff, "60d7e4"); // Ocean
            ReplaceIcon(DLC2Content.Buffs.AttackSpeedPerNearbyAllyOrEnemyBuff, "5ab999"); // Beating embryo
            ReplaceIcon(DLC2Content.Buffs.HealAndReviveRegenBuff, "36EB3F"); // Iron Will
            ReplaceIcon(DLC2Content.Buffs.FreeUnlocks, "fcff86");

            // DLC3
            ReplaceIcon(DLC3Content.Buffs.CritChanceAndDamage, "216F87"); // Scavengers Gear (Use outline color)
            // The third argument names the bundle sprite to load instead of the buff's current
            // sprite name, letting one bundle sprite serve buffs whose game icons differ.
            ReplaceIcon(DLC3Content.Buffs.SharedSufferingStockEmpty, topazColour, "texSharedSufferingStockIcon"); // Weathered shield
            ReplaceIcon(DLC3Content.Buffs.StimShot, "c8f34d"); // Stims
            ReplaceIcon(DLC3Content.Buffs.SureProc, Color.white); // Ice/whip
            // With no colour given, only the sprite is swapped and the existing buffColor stays.
            ReplaceIcon(DLC3Content.Buffs.Parrying);

            // Requires JumpDamageStrikeCharge to be a BuffDefStockThresholdIcon, since the as cast
            // gives null for any other type.
            BuffDefStockThresholdIcon strikeCharge = DLC3Content.Buffs.JumpDamageStrikeCharge as BuffDefStockThresholdIcon;
            ReplaceIcon(strikeCharge, "9E9E9E", "texJumpDamageStrikeChargedIcon");
            // The first threshold override is handled directly, outside ReplaceIcon: its sprite is
            // loaded from mainBundle without iconCache, under the same name passed above, and its
            // colour becomes the chronobauble blue.
            var strikeOverrides = strikeCharge.iconOverrides[0];
            ExportTexture(strikeOverrides.iconOverride, strikeCharge.buffColor, strikeCharge.name + "Override", true);
            strikeOverrides.iconOverride = mainBundle.LoadAsset<Sprite>("texJumpDamageStrikeChargedIcon");
            strikeOverrides.colorOverride = chronobauble;
            ExportTexture(strikeOverrides.iconOverride, chronobauble, strikeCharge.name + "Override", false);

            // DLC4
            ReplaceIcon(DLC4Content.Buffs.RechargeableExtraJump, cookingSpicedColour);
            ReplaceIcon(DLC4Content.Buffs.RechargeableExtraJumpCounter, cookingSpicedColour);

            ReplaceIcon(DLC4Content.Buffs.SprintDamageSpeed, "8AE386");
            ReplaceIcon(DLC4Content.Buffs.SprintDamageReady, "b0c2ff", "texSprintDamageCooldownBuffIcon");
            ReplaceIcon(DLC4Content.Buffs.SprintDamageCooldown, topazColour, "texSprintDamageCooldownBuffIcon");

            ReplaceIcon(DLC4Content.Buffs.MidasTouchReady, Color.white);
            ReplaceIcon(DLC4Content.Buffs.MidasTouchCooldown, Color.white);

            ReplaceIcon(DLC4Content.Buffs.Clarity, "2ebb9f");

            ReplaceIcon(DLC4Content.Buffs.SacrificeRitualMarked, "08D372");
            ReplaceIcon(DLC4Content.Buffs.Haunted, "89e434");

            // Only the colour changes here, so this buff keeps its icon and is not added to
            // buffsToGive.
            DLC4Content.Buffs.PheromoneExhaustion.buffColor = topazColour;

            ReplaceIcon(DLC4Content.Buffs.VengefulRage, "00FFF5");

            ReplaceIcon(DLC4Content.Buffs.LowHealthOrbSpawnerReady);
            ReplaceIcon(DLC4Content.Buffs.LowHealthOrbSpawnerCooldown);

            ReplaceIcon(DLC4Content.Buffs.WeakAssHamstringJumpReduction, "b3df3a");
            ReplaceIcon(DLC4Content.Buffs.CrowdControlBuff, "4161DE");

            ReplaceIcon(DLC2Content.Buffs.EliteBead);


            // Clear cache when done
            iconCache = null;
        }

        /// <summary>
        /// Accepts hex with or without the leading '#' and always applies the parsed colour.
        /// </summary>
        private void ReplaceIcon(BuffDef buff, string colour, string nameOverride) {
            if (!colour.StartsWith("#")) colour = "#" + colour;
            ColorUtility.TryParseHtmlString(colour, out Color outputColour);
            ReplaceIcon(buff, outputColour, true, nameOverride);
        }

        private void ReplaceIcon(BuffDef buff, Color colour, string nameOverride) {
            ReplaceIcon(buff, colour, true, nameOverride);
        }

        private void ReplaceIcon(BuffDef buff, string colour) => ReplaceIcon(buff, colour, null);

        private void ReplaceIcon(BuffDef buff, Color colour) => ReplaceIcon(buff, colour, null);

        /// <summary>
        /// Color.black is never applied, because changeColour is false; the buff keeps its colour
        /// and only the sprite is swapped.
        /// </summary>
        private void ReplaceIcon(BuffDef buff) => ReplaceIcon(buff, Color.black, false, null);

        /// <summary>
        /// The original sprite and colour go to ExportTexture before anything is changed, because
        /// the assignments below overwrite them on the shared BuffDef.
        /// </summary>
        private void ReplaceIcon(BuffDef buff, Color colour, bool changeColour, string nameOverride = null) {
            // Export the original icon
            ExportTexture(buff.iconSprite, buff.buffColor, buff.name, true);
            // The buff is recorded even if the bundle lookup below fails.
            buffsToGive.Add(buff);

            // Get the icon name and try to grab it from the bundle
            var name = nameOverride ?? buff.iconSprite.name;
            // On a miss, the bundle is searched once and the result is cached even when null, so a
            // missing name warns on every use but costs only one LoadAsset.
            if (!iconCache.TryGetValue(name, out var newIcon)) {
                newIcon = mainBundle.LoadAsset<Sprite>(name);
                iconCache.Add(name, newIcon);
            }

            // The colour is set before the sprite check, so a buff whose bundle sprite is missing
            // still gets its new colour, and the export below sees the updated colour.
            if (changeColour) buff.buffColor = colour;

            // Unity's bool conversion is false for a null or destroyed sprite; in that case the
            // buff keeps its game icon.
            if (newIcon) {
                buff.iconSprite = newIcon;
                ExportTexture(newIcon, buff.buffColor, buff.name, false);
            } else {
                LogWarning($"Failed to load \"{name}\" for buff \"{buff.name}\"");
            }
        }

        private void ReplaceIcon(BuffDef buff, Sprite newIcon) => ReplaceIcon(buff, newIcon, Color.black, false);

        /// <summary>
        /// Follows the same steps as the bundle overload but takes the sprite directly, with no
        /// cache lookup and no null check; the async callbacks in SetNewIcons rely on this.
        /// </summary>
        private void ReplaceIcon(BuffDef buff, Sprite newIcon, Color colour, bool changeColour) {
            // Export the original icon
            ExportTexture(buff.iconSprite, buff.buffColor, buff.name, true);
            buffsToGive.Add(buff);

            if (changeColour) buff.buffColor = colour;

            buff.iconSprite = newIcon;
            ExportTexture(newIcon, buff.buffColor, buff.name, false);
        }

        /// <summary>
        /// Game textures may not be CPU-readable, so the source is drawn onto a temporary ARGB32
        /// sRGB render texture and read back from there at the same width and height.
        /// </summary>
        internal static Texture2D GetReadableTexture(Texture2D source) {
            RenderTexture tmp = RenderTexture.GetTemporary(
                                    source.width,
                                    source.height,
                                    0,
                                    RenderTextureFormat.ARGB32,
                                    RenderTextureReadWrite.sRGB);
            // Blit the pixels on texture to the RenderTexture
            Graphics.Blit(source, tmp);
            // Backup the currently set RenderTexture
            RenderTexture previous = RenderTexture.active;
            // Set the current RenderTexture to the temporary one we created
            RenderTexture.active = tmp;
            // Create a new readable Texture2D to copy the pixels to it
            Texture2D myTexture2D = new Texture2D(source.width, source.height);
            // Copy the pixels from the RenderTexture to the new Texture
            myTexture2D.ReadPixels(new Rect(0, 0, tmp.width, tmp.height), 0, 0);
            // Apply uploads the pixels read back, so the GPU copy of the new texture matches them.
            myTexture2D.Apply();
            // Reset the active RenderTexture
            RenderTexture.active = previous;
            // Release the temporary RenderTexture
            RenderTexture.ReleaseTemporary(tmp);

            // Returns a new Texture2D owned by the caller; the temporary render texture has
            // already been released and the previously active one restored.
            return myTexture2D;
        }

        private void ExportTexture(Sprite sprite, Color color, string buffName, bool baseIcon) {
        }

        /// <summary>
        /// Each helper forwards to the Logger of the static instance, so they fail if called before
        /// instance is assigned.
        /// </summary>
        internal static void LogFatal(object data) => instance.Logger.LogFatal(data);
        internal static void LogError(object data) => instance.Logger.LogError(data);
        internal static void LogWarning(object data) => instance.Logger.LogWarning(data);
        internal static void LogMessage(object data) => instance.Logger.LogMessage(data);
        internal static void LogInfo(object data) => instance.Logger.LogInfo(data);
        internal static void LogDebug(object data) => instance.Logger.LogDebug(data);
    }
}

/*
 * Entry point of the plugin. Awake wires up logging, stores the plugin info, then initializes
 * content, settings bound to BepInEx config, hooks and icon processing in that sequence. The asset
 * and export paths are derived from the stored plugin location. A console command, active only in
 * debug mode, applies each buff in the shared list to the first player's body.
 */
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using RoR2;
using RoR2.ContentManagement;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace SimplifiedBuffIcons
{
    [BepInDependency("___riskofthunder.RoR2BepInExPack", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.content_management", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.Gorakh.ItemQualities", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInPlugin(GUID, MODNAME, VERSION)]
    public partial class SimplifiedBuffIconsMain : BaseUnityPlugin
    {
        public const string GUID = "com.zenmetia.simplifiedbufficons";
        public const string MODNAME = "Simplified Buff Icons";
        public const string VERSION = "1.0.0";

        /// <summary>
        /// Evaluated once when the class is initialized, from the plugins the chainloader has
        /// loaded; true only when the optional quality mod is present.
        /// </summary>
        public static readonly bool QualityInstalled = Chainloader.PluginInfos.ContainsKey("com.Gorakh.ItemQualities");

        public static PluginInfo pluginInfo { get; private set; }
        public static List<BuffDef> buffsToGive = new List<BuffDef>();

        /// <summary>
        /// Both paths dereference pluginInfo, so they are usable only after Awake assigns it.
        /// </summary>
        public static string AssetBundlePath => Path.Combine(Path.GetDirectoryName(pluginInfo.Location), "SimplifiedBuffIconsAssets");
        public static string ExportDirectory => Path.Combine(Path.GetDirectoryName(pluginInfo.Location), "Icons");

        private void Awake()
        {
            SimplifiedBuffIcons.Logger.Init(base.Logger);
            pluginInfo = Info;

            Content.Init();

            IconConfig.Init(Config);
            Hooks.Init();
            IconStuff.Init();
        }

        [ConCommand(commandName = "buff_icon_test", flags = ConVarFlags.None, helpText = "SimplifiedBuffIcons Test")]
        private static void CCBuffIconTest(ConCommandArgs args)
        {
            // Does nothing unless the debug setting is enabled.
            if (!IconConfig.debugMode.Value) { return; }
            if (PlayerCharacterMasterController.instances.Count == 0) { return; }
            var body = PlayerCharacterMasterController.instances[0].body;
            if (body == null) { return; }
            // Adds one stack per entry, so a buff listed twice gets two stacks.
            foreach (var buff in buffsToGive)
                body.AddUnmanagedBuff(buff, 1);
        }
    }
}

// The example host: it does the loader's and the game's part for the plugin, and no more.
// Usage: Host [game folder, default "game"] [--quality]
// Lines read from input: "buff <bdName> <count>" sets a buff count on the player, "hud" prints the
// player's visible buffs, anything else goes to the game's console (e.g. "buff_icon_test").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Bootstrap;
using RoR2;
using Console = System.Console;
using RoR2.ContentManagement;
using RoR2.UI;

var gameDirectory = Path.GetFullPath(args.FirstOrDefault(x => !x.StartsWith("--")) ?? "game");

// Lay the plugin out in the game folder; a file there that is newer (edited by hand) is kept.
var pluginDirectory = Path.Combine(gameDirectory, "BepInEx", "plugins", "SimplifiedBuffIcons");
Directory.CreateDirectory(pluginDirectory);
foreach (var file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "plugin"))) {
	var target = Path.Combine(pluginDirectory, Path.GetFileName(file));
	if (!File.Exists(target) || File.GetLastWriteTimeUtc(target) < File.GetLastWriteTimeUtc(file))
		File.Copy(file, target, true);
}

var plugins = new List<Type>(Assembly.LoadFrom(Path.Combine(pluginDirectory, "SimplifiedBuffIcons.dll")).GetTypes());
if (args.Contains("--quality"))
	plugins.Add(typeof(ItemQualities.ItemQualitiesPlugin));

Chainloader.Start(gameDirectory, plugins);
ContentManager.LoadContentPacks();
BuffCatalog.Init();
var player = new PlayerCharacterMasterController { body = new CharacterBody() };
PlayerCharacterMasterController.instances.Add(player);

string line;
while ((line = Console.ReadLine()) != null) {
	var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 3 && words[0] == "buff")
		player.body.SetBuffCount(BuffCatalog.FindBuffIndex(words[1]), int.Parse(words[2]));
	else if (line.Trim() == "hud")
		foreach (var icon in BuffDisplay.Describe(player.body))
			Console.WriteLine(icon);
	else
		RoR2.Console.Submit(line);
}

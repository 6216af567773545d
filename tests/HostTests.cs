// The plugin's jobs as a user runs them: through the example host, one fresh game folder a test.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace SimplifiedBuffIcons.Tests {
	public class HostTests : IDisposable {
		/// <summary>
		/// The host assembly path comes from the one assembly metadata entry keyed "Host". Single
		/// throws if there are none or several, and every test then fails before it starts.
		/// </summary>
		private static readonly string HostDll = typeof(HostTests).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().Single(x => x.Key == "Host").Value;
		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets its own random folder under
		/// the temp path as its game folder.
		/// </summary>
		private readonly string _game = Path.Combine(Path.GetTempPath(), "sbi-" + Guid.NewGuid().ToString("N"));
		private string ConfigPath => Path.Combine(_game, "BepInEx", "config", "com.zenmetia.simplifiedbufficons.cfg");
		private string PluginDirectory => Path.Combine(_game, "BepInEx", "plugins", "SimplifiedBuffIcons");

		/// <summary>
		/// Deletes the test's game folder and everything the host wrote into it.
		/// </summary>
		public void Dispose() => Directory.Delete(_game, true);

		/// <summary>
		/// Starts "dotnet &lt;host&gt; &lt;game folder&gt; &lt;extra args&gt;", sends the input as
		/// stdin, and returns everything the host printed. A non-zero exit code fails the test
		/// here.
		/// </summary>
		private string Run(string input, params string[] args) {
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true };
			// ArgumentList passes each value as one argument, so a temp path with spaces needs no
			// quoting.
			foreach (var arg in new[] { HostDll, _game }.Concat(args))
				start.ArgumentList.Add(arg);
			using var host = Process.Start(start);
			host.StandardInput.Write(input);
			// Closing stdin marks the end of the command list.
			host.StandardInput.Close();
			// Output is read to the end before waiting for exit, so the host cannot block on a
			// full output pipe.
			var output = host.StandardOutput.ReadToEnd();
			host.WaitForExit();
			Assert.Equal(0, host.ExitCode);
			return output;
		}

		private void SetConfig(string key, bool value) {
			// Swaps the opposite line "key = false/true" for the wanted one. If the key is
			// missing, or the value is already set, the file stays as it was.
			string Line(bool on) => $"{key} = {(on ? "true" : "false")}";
			File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace(Line(!value), Line(value)));
		}

		[Fact]
		public void StartWritesEverySettingAndReadsAChangedValueBack() {
			// An empty command list just starts the host, which writes the default config.
			var output = Run("");

			var lines = File.ReadAllLines(ConfigPath);
			// Each setting line contains " = ", so this counts 27 settings across the five
			// sections checked next.
			Assert.Equal(27, lines.Count(x => x.Contains(" = ")));
			Assert.Equal(new[] { "[Chef]", "[Buff Icons]", "[Debuff Icons]", "[Elite Icons]", "[Dev]" }, lines.Where(x => x.StartsWith("[")));
			Assert.Contains("## Stacks all of chefs \"mark\" buffs into one icon that changes based on which ones are applied.", lines);
			Assert.Contains("Debug Mode = false", lines);
			Assert.DoesNotContain("[Warning", output);

			// The config is changed after the first run, so the second run shows the file is read
			// back. With the setting off, the buff keeps its game sprite and #FFD27F, not the
			// bundle's #F4E86E.
			SetConfig("Prayer Beads", false);
			output = Run("buff bdExtraStatsOnLevelUpBuff 1\nhud\n");
			Assert.Contains("bdExtraStatsOnLevelUpBuff: texBuffExtraStatsOnLevelUpBuffIcon (game) #FFD27F", output);
			Assert.Contains("Prayer Beads = false", File.ReadAllLines(ConfigPath));
		}

		[Fact]
		public void SwapShowsBundleAndGameSpritesInTheirColours() {
			// With Debug Mode off, buff_icon_test prints nothing here. The misspelled
			// buff_icon_tset gives the only non-hud line.
			var output = Run("buff bdExtraStatsOnLevelUpBuff 2\nbuff bdSureProc 1\nbuff bdParrying 1\nbuff bdAccelerantIgnited 1\nbuff bdJumpDamageStrikeCharge 5\nbuff bdCookingChopped 1\nbuff_icon_test\nbuff_icon_tset\nhud\n");

			// Equal on the split lines also pins the hud order, which differs from the order the
			// buffs were applied. Counts above one appear as "x2" and "x5".
			Assert.Equal(new[] {
				"\"buff_icon_tset\" is not a known command.",
				"bdCookingChopped: texBuffCookingChoppedIcon (game) #E0E0E0",
				"bdExtraStatsOnLevelUpBuff: texBuffExtraStatsOnLevelUpBuffIcon (SimplifiedBuffIconsAssets) #F4E86E x2",
				"bdAccelerantIgnited: texChefOiledDebuffIcon (game) #394142",
				"bdSureProc: texBuffSureProcIcon (SimplifiedBuffIconsAssets) #FFFFFF",
				"bdParrying: texBuffParryingIcon (SimplifiedBuffIconsAssets) #E8B64C",
				"bdJumpDamageStrikeCharge: texJumpDamageStrikeChargedIcon (SimplifiedBuffIconsAssets) #24CFFF x5",
			}, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
			// Without Debug Mode, no Icons folder is exported.
			Assert.False(Directory.Exists(Path.Combine(PluginDirectory, "Icons")));
		}

		[Fact]
		public void MissingBundleSpriteWarnsAndLeavesOnlyThatBuff() {
			Run("");
			var bundle = Path.Combine(PluginDirectory, "SimplifiedBuffIconsAssets");
			// Drops the "Sprite texBuffClarityIcon" line from the bundle written by the first run,
			// so only that sprite is missing on the next start.
			File.WriteAllLines(bundle, File.ReadAllLines(bundle).Where(x => x != "Sprite texBuffClarityIcon"));

			var output = Run("buff bdClarity 1\nbuff bdHaunted 1\nhud\n");

			// The source line number is matched with \d+, so the pattern keeps working when that
			// line moves.
			Assert.Matches(@"\[Warning:Simplified Buff Icons\] \[IconStuff\.cs:\d+\] Failed to load ""texBuffClarityIcon"" for buff ""bdClarity""", output);
			// The failed buff keeps the game sprite and colour, while bdHaunted still swaps.
			Assert.Contains("bdClarity: texBuffClarityIcon (game) #E1F5FE", output);
			Assert.Contains("bdHaunted: texBuffHauntedIcon (SimplifiedBuffIconsAssets) #89E434", output);
		}

		[Fact]
		public void CombinedCookingMarksShowOneIconForTheExactMarks() {
			Run("");
			SetConfig("Combined Cooking Marks", true);

			// Chopped plus roasted shows as texCookingMarks5. After chopped is set to 0, roasted
			// alone shows as texCookingMarks4. The single marks never appear as their own hud
			// lines.
			var output = Run("buff bdCookingChopped 1\nbuff bdCookingRoasted 1\nhud\nbuff bdCookingChopped 0\nhud\n");

			Assert.Equal(new[] {
				"bdStackedCookingMarks: texCookingMarks5 (SimplifiedBuffIconsAssets) #D0D8DC",
				"bdStackedCookingMarks: texCookingMarks4 (SimplifiedBuffIconsAssets) #D0D8DC",
			}, output.Split('\n', StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void QualityTiersGetTheirSpritesWhenTheModIsLoaded() {
			// The "--quality" argument makes the host load the quality tiers, so the Rare and
			// Legendary buffs exist.
			var output = Run("buff bdAttackSpeedPerNearbyAllyOrEnemyBuffRare 1\nbuff bdAttackSpeedPerNearbyAllyOrEnemyBuffLegendary 1\nhud\n", "--quality");

			Assert.Contains("bdAttackSpeedPerNearbyAllyOrEnemyBuffRare: texBuffAttackSpeedPerNearbyAllyOrEnemyBuffIconRare (SimplifiedBuffIconsAssets) #E7543A", output);
			Assert.Contains("bdAttackSpeedPerNearbyAllyOrEnemyBuffLegendary: texBuffAttackSpeedPerNearbyAllyOrEnemyBuffIconLegendary (SimplifiedBuffIconsAssets) #FFB400", output);
		}

		[Fact]
		public void DebugModeExportsTintedIconsAndTheCommandGivesEverySwappedBuff() {
			Run("");
			SetConfig("Debug Mode", true);

			var output = Run("buff_icon_test\nhud\n");

			var icons = Path.Combine(PluginDirectory, "Icons");
			// The exported swap is tinted with the buff colour #F4E86E. The _orig export keeps the
			// game colour #FFD27F. Alpha is 0xFF and the last argument marks the pixel as not
			// grayscale.
			var swapped = BigGustave.Png.Open(File.ReadAllBytes(Path.Combine(icons, "bdExtraStatsOnLevelUpBuff.png"))).GetPixel(0, 0);
			var original = BigGustave.Png.Open(File.ReadAllBytes(Path.Combine(icons, "bdExtraStatsOnLevelUpBuff_orig.png"))).GetPixel(3, 3);
			Assert.Equal(new BigGustave.Pixel(0xF4, 0xE8, 0x6E, 0xFF, false), swapped);
			Assert.Equal(new BigGustave.Pixel(0xFF, 0xD2, 0x7F, 0xFF, false), original);
			Assert.Contains("bdExtraStatsOnLevelUpBuff: texBuffExtraStatsOnLevelUpBuffIcon (SimplifiedBuffIconsAssets) #F4E86E", output);
			// bdAccelerant and bdEliteBead were never applied, so with Debug Mode on the command
			// lists every swapped buff.
			Assert.Contains("bdAccelerant: texChefOiledDebuffIcon (game) #394142", output);
			Assert.Contains("bdEliteBead: texBuffEliteBeadIcon (SimplifiedBuffIconsAssets) #5A2E8C", output);
		}
	}
}

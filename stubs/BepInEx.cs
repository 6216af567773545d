/*
 * Stand-in for the BepInEx mod loader: plugin attributes, the plugin base class, a config file that
 * really reads and writes "[Section]" / "Key = value", log sources that print to the console, and a
 * chainloader that lists every plugin, then creates each one and calls its Awake.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx {
	[AttributeUsage(AttributeTargets.Class)]
	public class BepInPlugin : Attribute {
		public BepInPlugin(string GUID, string Name, string Version) {
			this.GUID = GUID;
			this.Name = Name;
			this.Version = new Version(Version);
		}

		public string GUID { get; }
		public string Name { get; }
		public Version Version { get; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class BepInDependency : Attribute {
		public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

		public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) {
			this.DependencyGUID = DependencyGUID;
			this.Flags = Flags;
		}

		public string DependencyGUID { get; }
		public DependencyFlags Flags { get; }
	}

	public class PluginInfo {
		public BepInPlugin Metadata { get; internal set; }
		public string Location { get; internal set; }
		public BaseUnityPlugin Instance { get; internal set; }
	}

	/// <summary>
	/// Info, Logger and Config stay null until the chainloader sets them after construction, so a
	/// plugin's constructor or field initializers can't use them. In BepInEx the base constructor
	/// sets all three.
	/// </summary>
	public abstract class BaseUnityPlugin {
		public PluginInfo Info { get; internal set; }
		protected internal ManualLogSource Logger { get; internal set; }
		public ConfigFile Config { get; internal set; }
	}
}

namespace BepInEx.Bootstrap {
	public static class Chainloader {
		public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();

		/// <summary>
		/// Lists every plugin first, so a plugin's static state may already ask which others are
		/// loaded; then gives each its Info, Logger and a config file under the game folder and calls
		/// Awake.
		/// </summary>
		public static void Start(string gameDirectory, IEnumerable<Type> types) {
			// BepInDependency attributes are never read here, so plugins are created in the order
			// given, and one whose hard dependency is absent still loads. BepInEx instead orders
			// plugins by their dependencies and skips such a plugin.
			var plugins = types.Where(x => x.GetCustomAttribute<BepInPlugin>() != null).ToList();
			foreach (var type in plugins) {
				var metadata = type.GetCustomAttribute<BepInPlugin>();
				PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata, Location = type.Assembly.Location };
			}

			foreach (var type in plugins) {
				var info = PluginInfos[type.GetCustomAttribute<BepInPlugin>().GUID];
				var plugin = (BaseUnityPlugin) Activator.CreateInstance(type);
				plugin.Info = info;
				plugin.Logger = new ManualLogSource(info.Metadata.Name);
				plugin.Config = new ConfigFile(Path.Combine(gameDirectory, "BepInEx", "config", info.Metadata.GUID + ".cfg"), false, info.Metadata);
				info.Instance = plugin;
				type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
			}
		}
	}
}

namespace BepInEx.Configuration {
	public abstract class ConfigEntryBase {
		internal string Section, Key, Description;
		internal object Default;

		internal abstract object BoxedValue { get; set; }
	}

	public sealed class ConfigEntry<T> : ConfigEntryBase {
		public T Value { get; set; }

		internal override object BoxedValue {
			get => Value;
			set => Value = (T) value;
		}
	}

	public class ConfigFile {
		private readonly string _path;
		private readonly BepInPlugin _owner;
		private readonly Dictionary<(string, string), string> _fromFile = new Dictionary<(string, string), string>();
		private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

		public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null) {
			_path = configPath;
			_owner = ownerMetadata;
			if (File.Exists(configPath)) {
				var section = "";
				foreach (var line in File.ReadAllLines(configPath).Select(x => x.Trim())) {
					if (line.StartsWith("[") && line.EndsWith("]"))
						section = line.Substring(1, line.Length - 2);
					else if (!line.StartsWith("#") && line.Contains("="))
						_fromFile[(section, line.Split('=')[0].Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
				}
			}
			if (saveOnInit)
				Save();
		}

		/// <summary>A value in the file wins over the default unless it can't be read as T.</summary>
		public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) {
			// Binding the same section and key twice adds a second entry here, and Save writes it
			// twice. BepInEx hands back the entry already bound.
			var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Default = defaultValue, Value = defaultValue };
			if (_fromFile.TryGetValue((section, key), out var text)) {
				try {
					entry.Value = (T) Convert.ChangeType(text, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
				} catch (FormatException) { }
			}
			_entries.Add(entry);
			Save();
			return entry;
		}

		public void Save() {
			Directory.CreateDirectory(Path.GetDirectoryName(_path));
			using var writer = new StreamWriter(_path);
			if (_owner != null)
				writer.WriteLine($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n## Plugin GUID: {_owner.GUID}");
			foreach (var section in _entries.GroupBy(x => x.Section)) {
				writer.WriteLine($"\n[{section.Key}]");
				foreach (var entry in section) {
					writer.WriteLine();
					if (!string.IsNullOrEmpty(entry.Description))
						writer.WriteLine($"## {entry.Description}");
					writer.WriteLine($"# Setting type: {entry.Default.GetType().Name}\n# Default value: {Format(entry.Default)}\n{entry.Key} = {Format(entry.BoxedValue)}");
				}
			}
		}

		private static string Format(object value) => value is bool b ? (b ? "true" : "false") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
	}
}

namespace BepInEx.Logging {
	public class ManualLogSource {
		public ManualLogSource(string sourceName) => SourceName = sourceName;

		public string SourceName { get; }

		private void Log(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");

		public void LogDebug(object data) => Log("Debug", data);
		public void LogError(object data) => Log("Error", data);
		public void LogFatal(object data) => Log("Fatal", data);
		public void LogInfo(object data) => Log("Info", data);
		public void LogMessage(object data) => Log("Message", data);
		public void LogWarning(object data) => Log("Warning", data);
	}
}

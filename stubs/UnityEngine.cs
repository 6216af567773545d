/*
 * Stand-in for the Unity engine (UnityEngine, Addressables): objects, colours, textures held as
 * pixel arrays on the CPU, a render target that Graphics.Blit really copies into, and asset bundles
 * read from a plain text file. It is not the engine; it only lets the plugin's code run.
 *
 * Bundle file format: a line "<Type> <name>" starts an asset; indented lines "<field> <value>" set
 * its fields. An array field takes one line per element, written as "key=value" pairs. Sprites are
 * blank 4x4 white placeholders, because the art is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine {
	public class Object {
		private bool _destroyed;
		public string name { get; set; }

		public static implicit operator bool(Object obj) => obj != null && !obj._destroyed;

		public static void DestroyImmediate(Object obj) => obj._destroyed = true;
	}

	public class ScriptableObject : Object {
		public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CreateAssetMenuAttribute : Attribute {
		public string menuName { get; set; }
	}

	public struct Color {
		public float r, g, b, a;

		public Color(float r, float g, float b, float a = 1f) {
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static Color white => new Color(1f, 1f, 1f);
		public static Color black => new Color(0f, 0f, 0f);

		public static Color operator *(Color x, Color y) => new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a);
	}

	public static class ColorUtility {
		/// <summary>Reads "#RRGGBB" or "#RRGGBBAA"; anything else fails and gives a clear colour.</summary>
		public static bool TryParseHtmlString(string htmlString, out Color color) {
			color = default;
			var hex = htmlString ?? "";
			if (!hex.StartsWith("#") || (hex.Length != 7 && hex.Length != 9) || !uint.TryParse(hex.Substring(1), System.Globalization.NumberStyles.HexNumber, null, out var value))
				return false;

			if (hex.Length == 7)
				value = (value << 8) | 0xFF;
			color = new Color((value >> 24) / 255f, ((value >> 16) & 0xFF) / 255f, ((value >> 8) & 0xFF) / 255f, (value & 0xFF) / 255f);
			return true;
		}
	}

	public struct Rect {
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public class Texture : Object {
		public int width { get; }
		public int height { get; }
		internal Color[] pixels;

		protected Texture(int width, int height) {
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
	}

	public class Texture2D : Texture {
		public Texture2D(int width, int height) : base(width, height) { }

		public Color[] GetPixels() => (Color[]) pixels.Clone();

		public void SetPixels(Color[] colors) => colors.CopyTo(pixels, 0);

		/// <summary>Copies a block of the active RenderTexture into this texture at (destX, destY).</summary>
		public void ReadPixels(Rect source, int destX, int destY) {
			var from = RenderTexture.active;
			for (var y = 0; y < (int) source.height; y++)
				for (var x = 0; x < (int) source.width; x++)
					pixels[(destY + y) * width + destX + x] = from.pixels[((int) source.y + y) * from.width + (int) source.x + x];
		}

		public void Apply() { }

		/// <summary>Rows are stored bottom-up as in Unity, so they are flipped for the PNG.</summary>
		public byte[] EncodeToPNG() {
			static byte Channel(float value) => (byte) Math.Round(Math.Max(0f, Math.Min(1f, value)) * 255f);

			var png = BigGustave.PngBuilder.Create(width, height, true);
			for (var y = 0; y < height; y++)
				for (var x = 0; x < width; x++) {
					var c = pixels[y * width + x];
					png.SetPixel(new BigGustave.Pixel(Channel(c.r), Channel(c.g), Channel(c.b), Channel(c.a), false), x, height - 1 - y);
				}
			return png.Save();
		}
	}

	public enum RenderTextureFormat { ARGB32, ARGBFloat }

	public enum RenderTextureReadWrite { Default, Linear, sRGB }

	public class RenderTexture : Texture {
		private RenderTexture(int width, int height) : base(width, height) { }

		public static RenderTexture active { get; set; }

		public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height);

		public static void ReleaseTemporary(RenderTexture temp) => DestroyImmediate(temp);
	}

	public static class Graphics {
		/// <summary>Copies the source into the target, sampling the nearest pixel when sizes differ.</summary>
		public static void Blit(Texture source, RenderTexture dest) {
			for (var y = 0; y < dest.height; y++)
				for (var x = 0; x < dest.width; x++)
					dest.pixels[y * dest.width + x] = source.pixels[y * source.height / dest.height * source.width + x * source.width / dest.width];
		}
	}

	public class Sprite : Object {
		public Texture2D texture { get; internal set; }
		/// <summary>Where the sprite was loaded from: "game" or the bundle's file name. Not part of the engine.</summary>
		internal string source;

		internal static Sprite Placeholder(string name, string source) {
			var texture = new Texture2D(4, 4) { name = name };
			texture.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray());
			return new Sprite { name = name, texture = texture, source = source };
		}
	}

	public class AssetBundle : Object {
		private readonly Dictionary<string, (string type, List<string[]> fields)> _entries = new Dictionary<string, (string, List<string[]>)>();
		private readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		/// <summary>Returns null when the file is missing, as Unity does.</summary>
		public static AssetBundle LoadFromFile(string path) {
			if (!File.Exists(path))
				return null;

			var bundle = new AssetBundle { name = Path.GetFileName(path) };
			List<string[]> fields = null;
			foreach (var line in File.ReadAllLines(path)) {
				if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
					continue;

				var parts = line.Trim().Split(new[] { ' ' }, 2);
				if (char.IsWhiteSpace(line[0])) {
					fields.Add(parts);
				} else {
					fields = new List<string[]>();
					bundle._entries[parts[1].Trim()] = (parts[0], fields);
				}
			}
			return bundle;
		}

		/// <summary>Returns null for a name the bundle lacks or an asset of another type.</summary>
		public T LoadAsset<T>(string name) where T : Object {
			if (_loaded.TryGetValue(name, out var loaded))
				return loaded as T;
			if (!_entries.TryGetValue(name, out var entry) || typeof(T).Name != entry.type)
				return null;

			Object asset;
			if (entry.type == nameof(Sprite)) {
				asset = Sprite.Placeholder(name, this.name);
			} else {
				asset = (Object) Activator.CreateInstance(typeof(T));
				asset.name = name;
				foreach (var field in entry.fields)
					SetField(asset, field[0], field.Length > 1 ? field[1].Trim() : "");
			}
			_loaded[name] = asset;
			return (T) asset;
		}

		private void SetField(object target, string fieldName, string value) {
			var field = target.GetType().GetField(fieldName);
			if (!field.FieldType.IsArray) {
				field.SetValue(target, Parse(field.FieldType, value));
				return;
			}

			var elementType = field.FieldType.GetElementType();
			var element = Activator.CreateInstance(elementType);
			foreach (var pair in value.Split(' ').Select(x => x.Split('=')))
				SetField(element, pair[0], pair[1]);

			var old = (Array) field.GetValue(target) ?? Array.CreateInstance(elementType, 0);
			var array = Array.CreateInstance(elementType, old.Length + 1);
			old.CopyTo(array, 0);
			array.SetValue(element, old.Length);
			field.SetValue(target, array);
		}

		private object Parse(Type type, string value) {
			if (type == typeof(Sprite))
				return LoadAsset<Sprite>(value);
			if (type == typeof(Color)) {
				ColorUtility.TryParseHtmlString(value, out var colour);
				return colour;
			}
			if (type.IsEnum)
				return Enum.Parse(type, value);
			return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}

namespace UnityEngine.AddressableAssets {
	public class AssetReferenceT<TObject> where TObject : Object {
		public AssetReferenceT(string guid) => RuntimeKey = guid;

		public object RuntimeKey { get; }
	}
}

namespace UnityEngine.ResourceManagement.AsyncOperations {
	/// <summary>
	/// The stand-in loads at once, so every handle is already done; as in Unity, a Completed
	/// callback added to a done handle runs straight away.
	/// </summary>
	public class AsyncOperationHandle<TObject> {
		internal AsyncOperationHandle(TObject result) => Result = result;

		public TObject Result { get; }

		public event Action<AsyncOperationHandle<TObject>> Completed {
			add => value(this);
			remove { }
		}
	}
}

/*
 * Stand-in for MMHOOK's On. hooks: each event keeps the hooks added to it, and the stand-in game
 * method runs through them. The last hook added runs first; each gets orig, which calls the hook
 * added before it and, at the end, the game's own code.
 */
using System.Collections.Generic;

namespace On.RoR2 {
	public static class CharacterBody {
		public delegate void orig_SetBuffCount(global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);
		public delegate void hook_SetBuffCount(orig_SetBuffCount orig, global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount);

		private static readonly List<hook_SetBuffCount> Hooks = new List<hook_SetBuffCount>();

		public static event hook_SetBuffCount SetBuffCount {
			add => Hooks.Add(value);
			remove => Hooks.Remove(value);
		}

		internal static void Run(orig_SetBuffCount original, global::RoR2.CharacterBody self, global::RoR2.BuffIndex buffType, int newCount) {
			foreach (var hook in Hooks.ToArray()) {
				var next = original;
				original = (s, b, n) => hook(next, s, b, n);
			}
			original(self, buffType, newCount);
		}
	}
}

namespace On.RoR2.UI {
	public static class BuffIcon {
		public delegate void orig_UpdateIcon(global::RoR2.UI.BuffIcon self);
		public delegate void hook_UpdateIcon(orig_UpdateIcon orig, global::RoR2.UI.BuffIcon self);

		private static readonly List<hook_UpdateIcon> Hooks = new List<hook_UpdateIcon>();

		public static event hook_UpdateIcon UpdateIcon {
			add => Hooks.Add(value);
			remove => Hooks.Remove(value);
		}

		internal static void Run(orig_UpdateIcon original, global::RoR2.UI.BuffIcon self) {
			foreach (var hook in Hooks.ToArray()) {
				var next = original;
				original = s => hook(next, s);
			}
			original(self);
		}
	}
}

/*
 * Keeps the combined cooking-mark buff in step with the four separate mark buffs. It also hides
 * that buff's stack number in the UI, since the number is a flag set rather than a count.
 */
using MonoMod.Cil;
using RoR2;
using UnityEngine;

namespace SimplifiedBuffIcons {
	public static class Hooks {
		public static void Init() {
			On.RoR2.CharacterBody.SetBuffCount += CharacterBodyOnSetBuffCount;

			On.RoR2.UI.BuffIcon.UpdateIcon += static(orig, self) => {
				orig(self);
				if (self.buffDef == Content.StackedMarks) {
					self.stackCount.enabled = false;
				}
			};
		}

		private static void CharacterBodyOnSetBuffCount(On.RoR2.CharacterBody.orig_SetBuffCount orig, CharacterBody self, BuffIndex buffType, int newCount) {
			orig(self, buffType, newCount);

			// Skipping changes to the combined buff stops recursion, because the SetBuffCount call
			// below re-enters this hook.
			if (!IconConfig.stackedChefMarks.Value || buffType == Content.StackedMarks.buffIndex)
				return;

			var chopped = self.HasBuff(DLC2Content.Buffs.CookingChopped);
			var oiled = self.HasBuff(DLC2Content.Buffs.CookingOiled);
			var roasted = self.HasBuff(DLC2Content.Buffs.CookingRoasted);
			var rolled = self.HasBuff(DLC2Content.Buffs.CookingRolled);
				
			var marks = ChefBuffDef.ChefCookingMarks.None;

			if (chopped)
				marks |= ChefBuffDef.ChefCookingMarks.Chopped;

			if (oiled)
				marks |= ChefBuffDef.ChefCookingMarks.Oiled;

			if (roasted)
				marks |= ChefBuffDef.ChefCookingMarks.Roasted;

			if (rolled)
				marks |= ChefBuffDef.ChefCookingMarks.Rolled;

			// For example, Chopped and Rolled give 1|8 = 9 stacks, and no marks give 0.
			self.SetBuffCount(Content.StackedMarks.buffIndex, (int) marks);
		}
	}
}

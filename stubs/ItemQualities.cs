/*
 * Stand-in for the ItemQualities mod: a plugin with its GUID that adds one buff per quality tier of
 * the buffs it covers (the lantern's among them), each with its own placeholder icon and tier colour.
 * The example host loads it only when asked.
 */
using BepInEx;
using RoR2;

namespace ItemQualities {
	[BepInPlugin("com.Gorakh.ItemQualities", "ItemQualities", "1.0.0")]
	public class ItemQualitiesPlugin : BaseUnityPlugin {
		private static readonly (string tier, string colour)[] Tiers = { ("Uncommon", "#77FF17"), ("Rare", "#E7543A"), ("Epic", "#C153FF"), ("Legendary", "#FFB400") };

		private void Awake() {
			foreach (var buff in new[] { DLC2Content.Buffs.AttackSpeedPerNearbyAllyOrEnemyBuff, DLC4Content.Buffs.Clarity }) {
				foreach (var (tier, colour) in Tiers) {
					var tierBuff = BuffDef.Make(buff.name.Substring(2) + tier, colour);
					tierBuff.iconSprite = UnityEngine.Sprite.Placeholder(buff.iconSprite.name + tier, "game");
					R2API.ContentAddition.AddBuffDef(tierBuff);
				}
			}
		}
	}
}

/*
 * Supplies one combined buff whose icon is picked from its stack count, read as a set of
 * cooking-mark bit flags. The count is written elsewhere, and each serialized entry maps one exact
 * flag combination to a sprite.
 */
using RoR2;
using UnityEngine;

namespace SimplifiedBuffIcons {
    [CreateAssetMenu(menuName = "Zenmetia/BuffDef - Chef")]
    public class ChefBuffDef : BuffDef {
        public MarkIconOverride[] iconOverrides;

        public override (Sprite sprite, Color colour) GetSpriteAndColor(int stacks) => (GetSprite(stacks: stacks), buffColor);

        /// <summary>
        /// This is an exact-match lookup. A stack count of 5 (Chopped|Roasted) matches only an
        /// entry whose marks equal 5, not one holding Chopped alone. The first match wins, and with
        /// no match the buff keeps iconSprite.
        /// </summary>
        public override Sprite GetSprite(int stacks) {
            var iconOverride = iconSprite;

            var stack = (ChefCookingMarks) stacks;

            foreach (var combinedIcon in iconOverrides) {
                if (combinedIcon.marks != stack)
                    continue;

                iconOverride = combinedIcon.iconOverride;

                break;
            }

            return iconOverride;
        }

        [System.Flags]
        public enum ChefCookingMarks {
            None = 0,
            Chopped = 1 << 0,
            Oiled = 1 << 1,
            Roasted = 1 << 2,
            Rolled = 1 << 3,
            All = Chopped | Oiled | Roasted | Rolled,
            Chilled = 1 << 4
        }

        [System.Serializable]
        public struct MarkIconOverride {
            public Sprite iconOverride;
            public Color colorOverride;
            public ChefCookingMarks marks;
        }
    }
}

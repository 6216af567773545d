/*
 * Loads the mod's asset bundle and the combined cooking-mark buff from it, then registers that
 * buff with R2API. Both static fields stay null until Init runs, and the other files read them.
 */
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace SimplifiedBuffIcons {
    public static class Content {
        public static ChefBuffDef StackedMarks;
        public static AssetBundle mainBundle;

        public static void Init() {
            mainBundle = AssetBundle.LoadFromFile(SimplifiedBuffIconsMain.AssetBundlePath);
            StackedMarks = mainBundle.LoadAsset<ChefBuffDef>("bdStackedCookingMarks");
            
            R2API.ContentAddition.AddBuffDef(StackedMarks);
        }
    }
}

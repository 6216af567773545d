/*
 * Stand-in for RoR2BepInExPack: the game's asset addresses that the plugin uses, and a loader that
 * hands out the game's sprite for an address through a handle that is already done.
 */
using RoR2;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace RoR2BepInExPack {
	public enum AsyncReferenceHandleUnloadType { AtWill, OnSceneUnload, Preload }

	public static class AssetAsyncReferenceManager<T> where T : UnityEngine.Object {
		public static AsyncOperationHandle<T> LoadAsset(AssetReferenceT<T> assetReference, AsyncReferenceHandleUnloadType unloadType = AsyncReferenceHandleUnloadType.AtWill) {
			GameAssets.byAddress.TryGetValue((string) assetReference.RuntimeKey, out var asset);
			return new AsyncOperationHandle<T>(asset as T);
		}
	}

	public static class GameAssetPathsBetter {
		public static class RoR2_Base_Common {
			public const string texBuffOnFireIcon_tif = "RoR2/Base/Common/texBuffOnFireIcon.tif";
			public const string texBuffSlow50Icon_tif = "RoR2/Base/Common/texBuffSlow50Icon.tif";
		}

		public static class RoR2_Base_EclipseRun {
			public const string texBuffPermanentCurse_tif = "RoR2/Base/EclipseRun/texBuffPermanentCurse.tif";
		}

		public static class RoR2_DLC2_Chef {
			public const string texChefOiledDebuffIcon_png = "RoR2/DLC2/Chef/texChefOiledDebuffIcon.png";
		}

		public static class RoR2_DLC2_Elites_EliteAurelionite {
			public const string texBuffAffixAureleonite_png = "RoR2/DLC2/Elites/EliteAurelionite/texBuffAffixAureleonite.png";
		}
	}
}

/*
 * Maps a runtime platform to the asset bundle folder name. Windows player and editor share one
 * folder. Any platform not listed, including the macOS player, gets null, so callers must handle a
 * null name.
 */
using UnityEngine;

namespace AssetBundles
{
    public static class Utility
    {
        /// <summary>
        /// The platform folder under StreamingAssets, also the name of its manifest bundle.
        /// </summary>
        public static string GetPlatformForAssetBundles(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "Windows";
                case RuntimePlatform.OSXEditor:
                    return "OSX";
                default:
                    return null;
            }
        }
    }
}

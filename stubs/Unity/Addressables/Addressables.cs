// Stand-in for the Addressables package's Addressables class (part of the Unity packages, which can't run here).
using System;
using System.IO;
using System.Threading.Tasks;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// Loads assets by address from JSON files: address "Items/Foo" is &lt;AssetsRoot&gt;/Items/Foo.json (see AssetReader).
    /// </summary>
    public static class Addressables
    {
        /// <summary>The folder holding the asset files; defaults to Assets/ next to the running program.</summary>
        public static string AssetsRoot = Path.Combine(AppContext.BaseDirectory, "Assets");

        /// <summary>
        /// Loads the asset at the address; the handle's Task is already complete, with null when the file is
        /// missing, cannot be read, or holds no TObject. The same address always gives the same object.
        /// </summary>
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            object asset = null;
            try
            {
                asset = AssetReader.Load(Convert.ToString(key));
            }
            catch (Exception e)
            {
                Debug.LogError($"Addressables: could not load '{key}': {e}");
            }
            return new AsyncOperationHandle<TObject>(Task.FromResult(asset is TObject t ? t : default));
        }

        /// <summary>Does nothing: loaded assets stay cached (an invalid handle is fine too).</summary>
        public static void Release<TObject>(AsyncOperationHandle<TObject> handle)
        {
        }
    }
}

// Stand-in for the Addressables package's AssetReference and AssetReferenceT (part of the Unity packages, which can't run here).
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    /// <summary>
    /// A serialized reference to an asset by address. In JSON: "address" or {"asset": "address"}.
    /// </summary>
    public class AssetReference
    {
        private readonly string guid;

        public AssetReference(string guid)
        {
            this.guid = guid;
        }

        public AsyncOperationHandle<TObject> LoadAssetAsync<TObject>() => Addressables.LoadAssetAsync<TObject>(guid);
    }

    /// <summary>An AssetReference restricted to assets of type TObject.</summary>
    public class AssetReferenceT<TObject> : AssetReference where TObject : Object
    {
        public AssetReferenceT(string guid) : base(guid)
        {
        }
    }
}

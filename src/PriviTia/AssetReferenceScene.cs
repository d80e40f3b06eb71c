using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace PriviTia
{

    /// <summary>
    /// Include these sorts of AssetReferences if you want a the debug singleton of the addressable manager to show these references as
    /// loaded/unloaded
    /// </summary>

    [Serializable]
    public class AssetReferenceScene : AssetReference
    {
        public AssetReferenceScene(string guid) : base(guid) { }

        public override bool ValidateAsset(UnityEngine.Object obj)
        {
            return false;
        }

        public override bool ValidateAsset(string path)
        {
            return path.EndsWith(".unity");
        }
    }
}

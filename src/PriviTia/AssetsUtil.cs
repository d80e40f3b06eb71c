/*
 * Turns asset GUIDs into Addressables keys, builds and splits "+"-suffixed component and sub-asset
 * paths, and hashes paths into the 4-byte keys that AssetTable uses. It can also dump the loaded
 * assets of a type as text. AssetItem pairs an asset with its handle and its path and sorts by
 * handle id.
 */
using System.Collections.Generic;
using PriviTia.Hash;
using Unity.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace PriviTia
{
    public struct AssetItem<T> : System.IComparable<AssetItem<T>> where T : UnityEngine.Object
    {
        public T asset;
        public AssetHandle<T> handle;
        public FixedString128 path;

        public int CompareTo(AssetItem<T> other)
        {
            return handle.CompareTo(other.handle);
        }
    }

    /// <summary>
    /// Utility functions for working with Assets and Asset Paths.
    /// </summary>
    public static class AssetsUtil
    {
        /// <summary>
        /// Id zero means no asset. AssetHandle.isValid compares against this value.
        /// </summary>
        public const ushort INVALID_ID = 0;

        /// <summary>
        /// Gets the Addressable path of the asset.
        /// </summary>
        public static string GetAddressablePath(string assetGUID)
        {
            // Locators are tried in order. The first locator that finds any location wins, and
            // only its first location is used.
            foreach(var locator in Addressables.ResourceLocators)
            {
                if (locator.Locate(assetGUID, typeof(Object), out IList<IResourceLocation> locs) && locs.Count > 0)
                {
                    var loc = locs[0];
                    // For these two primary keys the location's InternalId is returned instead of
                    // the key.
                    if (loc.PrimaryKey == "Assets/Tests" || loc.PrimaryKey == "Assets/Data/Tmp")
                    {
                        return loc.InternalId;
                    }
                    return loc.PrimaryKey;
                }
            }

            // Returns null when no locator knows the GUID.
            return null;
        }
        
        public static FixedString128 GetComponentPathFromGUID(string assetGUID, string compId)
        {
            var assetPath = GetAddressablePath(assetGUID);
            return GetComponentPathFromAssetPath(assetPath, compId);
        }
        
        public static FixedString128 GetComponentPathFromAssetPath(FixedString128 path, string compId)
        {
            // The path is a value copy, so the caller's string is unchanged. For example,
            // "Assets/A.prefab" with compId "Mesh" gives "Assets/A.prefab+Mesh".
            path.Append("+");
            path.Append(compId);
            return path;
        }

        public static FixedString128 GetSubassetPathFromAssetPath(FixedString128 path, int subassetIndex)
        {
            path.Append("+");
            // For example, subasset index 2 turns "Assets/A.fbx" into "Assets/A.fbx+2".
            path.Append(subassetIndex);
            return path;
        }
        
        public static string GetAssetPathFromComponentPath(FixedString128 compPath)
        {
            var pathString = compPath.ToString();
            var indexOfDelimiter = pathString.IndexOf('+');
            // Returns "" when there is no '+' or when '+' is the first character. Only the first
            // '+' splits the path, so "A+B+C" gives "A".
            if (indexOfDelimiter <= 0)
            {
                return "";
            }
            return pathString.Substring(0, indexOfDelimiter);
        }

        public static unsafe Bytes4 GetHash(FixedString128 path)
        {
            // Hashes the path's stored bytes with seed 0, then copies the result into a zeroed
            // Bytes4.
            var hashCode = GGHash.CalculateHash(path.GetUnsafePtr(), path.Length, 0u);
            return BytesUtil.Create4From(hashCode);
        }
        
        public static string GetAssetDump<T>() where T : Object
        {
            var builder = new System.Text.StringBuilder();
            foreach(AssetItem<T> asset in Assets<T>.GetAssets())
            {
                // Writes one line per asset in the form id,name,path.
                builder.Append($"{asset.handle.id},{asset.asset.name},{asset.path}\n");
            }
            return builder.ToString();
        }
    }
}

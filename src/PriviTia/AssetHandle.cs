using System;
using Unity.Collections;

namespace PriviTia
{
    /// <summary>
    /// This struct provides a handle to a specific Asset.
    /// </summary>
    /// <typeparam name="T">The Unity Object type the handle refers to.</typeparam>
    [Serializable]
    public struct AssetHandle<T> : IEquatable<AssetHandle<T>>, IComparable<AssetHandle<T>> where T : UnityEngine.Object
    {
        /// <summary>
        /// Zero is reserved for the invalid handle, so real assets need ids from 1 to 65535.
        /// </summary>
        public ushort id;
        
        /// <summary>
        /// An invalid AssetHandle that represents an asset that hasn't been loaded.
        /// </summary>
        public static AssetHandle<T> invalid => new AssetHandle<T>(AssetsUtil.INVALID_ID);
        
        /// <summary>
        /// Checks whether the asset handle represents a valid asset
        /// </summary>
        public bool isValid => id != AssetsUtil.INVALID_ID;

        /// <summary>
        /// The int is truncated to 16 bits. 70000 becomes 4464, and 65536 becomes 0, the invalid
        /// handle.
        /// </summary>
        public AssetHandle(int id)
        {
            this.id = (ushort)id;
        }
        
        public static bool operator==(AssetHandle<T> obj1, AssetHandle<T> obj2)
        {
            return obj1.Equals(obj2);
        }
        
        public static bool operator!=(AssetHandle<T> obj1, AssetHandle<T> obj2)
        {
            return !(obj1 == obj2);
        }
        
        /// <summary>
        /// Handles sort by id alone, and AssetItem ordering relies on this.
        /// </summary>
        public int CompareTo(AssetHandle<T> other)
        {
            return id.CompareTo(other.id);
        }

        public bool Equals(AssetHandle<T> other)
        {
            return id == other.id;
        }
        
        public override bool Equals(object obj)
        {
            if(obj is AssetHandle<T>)
            {
                var other = (AssetHandle<T>)obj;
                return Equals(other);
            }

            return false;
        }
        
        public override int GetHashCode()
        {
            return id.GetHashCode();
        }
    
        public override string ToString()
        {
            if(isValid == false)
            {
                return "INVALID";
            }
            
            return $"ID: {id}";
        }
    }
}

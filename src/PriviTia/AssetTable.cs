/*
 * Maps asset paths to 16-bit asset ids, keying each entry by a 4-byte hash of the path rather than
 * by the path text. AssetTable keeps one such map and a stored counter in unmanaged memory, and
 * can write itself to a binary stream, rebuild itself from one, or skip over its bytes.
 * AssetTables groups several tables under short string keys and disposes every inner table before
 * the outer map. HashedAssetPath is the key type: it compares the hash bytes and reuses them as
 * its hash code.
 */
using System;
using PriviTia.Containers;
using PriviTia.Serialization;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;

namespace PriviTia
{
    internal struct AssetTable : IGGSerializable, IDisposable
    {
        /// <summary>
        /// Saved and restored together with the map, but no method here changes it. It starts
        /// cleared to zero, which equals AssetsUtil.INVALID_ID.
        /// </summary>
        public UnsafeNativeItem<ushort> nextGlobalId;
        public UnsafeNativeHashMap<HashedAssetPath, ushort> table;
        
        public bool isCreated => table.IsCreated;

        public AssetTable(Allocator allocator)
        {
            nextGlobalId = new UnsafeNativeItem<ushort>(allocator, NativeArrayOptions.ClearMemory);
            // 32 is only the starting capacity of the map.
            table = new UnsafeNativeHashMap<HashedAssetPath, ushort>(32, allocator);
        }
        
        /// <summary>
        /// Every overload ends in the hash lookup. The string is first copied into a
        /// FixedString128.
        /// </summary>
        public bool TryGetAssetId(string path, out ushort id)
        {
            return TryGetAssetId(new FixedString128(path), out id);
        }
        
        public bool TryGetAssetId(FixedString128 path, out ushort id)
        {
            return TryGetAssetId(new HashedAssetPath(path), out id);
        }

        public bool TryGetAssetId(HashedAssetPath hash, out ushort id)
        {
            // A default-constructed table has no map, so the lookup reports a miss with INVALID_ID
            // instead of touching it.
            if (table.IsCreated == false)
            {
                id = AssetsUtil.INVALID_ID;
                return false;
            }

            return table.TryGetValue(hash, out id);
        }
        

        public void Dispose()
        {
            table.Dispose();
            nextGlobalId.Dispose();
        }

        public void Serialize<T>(T writer) where T : IBinaryWriter
        {
            // The stream holds the counter first and the map second. Deserialize and Advance read
            // in this same order, so any change here must be made in all three.
            writer.WriteValue(nextGlobalId.GetValue());
            writer.WriteHashMap(table);
        }

        public void Deserialize<T>(T reader, Allocator allocator) where T : IBinaryReader
        {
            // Builds new containers with the caller's allocator. The counter is cleared and then
            // overwritten with the stored value.
            nextGlobalId = new UnsafeNativeItem<ushort>(allocator, NativeArrayOptions.ClearMemory);
            nextGlobalId.SetValue(reader.ReadValue<ushort>());

            table = new UnsafeNativeHashMap<HashedAssetPath, ushort>(32, allocator);
            reader.ReadHashMap(table);
        }
        
        /// <summary>
        /// Reads past exactly the bytes Serialize writes without allocating anything, which lets a
        /// stream skip a table it does not need.
        /// </summary>
        public void Advance<T>(T reader) where T : IBinaryReader
        {
            reader.AdvanceValue<ushort>();
            reader.AdvanceHashMap<T, HashedAssetPath, ushort>();
        }
    }

    internal struct AssetTables : IDisposable
    {
        public NativeHashMap<FixedString64, AssetTable> tables;

        public bool isCreated => tables.IsCreated;

        public void Dispose()
        {
            // The values are copied into a temporary array first, so each inner table can be
            // disposed before the outer map is freed.
            var mapArr = tables.GetValueArray(Allocator.Temp);
            for (int i = 0; i < mapArr.Length; ++i)
            {
                mapArr[i].Dispose();
            }
            tables.Dispose();
            mapArr.Dispose();
        }

        public void Serialize<T>(T writer) where T : IBinaryWriter
        {
            writer.WriteSerializableHashMap(tables);
        }

        public void Deserialize<T>(T reader, Allocator allocator) where T : IBinaryReader
        {
            reader.ReadSerializableHashMap(tables, allocator);
        }
    }

    /// <summary>
    /// Two paths whose 4-byte hashes match are treated as the same key.
    /// </summary>
    internal struct HashedAssetPath : IEquatable<HashedAssetPath>
    {
        private Bytes4 _bytes;

        public HashedAssetPath(FixedString128 path)
        {
            _bytes = AssetsUtil.GetHash(path);
        }

        public bool Equals(HashedAssetPath other)
        {
            return MemUtil.StructCmp(_bytes, other._bytes);
        }

        public override int GetHashCode()
        {
            // The same four bytes, read as an int, serve as the map's hash code.
            return _bytes.Get<int>();
        }
    }
}

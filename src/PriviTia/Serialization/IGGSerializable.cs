/*
 * Splits serialization in two. The base type writes through any IBinaryWriter, and IGGSerializable
 * adds reading back into memory from a given allocator, plus Advance to skip its data in a reader.
 */
using System;
using Unity.Collections;

namespace PriviTia.Serialization
{
    public interface IGGSerializableBase: IDisposable
    {
        void Serialize<T>(T writer) where T : IBinaryWriter;

        bool isCreated { get; }
    }
    
    public interface IGGSerializable: IGGSerializableBase
    {
        void Deserialize<T>(T reader, Allocator allocator) where T : IBinaryReader;

        void Advance<T>(T reader) where T : IBinaryReader;
    }
}

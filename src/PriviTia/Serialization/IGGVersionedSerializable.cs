/*
 * Reads or skips data according to loadVersion, which names the format version to parse, using the
 * same writer as the base.
 */
using Unity.Collections;

namespace PriviTia.Serialization
{
    public interface IGGVersionedSerializable : IGGSerializableBase
    {
        void DeserializeVersioned<T>(T reader, uint loadVersion, Allocator allocator) where T : IBinaryReader;

        void AdvanceVersioned<T>(T reader, uint loadVersion) where T : IBinaryReader;
    }
}

/*
 * Checks that a uint, a NativeList and an UnsafeNativeHashMap written one after another by a
 * MemoryWriter come back intact from a MemoryReader given the writer's bytes. The three values
 * share one byte stream, so the reads must follow the write order. Every container uses the
 * persistent allocator, so each one is disposed at the end.
 */
using PriviTia.Containers;
using PriviTia.Serialization;
using Unity.Collections;
using Xunit;

namespace PriviTia.Tests
{
    public class SerializationRoundTripTests
    {
        [Fact]
        public void ValueListAndUnsafeHashMapRoundTrip()
        {
            var writer = new MemoryWriter(Allocator.Persistent);
            var list = new NativeList<int>(Allocator.Persistent);
            list.Add(3);
            list.Add(5);
            var map = new UnsafeNativeHashMap<int, long>(4, Allocator.Persistent);
            map.Add(7, 70L);
            map.Add(8, 80L);

            writer.WriteValue(1234u);
            writer.WriteList(list);
            writer.WriteHashMap(map);

            var reader = new MemoryReader(Allocator.Persistent);
            reader.SetBytes(writer.bytes);
            var listBack = new NativeList<int>(Allocator.Persistent);
            // The target map starts with capacity 1, yet two entries are expected back, so
            // ReadHashMap has to hold more than that capacity.
            var mapBack = new UnsafeNativeHashMap<int, long>(1, Allocator.Persistent);
            Assert.Equal(1234u, reader.ReadValue<MemoryReader, uint>());
            reader.ReadList(listBack);
            reader.ReadHashMap(mapBack);

            Assert.True(reader.isDone);
            Assert.Equal(new[] { 3, 5 }, new[] { listBack[0], listBack[1] });
            Assert.Equal(2, mapBack.Count());
            Assert.True(mapBack.TryGetValue(8, out long eighty));
            Assert.Equal(80L, eighty);

            reader.Dispose();
            writer.Dispose();
            list.Dispose();
            listBack.Dispose();
            map.Dispose();
            mapBack.Dispose();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using PriviTia.Containers;
using PriviTia.Serialization;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;
using UnityEngine;
using Xunit;

namespace PriviTia.Tests;

public unsafe class SerializationAndContainerTests
{
    private const Allocator Persistent = Allocator.Persistent;

    // Binary serialization.

    [Fact]
    public void WriterFilledWithSeveralKindsReadsBackEqual()
    {
        var writer = new MemoryWriter(8, Persistent);
        var reader = new MemoryReader(Persistent);
        try
        {
            writer.WriteValue(-7);
            writer.WriteValue(2.5);
            writer.WriteValue((byte)200);
            writer.WriteValue(new float2(1.5f, -3f));
            // The enum round-trips as a plain value.
            writer.WriteValue(PriorityQueueType.Min);
            writer.WriteValue(long.MaxValue);
            reader.SetBytes(writer.bytes);

            Assert.Equal(-7, reader.ReadValue<int>());
            Assert.Equal(2.5, reader.ReadValue<double>());
            Assert.Equal((byte)200, reader.ReadValue<byte>());
            float2 f = reader.ReadValue<float2>();
            Assert.Equal((1.5f, -3f), (f.x, f.y));
            Assert.Equal(PriorityQueueType.Min, reader.ReadValue<PriorityQueueType>());
            Assert.Equal(long.MaxValue, reader.ReadValue<long>());
            Assert.True(reader.isDone);
            // The reader must consume exactly what was written, no more and no less.
            Assert.Equal(writer.bytesWritten, reader.bytesRead);
        }
        finally
        {
            reader.Dispose();
            writer.Dispose();
        }
    }

    [Fact]
    public void EveryContainerKindRoundTrips()
    {
        var writer = WriteEveryKind();
        var reader = new MemoryReader(Persistent);
        reader.SetBytes(writer.bytes);
        // Every container is queued for disposal as soon as it is made, so the finally block frees
        // whatever was created before a failure.
        var cleanup = new List<Action> { writer.Dispose, reader.Dispose };
        var got = new List<string>();
        var marks = new List<int>();
        // Records the read value, then consumes the marker that follows it, so values and markers
        // stay paired in order.
        void Got(object value)
        {
            got.Add(value.ToString());
            marks.Add(reader.ReadValue<int>());
        }
        try
        {
            var array = new NativeArray<int>(3, Persistent); cleanup.Add(array.Dispose);
            reader.ReadArray(array);
            Got(string.Join(",", Items(array)));
            var bytes = new byte[2];
            reader.ReadManagedBytes(bytes);
            Got(string.Join(",", bytes));
            var bits = new NativeBitArray(70, Persistent); cleanup.Add(bits.Dispose);
            reader.ReadBitArray(bits);
            // Bit 0 is the only set bit in the first 64, giving 1; bit 69 is bit 5 of the last
            // six, giving 32, hence "1,32".
            Got(bits.GetBits(0, 64) + "," + bits.GetBits(64, 6));
            // Read into a Max queue: the stream's Min type must reach the caller's queue.
            var queue = new NativePriorityQueue<int>(PriorityQueueType.Max, Persistent); cleanup.Add(queue.Dispose);
            reader.ReadPriorityQueue(ref queue);
            Got($"{queue.type} {queue.Pop()}{queue.Pop()}{queue.Pop()}");
            var list = new UnsafeNativeList<int>(Persistent); cleanup.Add(list.Dispose);
            list.ResizeUninitialized(2);
            reader.ReadArray(list.AsArray());
            Got($"{list[0]},{list[1]}");
            var unsafeBits = new UnsafeNativeBitArray(13, Persistent); cleanup.Add(unsafeBits.Dispose);
            reader.ReadBitArray(unsafeBits);
            // Thirteen bits take two bytes; byte 1 holds bits 8 to 15, so bit 12 reads back as 16.
            Got(((byte*)unsafeBits.GetUnsafePtr())[1]);
            list.Clear();
            reader.ReadList(list);
            Got($"{list.Length}:{list[0]},{list[1]}");
            // Capacity 1 is less than the two items read, so the read has to grow the list.
            UnsafeList* raw = UnsafeList.Create(4, 4, 1, Persistent); cleanup.Add(() => UnsafeList.Destroy(raw));
            reader.ReadList<MemoryReader, int>(raw);
            Got($"{raw->Length}:{UnsafeUtility.ReadArrayElement<int>(raw->Ptr, 0)},{UnsafeUtility.ReadArrayElement<int>(raw->Ptr, 1)}");
            var unsafeQueue = new UnsafeNativePriorityQueue<int>(PriorityQueueType.Max, Persistent); cleanup.Add(unsafeQueue.Dispose);
            reader.ReadPriorityQueue(ref unsafeQueue);
            Got($"{unsafeQueue.type} {unsafeQueue.Pop()}{unsafeQueue.Pop()}{unsafeQueue.Pop()}");
            // Capacity 1 against two saved entries, so the read has to grow the map.
            var map = new NativeHashMap<int, int>(1, Persistent); cleanup.Add(map.Dispose);
            reader.ReadHashMap(map);
            Got($"{map.Count()} {map[1]} {map[2]}");
            var set = new NativeHashSet<int>(1, Persistent); cleanup.Add(set.Dispose);
            reader.ReadHashSet(set);
            Got($"{set.Count()} {set.Contains(3)} {set.Contains(4)}");
            var unsafeSet = new UnsafeNativeHashSet<int>(1, Persistent); cleanup.Add(unsafeSet.Dispose);
            reader.ReadHashSet(unsafeSet);
            Got($"{unsafeSet.Count()} {unsafeSet.Contains(5)} {unsafeSet.Contains(6)}");
            var multi = new NativeMultiHashMap<int, int>(1, Persistent); cleanup.Add(multi.Dispose);
            reader.ReadMultiHashMap(multi);
            var keys = multi.GetKeyArray(Allocator.Temp);
            var values = multi.GetValueArray(Allocator.Temp); cleanup.Add(keys.Dispose); cleanup.Add(values.Dispose);
            // Key and value arrays are zipped by index and then sorted, since the test does not
            // rely on the map's iteration order.
            Got(string.Join(" ", Items(keys).Zip(Items(values), (k, v) => k + ":" + v).OrderBy(s => s)));
            var item = new NativeItem<int>(Persistent); cleanup.Add(item.Dispose);
            reader.ReadItem(item);
            Got(item.GetValue());
            var unsafeItem = new UnsafeNativeItem<int>(Persistent, NativeArrayOptions.ClearMemory); cleanup.Add(unsafeItem.Dispose);
            reader.ReadItem(unsafeItem);
            Got(unsafeItem.GetValue());

            // The serializables are written twice: read plainly, then as version 7.
            for (uint version = 0; version <= 7; version += 7)
            {
                var pairArray = new NativeArray<Pair>(2, Persistent); cleanup.Add(pairArray.Dispose);
                if (version == 0) reader.ReadSerializablesArray(pairArray, Persistent);
                else reader.ReadSerializablesArrayVersioned(pairArray, version, Persistent);
                Got(string.Join(",", Items(pairArray)));
                var pairList = new NativeList<Pair>(Persistent); cleanup.Add(pairList.Dispose);
                if (version == 0) reader.ReadSerializablesList(pairList, Persistent);
                else reader.ReadSerializablesListVersioned(pairList, version, Persistent);
                Got(string.Join(",", Items(pairList.AsArray())));
                var unsafePairList = new UnsafeNativeList<Pair>(Persistent); cleanup.Add(unsafePairList.Dispose);
                if (version == 0) reader.ReadSerializablesList(unsafePairList, Persistent);
                else reader.ReadSerializablesListVersioned(unsafePairList, version, Persistent);
                Got($"{unsafePairList[0]},{unsafePairList[1]}");
                UnsafeList* rawPairs = UnsafeList.Create(UnsafeUtility.SizeOf<Pair>(), 4, 1, Persistent); cleanup.Add(() => UnsafeList.Destroy(rawPairs));
                // This call takes no version in either pass, so its expected text stays
                // "1/2v0,3/4v0" even in the version 7 pass.
                reader.ReadSerializablesList<MemoryReader, Pair>(rawPairs, Persistent);
                Got($"{UnsafeUtility.ReadArrayElement<Pair>(rawPairs->Ptr, 0)},{UnsafeUtility.ReadArrayElement<Pair>(rawPairs->Ptr, 1)}");
                var pairMap = new NativeHashMap<int, Pair>(1, Persistent); cleanup.Add(pairMap.Dispose);
                pairMap.Add(5, default); pairMap.Add(9, default); // a reused map: what it held is replaced
                if (version == 0) reader.ReadSerializableHashMap(pairMap, Persistent);
                else reader.ReadSerializableHashMapVersioned(pairMap, version, Persistent);
                // A count of 1 shows that key 9 was dropped, not kept alongside 5.
                Got($"{pairMap.Count()} {pairMap[5]}");
                Pair pair = default;
                if (version == 0) reader.ReadSerializable(ref pair, Persistent);
                else reader.ReadSerializableVersioned(ref pair, version, Persistent);
                Got(pair);
                var pairItem = new NativeItem<Pair>(Persistent); cleanup.Add(pairItem.Dispose);
                if (version == 0) reader.ReadSerializableItem(pairItem, Persistent);
                else reader.ReadSerializableItem(pairItem, version, Persistent);
                Got(pairItem.GetValue());
                var unsafePairItem = new UnsafeNativeItem<Pair>(Persistent, NativeArrayOptions.ClearMemory); cleanup.Add(unsafePairItem.Dispose);
                if (version == 0) reader.ReadSerializableItem(unsafePairItem, Persistent);
                else reader.ReadSerializableItemVersioned(unsafePairItem, version, Persistent);
                Got(unsafePairItem.GetValue());
            }
            Assert.True(reader.isDone);
        }
        finally
        {
            cleanup.ForEach(dispose => dispose());
        }

        // Fifteen container results, then eight per pass; "v0" and "v7" show which load version
        // each Pair saw.
        var expected = new List<string>
        {
            "1,2,3", "4,5", "1,32", "Min 123", "6,7", "16", "2:6,7", "2:8,9", "Min 123", "2 10 20", "2 True True",
            "2 True True", "1:10 1:11 2:20", "12", "13",
        };
        foreach (string v in new[] { "v0", "v7" })
        {
            expected.AddRange(new[] { $"1/2{v},3/4{v}", $"1/2{v},3/4{v}", $"1/2{v},3/4{v}", "1/2v0,3/4v0", $"1 5/6{v}", $"11/12{v}", $"7/8{v}", $"9/10{v}" });
        }
        Assert.Equal(expected, got);
        // Each read is followed by the int marker written after its block, so a read that consumes
        // too few or too many bytes shifts every later marker off 0..n.
        Assert.Equal(Enumerable.Range(0, expected.Count), marks);
    }

    [Fact]
    public void AnEmptySavedMapOrSetEmptiesTheTarget()
    {
        var map = new NativeHashMap<int, int>(1, Persistent);
        var unsafeMap = new UnsafeNativeHashMap<int, int>(1, Persistent);
        var set = new NativeHashSet<int>(1, Persistent);
        var unsafeSet = new UnsafeNativeHashSet<int>(1, Persistent);
        var multi = new NativeMultiHashMap<int, int>(1, Persistent);
        var writer = new MemoryWriter(Persistent);
        var reader = new MemoryReader(Persistent);
        try
        {
            writer.WriteHashMap(map);
            writer.WriteHashMap(unsafeMap);
            writer.WriteHashSet(set);
            writer.WriteHashSet(unsafeSet);
            writer.WriteMultiHashMap(multi);
            map.Add(99, 99); unsafeMap.Add(99, 99); set.Add(99); unsafeSet.Add(99); multi.Add(99, 99);
            reader.SetBytes(writer.bytes);
            reader.ReadHashMap(map);
            reader.ReadHashMap(unsafeMap);
            reader.ReadHashSet(set);
            reader.ReadHashSet(unsafeSet);
            reader.ReadMultiHashMap(multi);

            Assert.True(reader.isDone);
            // The containers were saved empty and filled afterwards, so a zero count shows that
            // loading an empty save clears the target.
            Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { map.Count(), unsafeMap.Count(), set.Count(), unsafeSet.Count(), multi.Count() });
        }
        finally
        {
            map.Dispose(); unsafeMap.Dispose(); set.Dispose(); unsafeSet.Dispose(); multi.Dispose();
            writer.Dispose(); reader.Dispose();
        }
    }

    [Fact]
    public void ASavedQueueReplacesWhatTheTargetQueueHeld()
    {
        var queue = new NativePriorityQueue<int>(PriorityQueueType.Max, Persistent);
        var unsafeQueue = new UnsafeNativePriorityQueue<int>(PriorityQueueType.Max, Persistent);
        var writer = new MemoryWriter(Persistent);
        var reader = new MemoryReader(Persistent);
        try
        {
            queue.Push(8); unsafeQueue.Push(8);
            writer.WritePriorityQueue(queue);
            writer.WritePriorityQueue(unsafeQueue);
            queue.Push(1); unsafeQueue.Push(1);
            reader.SetBytes(writer.bytes);
            reader.ReadPriorityQueue(ref queue);
            reader.ReadPriorityQueue(ref unsafeQueue);

            // A Max queue would peek 8 either way; only a count of 1 shows that the pushed 1 was
            // replaced rather than merged in.
            Assert.Equal((1, 8, 1, 8), (queue.Count, queue.Peek(), unsafeQueue.Count, unsafeQueue.Peek()));
        }
        finally
        {
            queue.Dispose(); unsafeQueue.Dispose(); writer.Dispose(); reader.Dispose();
        }
    }

    [Fact]
    public void EachAdvanceSkipsWhatItsReadReads()
    {
        var writer = WriteEveryKind();
        var reader = new MemoryReader(Persistent);
        reader.SetBytes(writer.bytes);
        var marks = new List<int>();
        void Mark() => marks.Add(reader.ReadValue<int>());
        try
        {
            // Array advances take their element count from the caller; list advances do not.
            reader.AdvanceArray<MemoryReader, int>(3); Mark();
            reader.AdvanceArray<MemoryReader, byte>(2); Mark();
            reader.AdvanceArray<MemoryReader, ulong>(2); Mark(); // 70 bits as two ulongs
            reader.AdvancePriorityQueue<MemoryReader, int>(); Mark();
            reader.AdvanceArray<MemoryReader, int>(2); Mark();
            reader.AdvanceBitArray(13); Mark();
            reader.AdvanceList<MemoryReader, int>(); Mark();
            reader.AdvanceList<MemoryReader, int>(); Mark();
            reader.AdvancePriorityQueue<MemoryReader, int>(); Mark();
            reader.AdvanceHashMap<MemoryReader, int, int>(); Mark();
            reader.AdvanceHashSet<MemoryReader, int>(); Mark();
            reader.AdvanceHashSet<MemoryReader, int>(); Mark();
            reader.AdvanceHashMap<MemoryReader, int, int>(); Mark();
            // NativeItem and UnsafeNativeItem were written as bare ints, so skipping a value is
            // enough.
            reader.AdvanceValue<int>(); Mark();
            reader.AdvanceValue<int>(); Mark();
            for (uint version = 0; version <= 7; version += 7)
            {
                if (version == 0) reader.AdvanceSerializableArray<MemoryReader, Pair>(2);
                else reader.AdvanceSerializableArrayVersioned<MemoryReader, Pair>(2, version);
                Mark();
                // NativeList, UnsafeNativeList and the raw UnsafeList, in the order they were
                // written.
                for (int i = 0; i < 3; i++)
                {
                    reader.AdvanceSerializablesList<MemoryReader, Pair>(); Mark();
                }
                reader.AdvanceSerializableHashMap<MemoryReader, int, Pair>(); Mark();
                // The single serializable, then the two serializable items.
                for (int i = 0; i < 3; i++)
                {
                    default(Pair).Advance(reader); Mark();
                }
            }
            // 15 container markers plus 8 per serializable pass make 31.
            Assert.Equal(Enumerable.Range(0, 31), marks);
            Assert.Equal(writer.bytesWritten, reader.bytesRead);
        }
        finally
        {
            reader.Dispose();
            writer.Dispose();
        }
    }

    [Fact]
    public void ReadingPastTheEndLogsAndCopiesNothing()
    {
        var writer = new MemoryWriter(Persistent);
        var reader = new MemoryReader(Persistent);
        var list = new NativeList<int>(Persistent);
        var array = new NativeArray<int>(2, Persistent);
        var errors = new Errors();
        try
        {
            writer.WriteValue(3); // a list of 3 ints, but only one follows
            writer.WriteValue(42);
            reader.SetBytes(writer.bytes);
            list.Add(9);

            // The read fails because three ints are announced but only one follows, and the list
            // keeps its old contents.
            reader.ReadList(list);
            Assert.Equal(new[] { 9 }, Items(list.AsArray()));
            // Skipping the 4-byte count leaves 4 bytes, fewer than the 8 needed for two ints or
            // for a long.
            reader.position = 4;
            reader.ReadArray(array);
            Assert.Equal(new[] { 0, 0 }, Items(array));
            reader.position = 4;
            Assert.Equal(0L, reader.ReadValue<long>());
            // isDone still holds after a failed read.
            Assert.True(reader.isDone);
            reader.position = 0;
            // Nine bytes go past the end of the 8 written.
            reader.AdvancePosition(9);
            // One error each for the list, the array, the long and the advance.
            Assert.Equal(4, errors.list.Count(e => e.StartsWith("Tried to read position")));
        }
        finally
        {
            errors.Dispose();
            array.Dispose();
            list.Dispose();
            reader.Dispose();
            writer.Dispose();
        }
    }

    [Fact]
    public void TypesThatCannotBeCopiedAsBytesAreRefused()
    {
        var writer = new MemoryWriter(Persistent);
        try
        {
            Assert.Throws<ArgumentException>(() => writer.WriteValue(new Pair(1, 2)));
            Assert.Throws<ArgumentException>(() => writer.WriteValue(new WithPointer()));
            // WithIntPtr is refused here but passes CheckThrowIsBlittable below, so WriteValue
            // refuses more than non-blittable types.
            Assert.Throws<ArgumentException>(() => writer.WriteValue(new WithIntPtr()));
            // Refused writes leave the stream empty.
            Assert.Equal(0, writer.bytesWritten);
            Assert.Throws<ArgumentException>(() => ContainerUtil.CheckThrowIsBlittable<WithReference>());
            ContainerUtil.CheckThrowIsBlittable<WithIntPtr>();
        }
        finally
        {
            writer.Dispose();
        }
    }

    // Native containers and leak tracking.

    [Fact]
    public void CopiesShareContentsAndAllocationsAreCounted()
    {
        int before = AllocatorFactory.EntryCount();
        var list = new UnsafeNativeList<int>(Persistent);
        var item = new NativeItem<int>(Persistent);
        var multi = new UnsafeNativeMultiHashMap<int, int>(2, Persistent);
        try
        {
            // Three containers are created but only two factory entries are added.
            Assert.Equal(before + 2, AllocatorFactory.EntryCount());
            // Struct copies share storage with the original, so changes through a copy are seen
            // through it.
            var listCopy = list;
            var itemCopy = item;
            var multiCopy = multi;
            listCopy.Add(5);
            itemCopy.SetValue(6);
            multiCopy.Add(1, 10);
            Assert.Equal((1, 5), (list.Length, list[0]));
            Assert.Equal(6, item.GetValue());
            Assert.Equal(1, multi.Count());
        }
        finally
        {
            list.Dispose();
            item.Dispose();
            multi.Dispose();
        }
        // All three disposals must return the factory to its starting count.
        Assert.Equal(before, AllocatorFactory.EntryCount());
    }

    [Fact]
    public void PriorityQueuesPopInOrderAndRefuseMisuse()
    {
        foreach (var type in new[] { PriorityQueueType.Max, PriorityQueueType.Min })
        {
            // Capacity 1 with seven pushes makes both queues grow.
            var queue = new NativePriorityQueue<int>(type, 1, Persistent);
            var unsafeQueue = new UnsafeNativePriorityQueue<int>(type, 1, Persistent);
            try
            {
                var pushed = new[] { 4, 9, 1, 7, 4, 2, 8 };
                foreach (int v in pushed)
                {
                    queue.Push(v);
                    unsafeQueue.Push(v);
                }
                // The type can't change while the queue holds items.
                Assert.Throws<InvalidOperationException>(() => queue.SetType(PriorityQueueType.Min));
                Assert.Throws<InvalidOperationException>(() => unsafeQueue.SetType(PriorityQueueType.Min));
                var expected = type == PriorityQueueType.Max ? pushed.OrderByDescending(v => v) : pushed.OrderBy(v => v);
                // The duplicate 4 must come out twice.
                Assert.Equal(expected, pushed.Select(_ => queue.Pop()).ToArray());
                Assert.Equal(expected, pushed.Select(_ => unsafeQueue.Pop()).ToArray());

                Assert.Throws<IndexOutOfRangeException>(() => queue.Peek());
                Assert.Throws<IndexOutOfRangeException>(() => queue.Pop());
                Assert.Throws<IndexOutOfRangeException>(() => unsafeQueue.Peek());
                Assert.Throws<IndexOutOfRangeException>(() => unsafeQueue.Pop());
                // An emptied queue must still accept pushes.
                unsafeQueue.Push(3);
                Assert.Equal((3, 0), (unsafeQueue.Pop(), unsafeQueue.Count));
            }
            finally
            {
                queue.Dispose();
                unsafeQueue.Dispose();
            }
        }
    }

    [Fact]
    public void LeaksAndDoubleFreesAreReportedButTempMemoryIsNotTracked()
    {
        int before = AllocatorFactory.EntryCount();
        var errors = new Errors();
        // Saved so that the global mode is restored even if an assertion fails.
        var mode = NativeLeakDetection.Mode;
        var persistent = new UnsafeNativeBitArray(10, Persistent);
        var temp = new UnsafeNativeBitArray(10, Allocator.Temp);
        try
        {
            // Only the Persistent bit array adds an entry; the Temp one is not counted.
            Assert.Equal(before + 1, AllocatorFactory.EntryCount());
            AllocatorFactory.LogLeaks();
            // Deep tracing turned on later: what was allocated before it is still reported.
            NativeLeakDetection.Mode = NativeLeakDetectionMode.EnabledWithStackTrace;
            AllocatorFactory.LogLeaks();
            NativeLeakDetection.Mode = mode;
            // Each LogLeaks call reports every live entry, and it is called twice, so the total is
            // 2 * (before + 1).
            Assert.Equal(2 * (before + 1), errors.list.Count(e => e.Contains("Unsafe Memory Leaked")));
            errors.list.Clear();

            persistent.Dispose();
            temp.Dispose();
            Assert.Equal(before, AllocatorFactory.EntryCount());
            // Disposing the untracked Temp array must not be reported as a double free.
            Assert.Empty(errors.list);
            persistent.Dispose();
            // A second Dispose of the same allocation logs exactly this one error.
            Assert.Equal(new[] { "[ALLOCATION FACTORY] Pointer not found in factory! Pointer was likely disposed twice!" }, errors.list);
        }
        finally
        {
            NativeLeakDetection.Mode = mode;
            errors.Dispose();
            // Guards keep cleanup from disposing again after the double free above.
            if (persistent.IsCreated) persistent.Dispose();
            if (temp.IsCreated) temp.Dispose();
        }
    }

    [Fact]
    public void UndisposedNativeItemSentinelLogsWhereFromItsFinalizer()
    {
        var mode = NativeLeakDetection.Mode;
        // Collects earlier garbage before subscribing, so finalizers from other tests cannot add
        // entries to the list.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        var errors = new Errors();
        try
        {
            NativeLeakDetection.Mode = NativeLeakDetectionMode.EnabledWithStackTrace;
            LeaveItemToGarbage();
            // A disposed item must log nothing when collected; Assert.Single below depends on
            // this.
            DisposeItem();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            string garbage;
            // Finalizers may log from another thread, and OnLog locks the same list.
            lock (errors.list)
            {
                garbage = Assert.Single(errors.list, e => e.StartsWith("Memory has been left to garbage"));
            }
            // The message carries the allocation stack trace, which names the allocating method
            // only because it is not inlined.
            Assert.Contains(nameof(LeaveItemToGarbage), garbage);
        }
        finally
        {
            errors.Dispose();
            NativeLeakDetection.Mode = mode;
        }
    }

    /// <summary>
    /// Kept out of line so that its own frame appears in the recorded stack trace.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void LeaveItemToGarbage() => new NativeItem<int>(Persistent).SetValue(1);

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DisposeItem() => new NativeItem<int>(Persistent).Dispose();

    // Writes one of every container kind, each followed by its index as an int marker.
    private static MemoryWriter WriteEveryKind()
    {
        // Returned undisposed; the caller owns the writer.
        var writer = new MemoryWriter(Persistent);
        int mark = 0;
        void Mark() => writer.WriteValue(mark++);

        var array = new NativeArray<int>(3, Persistent);
        for (int i = 0; i < 3; i++) array[i] = i + 1;
        writer.WriteArray(array); Mark();
        writer.WriteManagedBytes(new byte[] { 4, 5 }); Mark();
        var bits = new NativeBitArray(70, Persistent);
        bits.Set(0, true); bits.Set(69, true);
        writer.WriteBitArray(bits); Mark();
        var queue = new NativePriorityQueue<int>(PriorityQueueType.Min, Persistent);
        var unsafeQueue = new UnsafeNativePriorityQueue<int>(PriorityQueueType.Min, Persistent);
        foreach (int v in new[] { 3, 1, 2 }) { queue.Push(v); unsafeQueue.Push(v); }
        writer.WritePriorityQueue(queue); Mark();
        var list = new UnsafeNativeList<int>(Persistent);
        list.Add(6); list.Add(7);
        writer.WriteArray(list.AsArray()); Mark();
        var unsafeBits = new UnsafeNativeBitArray(13, Persistent);
        ((byte*)unsafeBits.GetUnsafePtr())[1] = 16; // bit 12, in the last, partly used byte
        writer.WriteBitArray(unsafeBits); Mark();
        writer.WriteList(list); Mark();
        UnsafeList* raw = UnsafeList.Create(4, 4, 2, Persistent);
        raw->Add(8); raw->Add(9);
        // The raw list is passed by value; the writer only reads it.
        writer.WriteList<MemoryWriter, int>(*raw); Mark();
        writer.WritePriorityQueue(unsafeQueue); Mark();
        var map = new NativeHashMap<int, int>(2, Persistent);
        map.Add(1, 10); map.Add(2, 20);
        writer.WriteHashMap(map); Mark();
        var set = new NativeHashSet<int>(2, Persistent);
        set.Add(3); set.Add(4);
        writer.WriteHashSet(set); Mark();
        var unsafeSet = new UnsafeNativeHashSet<int>(2, Persistent);
        unsafeSet.Add(5); unsafeSet.Add(6);
        writer.WriteHashSet(unsafeSet); Mark();
        var multi = new NativeMultiHashMap<int, int>(3, Persistent);
        multi.Add(1, 10); multi.Add(1, 11); multi.Add(2, 20);
        writer.WriteMultiHashMap(multi); Mark();
        var item = new NativeItem<int>(Persistent);
        item.SetValue(12);
        writer.WriteItem(item); Mark();
        var unsafeItem = new UnsafeNativeItem<int>(Persistent, NativeArrayOptions.ClearMemory);
        unsafeItem.SetValue(13);
        writer.WriteItem(unsafeItem); Mark();

        var pairList = new NativeList<Pair>(Persistent);
        var unsafePairList = new UnsafeNativeList<Pair>(Persistent);
        UnsafeList* rawPairs = UnsafeList.Create(UnsafeUtility.SizeOf<Pair>(), 4, 2, Persistent);
        foreach (var pair in new[] { new Pair(1, 2), new Pair(3, 4) })
        {
            pairList.Add(pair);
            unsafePairList.Add(pair);
            rawPairs->Add(pair);
        }
        var pairMap = new NativeHashMap<int, Pair>(1, Persistent);
        pairMap.Add(5, new Pair(5, 6));
        var pairItem = new NativeItem<Pair>(Persistent);
        pairItem.SetValue(new Pair(7, 8));
        var unsafePairItem = new UnsafeNativeItem<Pair>(Persistent, NativeArrayOptions.ClearMemory);
        unsafePairItem.SetValue(new Pair(9, 10));
        // Two identical passes, read back once plainly and once as version 7.
        for (int pass = 0; pass < 2; pass++)
        {
            writer.WriteSerializablesArray(pairList.AsArray()); Mark();
            writer.WriteSerializablesList(pairList); Mark();
            writer.WriteSerializablesList(unsafePairList); Mark();
            writer.WriteSerializablesList<MemoryWriter, Pair>(*rawPairs); Mark();
            writer.WriteSerializableHashMap(pairMap); Mark();
            writer.WriteSerializable(new Pair(11, 12)); Mark();
            writer.WriteSerializableItem(pairItem); Mark();
            writer.WriteSerializableItem(unsafePairItem); Mark();
        }

        // The sources are freed here, so the readers rely only on the writer's bytes.
        array.Dispose(); bits.Dispose(); queue.Dispose(); unsafeQueue.Dispose(); list.Dispose();
        unsafeBits.Dispose(); UnsafeList.Destroy(raw); map.Dispose(); set.Dispose(); unsafeSet.Dispose();
        multi.Dispose(); item.Dispose(); unsafeItem.Dispose(); pairList.Dispose(); unsafePairList.Dispose();
        UnsafeList.Destroy(rawPairs); pairMap.Dispose(); pairItem.Dispose(); unsafePairItem.Dispose();
        return writer;
    }

    private static T[] Items<T>(NativeArray<T> array) where T : struct
    {
        var items = new T[array.Length];
        for (int i = 0; i < items.Length; i++) items[i] = array[i];
        return items;
    }

    /// <summary>Serialized as a and b; version records the load version a versioned read was given.</summary>
    private struct Pair : IGGSerializable, IGGVersionedSerializable
    {
        public int a, b;
        public uint version;

        public Pair(int a, int b)
        {
            this.a = a;
            this.b = b;
            version = 0;
        }

        /// <summary>
        /// Pair owns no memory, so it reports that nothing is allocated.
        /// </summary>
        public bool isCreated => false;

        public void Dispose()
        {
        }

        public void Serialize<T>(T writer) where T : IBinaryWriter
        {
            writer.WriteValue(a);
            writer.WriteValue(b);
        }

        public void Deserialize<T>(T reader, Allocator allocator) where T : IBinaryReader
        {
            a = reader.ReadValue<int>();
            b = reader.ReadValue<int>();
        }

        public void Advance<T>(T reader) where T : IBinaryReader
        {
            reader.AdvanceValue<int>();
            reader.AdvanceValue<int>();
        }

        public void DeserializeVersioned<T>(T reader, uint loadVersion, Allocator allocator) where T : IBinaryReader
        {
            Deserialize(reader, allocator);
            // Set after Deserialize so that the test can see which version the read was given.
            version = loadVersion;
        }

        /// <summary>
        /// The layout is the same in every version, so the version is ignored.
        /// </summary>
        public void AdvanceVersioned<T>(T reader, uint loadVersion) where T : IBinaryReader => Advance(reader);

        /// <summary>
        /// Gives "1/2v0" for Pair(1, 2) read without a version.
        /// </summary>
        public override string ToString() => $"{a}/{b}v{version}";
    }

    private struct WithPointer
    {
        public int* p;
    }

    private struct WithIntPtr
    {
        public int a;
        public IntPtr p;
    }

    private struct WithReference
    {
        public string s;
    }

    private sealed class Errors : IDisposable
    {
        public readonly List<string> list = new List<string>();

        public Errors() => Application.logMessageReceived += OnLog;

        public void Dispose() => Application.logMessageReceived -= OnLog;

        private void OnLog(string condition, string stackTrace, LogType type)
        {
            // Only errors are kept; warnings and plain logs would skew the counts.
            if (type == LogType.Error)
            {
                // Locked because log messages raised by finalizers can arrive on another thread.
                lock (list) list.Add(condition);
            }
        }
    }
}

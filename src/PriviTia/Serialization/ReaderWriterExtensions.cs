using System;
using PriviTia.Containers;
using Unity.Burst;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace PriviTia.Serialization
{
    /// <summary>
    /// Writer and Reader extensions for native types, including
    /// native containers from Unity.Collections.
    ///
    /// These do not generate garbage.
    /// </summary>
    public static class ReaderWriterExtensions
    {
        #region basictypes

        public static unsafe void WriteValue<TW, T>(this TW writer, T value) 
            where TW : IBinaryWriter
            where T : struct
        {
            #if ENABLE_GG_SAFETY_CHKS
            VerifyMemoryType<T>();
            #endif

            void* ptr = UnsafeUtility.AddressOf(ref value);
            writer.WriteBytes(ptr, UnsafeUtility.SizeOf<T>());
        }

        public static unsafe T ReadValue<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct
        {
            #if ENABLE_GG_SAFETY_CHKS
            VerifyMemoryType<T>();
            #endif

            T value = default(T);
            void* ptr = UnsafeUtility.AddressOf(ref value);
            
            reader.ReadBytes(ptr, UnsafeUtility.SizeOf<T>());
            
            return value;
        }
        
        public static void AdvanceValue<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct
        {
            reader.AdvancePosition(UnsafeUtility.SizeOf<T>());
        }
        
        public static void WriteSerializable<TW, T>(this TW writer, T value) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializableBase
        {
            value.Serialize(writer);
        }
        
        public static void ReadSerializable<TR, T>(this TR reader, ref T value, Allocator allocator)
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {            
            if (value.isCreated)
            {
                value.Dispose();    
            }
            value = default;
            
            value.Deserialize(reader, allocator);
        }

        public static void ReadSerializableVersioned<TR, T>
        (this TR reader, ref T value, uint loadVersion, Allocator allocator)
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {     
            if (value.isCreated)
            {
                value.Dispose();    
            }
            value = default;
            
            value.DeserializeVersioned(reader, loadVersion, allocator);
        }
        
        #endregion

        #region nativelistarrays

        public static unsafe void WriteArray<TW, T>(this TW writer, NativeArray<T> array) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteBytes(NativeArrayUnsafeUtility.GetUnsafeReadOnlyPtr(array), array.Length * UnsafeUtility.SizeOf<T>());
        }
        
        //write a byte array without pinning!
        public static unsafe void WriteManagedBytes<TW>(this TW writer, byte[] bytes) 
            where TW : IBinaryWriter
        {
            fixed (byte* arrayPtr = bytes)
            {
                writer.WriteBytes(arrayPtr, bytes.Length);
            }
        }
        
        public static unsafe void ReadArray<TR, T>(this TR reader, NativeArray<T> array) 
            where TR : IBinaryReader
            where T : struct
        {
            reader.ReadBytes(NativeArrayUnsafeUtility.GetUnsafePtr(array), array.Length * UnsafeUtility.SizeOf<T>());
        }
        
        public static void AdvanceArray<TR, T>(this TR reader, int arrayLength) 
            where TR : IBinaryReader
            where T : struct
        {
            if (arrayLength > 0)
            {
                reader.AdvancePosition(arrayLength * UnsafeUtility.SizeOf<T>());    
            }
        }
        
        //read and write byte[]s without pinning!
        public static unsafe void ReadManagedBytes<TR>(this TR reader, byte[] bytes) 
            where TR : IBinaryReader
        {
            fixed (byte* arrayPtr = bytes)
            {
                reader.ReadBytes(arrayPtr, bytes.Length);
            }
        }
        
        public static void WriteBitArray<TW>(this TW writer, NativeBitArray array) 
            where TW : IBinaryWriter
        {
            int ulongCount = array.Length / 64;
            if (array.Length % 64 != 0)
            {
                ulongCount++;
            }
            
            for (int i = 0; i < ulongCount; ++i)
            {
                int startIndex = i * 64;
                int bitCount = math.min(array.Length - startIndex, 64);
                ulong value = array.GetBits(startIndex, bitCount);
                writer.WriteValue(value);
            }
        }
        
        //assumes you're reading into a preallocated native bit array of the same length you serialized
        public static void ReadBitArray<TR>(this TR reader, NativeBitArray array) 
            where TR : IBinaryReader
        {
            int ulongCount = array.Length / 64;
            if (array.Length % 64 != 0)
            {
                ulongCount++;
            }
            
            for (int i = 0; i < ulongCount; ++i)
            {
                int startIndex = i * 64;
                int bitCount = math.min(array.Length - startIndex, 64);
                ulong value = reader.ReadValue<ulong>();
                array.SetBits(startIndex, value, bitCount);
            }
        }
        
        public static unsafe void WriteList<TW, T>(this TW writer, NativeList<T> list) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteValue(list.Length);
            if (list.Length > 0)
            {
                writer.WriteBytes(NativeListUnsafeUtility.GetUnsafeReadOnlyPtr(list), list.Length * UnsafeUtility.SizeOf<T>());    
            }
        }
        
        public static unsafe void ReadList<TR, T>(this TR reader, NativeList<T> list) 
            where TR : IBinaryReader
            where T : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                if (!CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                list.ResizeUninitialized(size);
                reader.ReadBytes(NativeListUnsafeUtility.GetUnsafePtr(list), list.Length * UnsafeUtility.SizeOf<T>());    
            }
            else
            {
                list.Clear();
            }
        }
        
        public static unsafe void WritePriorityQueue<TW, T>(this TW writer, NativePriorityQueue<T> queue) 
            where TW : IBinaryWriter
            where T : struct, IComparable<T>
        {
            writer.WriteValue(queue.type);
            writer.WriteValue(queue.Count);
            if (queue.Count > 0)
            {
                writer.WriteBytes(queue.GetUnsafeReadOnlyPtr(), queue.Count * UnsafeUtility.SizeOf<T>());    
            }
        }
        public static unsafe void ReadPriorityQueue<TR, T>(this TR reader, ref NativePriorityQueue<T> queue) 
            where TR : IBinaryReader
            where T : struct, IComparable<T>
        {
            queue.Clear();
            queue.SetType(reader.ReadValue<PriorityQueueType>());
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                if (!CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                queue.ResizeUninitialized(size);
                reader.ReadBytes(queue.GetUnsafePtr(), queue.Count * UnsafeUtility.SizeOf<T>());        
            }
            else
            {
                queue.Clear();
            }
        }
        
        public static unsafe void WriteArray<TW, T>(this TW writer, UnsafeNativeArray<T> array) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteBytes(array.GetBufferPointer(), array.Length * UnsafeUtility.SizeOf<T>());
        }
        
        public static unsafe void ReadArray<TR, T>(this TR reader, UnsafeNativeArray<T> array) 
            where TR : IBinaryReader
            where T : struct
        {
            reader.ReadBytes(array.GetBufferPointer(), array.Length * UnsafeUtility.SizeOf<T>());
        }
        
        public static unsafe void WriteBitArray<TW>(this TW writer, UnsafeNativeBitArray array) 
            where TW : IBinaryWriter
        {
            writer.WriteBytes(array.GetUnsafePtr(), (array.Length + 7)/8);
        }
        
        //assumes you're reading into a preallocated native bit array of the same length you serialized
        public static unsafe void ReadBitArray<TR>(this TR reader, UnsafeNativeBitArray array) 
            where TR : IBinaryReader
        {
            reader.ReadBytes(array.GetUnsafePtr(), (array.Length + 7)/8);
        }
        
        public static void AdvanceBitArray<TR>(this TR reader, int arrayLength) 
            where TR : IBinaryReader
        {
            if (arrayLength > 0)
            {
                reader.AdvancePosition((arrayLength + 7)/8);    
            }
        }
        
        public static unsafe void WriteList<TW, T>(this TW writer, UnsafeNativeList<T> list) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteValue(list.Length);
            if (list.Length > 0)
            {
                writer.WriteBytes(list.GetUnsafePtr(), list.Length * UnsafeUtility.SizeOf<T>());    
            }
        }

        public static unsafe void ReadList<TR, T>(this TR reader, UnsafeNativeList<T> list) 
            where TR : IBinaryReader
            where T : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                if (!CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                list.ResizeUninitialized(size);
                reader.ReadBytes(list.GetUnsafePtr(), list.Length * UnsafeUtility.SizeOf<T>());    
            }
            else
            {
                list.Clear();
            }
        }
        
        public static unsafe void WriteList<TW, T>(this TW writer, UnsafeList list) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteValue(list.Length);
            if (list.Length > 0)
            {
                writer.WriteBytes(list.Ptr, list.Length * UnsafeUtility.SizeOf<T>());    
            }
        }
        
        public static unsafe void ReadList<TR, T>(this TR reader, UnsafeList* list) 
            where TR : IBinaryReader
            where T : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                if (!CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                list->Resize<T>(size, NativeArrayOptions.UninitializedMemory);
                reader.ReadBytes(list->Ptr, list->Length * UnsafeUtility.SizeOf<T>());    
            }
            else
            {
                list->Clear();
            }
        }
        
        public static void AdvanceList<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                reader.AdvancePosition(size * UnsafeUtility.SizeOf<T>());    
            }
        }
        
        public static unsafe void WritePriorityQueue<TW, T>(this TW writer, UnsafeNativePriorityQueue<T> queue) 
            where TW : IBinaryWriter
            where T : unmanaged, IComparable<T>
        {
            writer.WriteValue(queue.type);
            writer.WriteValue(queue.Count);
            if (queue.Count > 0)
            {
                writer.WriteBytes(queue.GetBufferPtr(), queue.Count * UnsafeUtility.SizeOf<T>());    
            }
        }
        public static unsafe void ReadPriorityQueue<TR, T>(this TR reader, ref UnsafeNativePriorityQueue<T> queue) 
            where TR : IBinaryReader
            where T : unmanaged, IComparable<T>
        {
            queue.Clear();
            queue.SetType(reader.ReadValue<PriorityQueueType>());
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                if (!CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                queue.ResizeUninitialized(size);
                reader.ReadBytes(queue.GetBufferPtr(), queue.Count * UnsafeUtility.SizeOf<T>());    
            }
            else
            {
                queue.Clear();
            }
        }
        
        public static void AdvancePriorityQueue<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct, IComparable<T>
        {
            reader.AdvanceValue<TR, PriorityQueueType>();
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                reader.AdvancePosition(size * UnsafeUtility.SizeOf<T>());    
            }
        }
        #endregion

        #region hashmaps

        public static void WriteHashMap<TW, T1, T2>(this TW writer, NativeHashMap<T1, T2> map) 
            where TW : IBinaryWriter
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            writer.WriteValue(map.Count());
            
            if (map.Count() > 0)
            {
                NativeArray<T1> keys = map.GetKeyArray(Allocator.Temp);
                NativeArray<T2> values = map.GetValueArray(Allocator.Temp);
                
                writer.WriteArray(keys);
                writer.WriteArray(values);
                
                keys.Dispose();
                values.Dispose();
            }
        } 
        
        public static void ReadHashMap<TR, T1, T2>(this TR reader, NativeHashMap<T1, T2> map) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0 && !CanReadElements(reader, size, UnsafeUtility.SizeOf<T1>() + UnsafeUtility.SizeOf<T2>()))
            {
                return;
            }
            
            if (size > 0)
            {
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T1>() + size * UnsafeUtility.SizeOf<T2>()))
                {
                    return;
                }
                
                if (map.Capacity < size)
                {
                    map.Capacity = size;
                }
                map.Clear();

                NativeArray<T1> keys = new NativeArray<T1>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                NativeArray<T2> values = new NativeArray<T2>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                
                reader.ReadArray(keys);            
                reader.ReadArray(values);
            
                for (int i = 0; i < keys.Length; ++i)
                {
                    map.Add(keys[i], values[i]);
                }
                
                keys.Dispose();
                values.Dispose();
            }
            else
            {
                map.Clear();
            }
        }
        
        public static void WriteHashMap<TW, T1, T2>(this TW writer, UnsafeNativeHashMap<T1, T2> map) 
            where TW : IBinaryWriter
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            writer.WriteValue(map.Count());
            
            if (map.Count() > 0)
            {
                NativeArray<T1> keys = map.GetKeyArray(Allocator.Temp);
                NativeArray<T2> values = map.GetValueArray(Allocator.Temp);
                
                writer.WriteArray(keys);
                writer.WriteArray(values);
                
                keys.Dispose();
                values.Dispose();
            }
        }
        
        public static void ReadHashMap<TR, T1, T2>(this TR reader, UnsafeNativeHashMap<T1, T2> map) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0 && !CanReadElements(reader, size, UnsafeUtility.SizeOf<T1>() + UnsafeUtility.SizeOf<T2>()))
            {
                return;
            }
            
            if (size > 0)
            {
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T1>() + size * UnsafeUtility.SizeOf<T2>()))
                {
                    return;
                }
                
                if (map.Capacity < size)
                {
                    map.Capacity = size;
                }
                map.Clear();

                NativeArray<T1> keys = new NativeArray<T1>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                NativeArray<T2> values = new NativeArray<T2>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                
                reader.ReadArray(keys);            
                reader.ReadArray(values);
            
                for (int i = 0; i < keys.Length; ++i)
                {
                    map.Add(keys[i], values[i]);
                }
                
                keys.Dispose();
                values.Dispose();
            }
            else
            {
                map.Clear();
            }
        }
        
        public static void AdvanceHashMap<TR, T1, T2>(this TR reader) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            int size = reader.ReadValue<TR, int>();
            
            if (size > 0)
            {
                reader.AdvanceArray<TR, T1>(size);   
                reader.AdvanceArray<TR, T2>(size);   
            }
        }
        
        public static void WriteHashSet<TW, T>(this TW writer, NativeHashSet<T> set) 
            where TW : IBinaryWriter
            where T : unmanaged, IEquatable<T>
        {
            writer.WriteValue(set.Count());
            
            if (set.Count() > 0)
            {
                NativeArray<T> values = set.ToNativeArray(Allocator.Temp);
                
                writer.WriteArray(values);
                
                values.Dispose();
            }
        } 
        
        public static void ReadHashSet<TR, T>(this TR reader, NativeHashSet<T> set) 
            where TR : IBinaryReader
            where T : unmanaged, IEquatable<T>
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0 && !CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
            {
                return;
            }

            if (size > 0)
            {
                if (set.Capacity < size)
                {
                    set.Capacity = size;
                }
                set.Clear();

                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }
                
                NativeArray<T> values = new NativeArray<T>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                
                reader.ReadArray(values);            
            
                for (int i = 0; i < values.Length; ++i)
                {
                    set.Add(values[i]);
                }
                
                values.Dispose();
            }
            else
            {
                set.Clear();
            }
        }
        
        public static void WriteHashSet<TW, T>(this TW writer, UnsafeNativeHashSet<T> set) 
            where TW : IBinaryWriter
            where T : struct, IEquatable<T>
        {
            writer.WriteValue(set.Count());
            
            if (set.Count() > 0)
            {
                NativeArray<T> values = set.ToNativeArray(Allocator.Temp);
                
                writer.WriteArray(values);
                
                values.Dispose();
            }
        }
        
        public static void ReadHashSet<TR, T>(this TR reader, UnsafeNativeHashSet<T> set) 
            where TR : IBinaryReader
            where T : struct, IEquatable<T>
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0 && !CanReadElements(reader, size, UnsafeUtility.SizeOf<T>()))
            {
                return;
            }
            
            if (size > 0)
            {
                if (set.Capacity < size)
                {
                    set.Capacity = size;
                }
                set.Clear();
                
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T>()))
                {
                    return;
                }

                NativeArray<T> values = new NativeArray<T>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                
                reader.ReadArray(values);            
            
                for (int i = 0; i < values.Length; ++i)
                {
                    set.Add(values[i]);
                }
                
                values.Dispose();
            }
            else
            {
                set.Clear();
            }
        }
        
        public static void AdvanceHashSet<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct, IEquatable<T>
        {
            int size = reader.ReadValue<TR, int>();
            
            if (size > 0)
            {
                reader.AdvanceArray<TR, T>(size);   
            }
        }

        public static void WriteMultiHashMap<TW, T1, T2>(this TW writer, NativeMultiHashMap<T1, T2> map) 
            where TW : IBinaryWriter
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            writer.WriteValue(map.Count());
            
            if (map.Count() > 0)
            {
                NativeArray<T1> keys = map.GetKeyArray(Allocator.Temp);
                NativeArray<T2> values = map.GetValueArray(Allocator.Temp);
                
                writer.WriteArray(keys);
                writer.WriteArray(values);
                
                keys.Dispose();
                values.Dispose();
            }
        }

        public static void ReadMultiHashMap<TR, T1, T2>(this TR reader, NativeMultiHashMap<T1, T2> map) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct
        {
            int size = reader.ReadValue<TR, int>();
            if (size > 0 && !CanReadElements(reader, size, UnsafeUtility.SizeOf<T1>() + UnsafeUtility.SizeOf<T2>()))
            {
                return;
            }
            
            if (size > 0)
            {
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T1>() + size * UnsafeUtility.SizeOf<T2>()))
                {
                    return;
                }
                
                if (map.Capacity < size)
                {
                    map.Capacity = size;
                }
                map.Clear();

                NativeArray<T1> keys = new NativeArray<T1>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                NativeArray<T2> values = new NativeArray<T2>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                
                reader.ReadArray(keys);            
                reader.ReadArray(values);
            
                for (int i = 0; i < keys.Length; ++i)
                {
                    map.Add(keys[i], values[i]);
                }
                
                keys.Dispose();
                values.Dispose();
            }
            else
            {
                map.Clear();
            }
        }
        
        #endregion

        #region serializable

        public static void WriteSerializablesArray<TW, T>(this TW writer, NativeArray<T> array) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializableBase
        {
            int size = array.Length;
            for (int i = 0; i < size; ++i)
            {
                array[i].Serialize(writer);        
            }
        }
        
        public static void ReadSerializablesArray<TR, T>(this TR reader, NativeArray<T> array, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            int size = array.Length;
            for (int i = 0; i < size; ++i)
            {
                var val = array[i];
                val.Deserialize(reader, allocator);
                array[i] = val;
            }
        }
        
        public static void ReadSerializablesArrayVersioned<TR, T>(this TR reader, NativeArray<T> array, uint loadVersion, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            int size = array.Length;
            for (int i = 0; i < size; ++i)
            {
                var val = array[i];
                val.DeserializeVersioned(reader, loadVersion, allocator);
                array[i] = val;
            }
        }
            
        public static void AdvanceSerializableArray<TR, T>(this TR reader, int arrayLength) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            T value = default(T);
            for (int i = 0; i < arrayLength; ++i)
            {
                value.Advance(reader);        
            }
        }
        
        public static void AdvanceSerializableArrayVersioned<TR, T>(this TR reader, int arrayLength, uint loadVersion) 
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            T value = default(T);
            for (int i = 0; i < arrayLength; ++i)
            {
                value.AdvanceVersioned(reader, loadVersion);        
            }
        }
            
        public static void WriteSerializablesList<TW, T>(this TW writer, NativeList<T> list) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializableBase
        {
            writer.WriteValue(list.Length);
            int size = list.Length;
            for (int i = 0; i < size; ++i)
            {
                list[i].Serialize(writer);        
            }
        }
        
        public static void ReadSerializablesList<TR, T>(this TR reader, NativeList<T> list, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            int oldSize = list.Length;
            for (int i = 0; i < oldSize; ++i)
            {
                list[i].Dispose();        
            }
            
            list.Clear();
            
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                list.Resize(size, NativeArrayOptions.ClearMemory);
                for (int i = 0; i < size; ++i)
                {
                    T val = default;
                    val.Deserialize(reader, allocator);
                    list[i] = val;
                }
            }
        }
        
        public static void ReadSerializablesListVersioned<TR, T>(this TR reader, NativeList<T> list, uint loadVersion, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            int oldSize = list.Length;
            for (int i = 0; i < oldSize; ++i)
            {
                list[i].Dispose();        
            }
            
            list.Clear();
            
            int size = reader.ReadValue<TR, int>();
            if (size > 0)
            {
                list.Resize(size, NativeArrayOptions.ClearMemory);
                for (int i = 0; i < size; ++i)
                {
                    T val = default;
                    val.DeserializeVersioned(reader, loadVersion, allocator);
                    list[i] = val;
                }
            }
        }
        
        
        public static void WriteSerializablesList<TW, T>(this TW writer, UnsafeNativeList<T> list) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializableBase
        {
            writer.WriteValue(list.Length);
            int size = list.Length;
            for (int i = 0; i < size; ++i)
            {
                list[i].Serialize(writer);        
            }
        }
        
        public static void ReadSerializablesList<TR, T>(this TR reader, UnsafeNativeList<T> list, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            int oldSize = list.Length;
            for (int i = 0; i < oldSize; ++i)
            {
                list[i].Dispose();        
            }
            
            list.Clear();
            
            int size = reader.ReadValue<TR, int>();
            list.Resize(size, NativeArrayOptions.ClearMemory);
            for (int i = 0; i < size; ++i)
            {
                T val = default;
                val.Deserialize(reader, allocator);
                list[i] = val;
            }
        }
        
        public static void ReadSerializablesListVersioned<TR, T>(this TR reader, UnsafeNativeList<T> list, uint loadVersion, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            int oldSize = list.Length;
            for (int i = 0; i < oldSize; ++i)
            {
                list[i].Dispose();        
            }
            
            list.Clear();
            
            int size = reader.ReadValue<TR, int>();
            list.Resize(size, NativeArrayOptions.ClearMemory);
            for (int i = 0; i < size; ++i)
            {
                T val = default;
                val.DeserializeVersioned(reader, loadVersion, allocator);
                list[i] = val;
            }
        }
        
        public static unsafe void WriteSerializablesList<TW, T>(this TW writer, UnsafeList list) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializableBase
        {
            writer.WriteValue(list.Length);
            int size = list.Length;
            for (int i = 0; i < size; ++i)
            {
                UnsafeUtility.ReadArrayElement<T>(list.Ptr, i).Serialize(writer);        
            }
        }
        
        public static unsafe void ReadSerializablesList<TR, T>(this TR reader, UnsafeList* list, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            int oldSize = list->Length;
            for (int i = 0; i < oldSize; ++i)
            {
                UnsafeUtility.ReadArrayElement<T>(list->Ptr, i).Dispose();        
            }
            
            list->Clear();
            
            int size = reader.ReadValue<TR, int>();
            list->Resize<T>(size, NativeArrayOptions.ClearMemory);
            for (int i = 0; i < size; ++i)
            {
                T val = default;
                val.Deserialize(reader, allocator);
                UnsafeUtility.WriteArrayElement(list->Ptr, i, val);
            }
        }
        
        public static void AdvanceSerializablesList<TR, T>(this TR reader) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            int size = reader.ReadValue<TR, int>();
            T value = default(T);
            for (int i = 0; i < size; ++i)
            {
                value.Advance(reader);        
            }
        }

        public static void WriteSerializableHashMap<TW, T1, T2>(this TW writer, NativeHashMap<T1, T2> map) 
            where TW : IBinaryWriter
            where T1 : struct, IEquatable<T1>
            where T2 : struct, IGGSerializableBase
        {
            writer.WriteValue(map.Count());
            
            if (map.Count() > 0)
            {
                NativeArray<T1> keys = map.GetKeyArray(Allocator.Temp);
                NativeArray<T2> values = map.GetValueArray(Allocator.Temp);
                
                writer.WriteArray(keys);
                writer.WriteSerializablesArray(values);
                
                keys.Dispose();
                values.Dispose();
            }
        }     
        
        public static void ReadSerializableHashMap<TR, T1, T2>(this TR reader, NativeHashMap<T1, T2> map, Allocator allocator) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct, IGGSerializable
        {
            int size = reader.ReadValue<TR, int>();
            
            if (size > 0)
            {
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T1>()))
                {
                    return;
                }
                
                if (map.Capacity < size)
                {
                    map.Capacity = size;
                }
                map.Clear();

                NativeArray<T1> keys = new NativeArray<T1>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                NativeArray<T2> values = new NativeArray<T2>(size, Allocator.Temp, NativeArrayOptions.ClearMemory);
                
                reader.ReadArray(keys);            
                reader.ReadSerializablesArray(values, allocator);
            
                for (int i = 0; i < keys.Length; ++i)
                {
                    map.Add(keys[i], values[i]);
                }
                
                keys.Dispose();
                values.Dispose();
            }
            else
            {
                map.Clear();
            }
        }
        
        public static void ReadSerializableHashMapVersioned<TR, T1, T2>(this TR reader, NativeHashMap<T1, T2> map, uint loadVersion, Allocator allocator) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct, IGGVersionedSerializable
        {
            int size = reader.ReadValue<TR, int>();
            
            if (size > 0)
            {
                if (!reader.CheckCanAdvance(size * UnsafeUtility.SizeOf<T1>()))
                {
                    return;
                }
                
                if (map.Capacity < size)
                {
                    map.Capacity = size;
                }
                map.Clear();

                NativeArray<T1> keys = new NativeArray<T1>(size, Allocator.Temp, NativeArrayOptions.UninitializedMemory);
                NativeArray<T2> values = new NativeArray<T2>(size, Allocator.Temp, NativeArrayOptions.ClearMemory);
                
                reader.ReadArray(keys);            
                reader.ReadSerializablesArrayVersioned(values, loadVersion, allocator);
            
                for (int i = 0; i < keys.Length; ++i)
                {
                    map.Add(keys[i], values[i]);
                }
                
                keys.Dispose();
                values.Dispose();
            }
            else
            {
                map.Clear();
            }
        }

        public static void AdvanceSerializableHashMap<TR, T1, T2>(this TR reader) 
            where TR : IBinaryReader
            where T1 : struct, IEquatable<T1>
            where T2 : struct, IGGSerializable
        {
            int size = reader.ReadValue<TR, int>();
            
            if (size > 0)
            {
                reader.AdvanceArray<TR, T1>(size);   
                reader.AdvanceSerializableArray<TR, T2>(size);
            }
        }

        #endregion

        #region nativecontainers
            
        public static unsafe void WriteItem<TW, T>(this TW writer, NativeItem<T> item) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteValue(item.GetValue());
        }
        
        public static unsafe void ReadItem<TR, T>(this TR reader, NativeItem<T> item) 
            where TR : IBinaryReader
            where T : struct
        {
            item.SetValue(reader.ReadValue<T>());
        }
        
        public static unsafe void WriteItem<TW, T>(this TW writer, UnsafeNativeItem<T> item) 
            where TW : IBinaryWriter
            where T : struct
        {
            writer.WriteValue(item.GetValue());
        }
        
        public static unsafe void ReadItem<TR, T>(this TR reader, UnsafeNativeItem<T> item) 
            where TR : IBinaryReader
            where T : struct
        {
            item.SetValue(reader.ReadValue<T>());
        }

        //serializable returns
        
        public static unsafe void WriteSerializableItem<TW, T>(this TW writer, NativeItem<T> item) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializable
        {
            item.GetValue().Serialize(writer);
        }
        
        public static unsafe void ReadSerializableItem<TR, T>(this TR reader, NativeItem<T> item, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            T val = default;
            val.Deserialize(reader, allocator);
            item.SetValue(val);
        }
        
        public static unsafe void ReadSerializableItem<TR, T>
            (this TR reader, NativeItem<T> item, uint loadVersion, Allocator allocator)
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            T val = default;
            val.DeserializeVersioned(reader, loadVersion, allocator);
            item.SetValue(val);
        }
        
        public static unsafe void WriteSerializableItem<TW, T>(this TW writer, UnsafeNativeItem<T> item) 
            where TW : IBinaryWriter
            where T : struct, IGGSerializable
        {
            item.GetValue().Serialize(writer);
        }
        
        public static unsafe void ReadSerializableItem<TR, T>(this TR reader, UnsafeNativeItem<T> item, Allocator allocator) 
            where TR : IBinaryReader
            where T : struct, IGGSerializable
        {
            T val = default;
            val.Deserialize(reader, allocator);
            item.SetValue(val);
        }
        
        public static unsafe void ReadSerializableItemVersioned<TR, T>
            (this TR reader, UnsafeNativeItem<T> item, uint loadVersion, Allocator allocator)
            where TR : IBinaryReader
            where T : struct, IGGVersionedSerializable
        {
            T val = default;
            val.DeserializeVersioned(reader, loadVersion, allocator);
            item.SetValue(val);
        }
            
        #endregion

        #region safetychecks

        [BurstDiscard]
        [System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
        static void VerifyMemoryType<T>()
        {
            ContainerUtil.CheckThrowIsBlittable<T>();
            
            if (typeof(IGGSerializable).IsAssignableFrom(typeof(T)))
            {
                throw new System.ArgumentException(typeof(T).Name + 
                                                    " implements IGGSerializable and cannot be serialized directly!");
            }
            
            if (TypeVerifyUtil.ContainsPointer<T>())
            {
                throw new System.ArgumentException(typeof(T).Name + 
                                                   " contains a pointer and cannot be serialized as is!");
            }
        }

        static bool CanReadElements<TR>(TR reader, int count, int elementSize)
            where TR : IBinaryReader
        {
            return count >= 0
                   && (long)count * elementSize <= int.MaxValue
                   && reader.CheckCanAdvance(count * elementSize);
        }

        #endregion

    }
}

/*
 * Keeps a binary heap in an UnsafeNativeList, stored level by level: index i has children 2i+1 and
 * 2i+2 and parent (i-1)/2. Push appends an item and moves it up; Pop takes the root, moves the
 * last item into its place and moves that down. Compare flips the sign of CompareTo for Min
 * queues, so the same sift code keeps the largest item at the root for Max and the smallest for
 * Min. The type can change only while the queue is empty, because changing it would invalidate the
 * existing heap order.
 */
using System;
using Unity.Collections;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Jobs;

namespace PriviTia.Containers
{
    public enum PriorityQueueType : byte
    {
        Max,
        Min
    }
    
    public struct UnsafeNativePriorityQueue<T>: IDisposable where T : unmanaged, IComparable<T>
    {
        /// <summary>
        /// Set at construction or through SetType; decides whether the root holds the largest or
        /// the smallest item.
        /// </summary>
        public PriorityQueueType type { get; private set; }
        
        UnsafeNativeList<T> _tree;

        public bool isCreated => _tree.IsCreated;

        public UnsafeNativePriorityQueue(PriorityQueueType type, int initialCapacity, Allocator allocator)
        {
            this._tree = new UnsafeNativeList<T>(initialCapacity, allocator);
            this.type = type;
        }

        public UnsafeNativePriorityQueue(PriorityQueueType type, Allocator allocator)
        {
            this._tree = new UnsafeNativeList<T>(allocator);
            this.type = type;
        }

        public int Count
        {
            get { return _tree.Length; }
        }

        public bool IsCreated => _tree.IsCreated;

        public void Push(T item)
        {
            _tree.Add(item);

            // With heap [9,5,7] in a Max queue, pushing 8 places it at index 3. Its parent,
            // (3-1)/2 = 1, holds 5, so they swap. Index 1's parent is index 0, which holds 9, so
            // the loop stops and the heap is [9,8,7,5].
            var c = _tree.Length - 1;
            while (c > 0)
            {
                var p = GetParent(c);
                if (Compare(_tree[c], _tree[p]) <= 0)
                    break; // child item is smaller than (or equal to) parent so we're done
                Swap(c, p);
                c = p;
            }
        }

        public T Peek()
        {
            if (_tree.Length == 0)
            {
                // Peek and Pop throw on an empty queue rather than returning a default value.
                throw new IndexOutOfRangeException();
            }

            return _tree[0];
        }

        public T Pop()
        {
            if (_tree.Length == 0)
            {
                throw new IndexOutOfRangeException();
            }

            var v = _tree[0];
            // RemoveAtSwapBack moves the last item to index 0, and the loop then sinks it. With a
            // single item the list just empties and the loop never runs.
            _tree.RemoveAtSwapBack(0);

            var p = 0;
            while (p < _tree.Length)
            {
                var l = GetLeft(p);
                var r = GetRight(p);
                var swap = p;

                // Comparing against swap, not p, picks the larger of the two children, so the
                // child that stays in place ends up under a parent at least as large as itself.
                if (l < _tree.Length && Compare(_tree[l], _tree[swap]) > 0)
                    swap = l;
                
                if (r < _tree.Length && Compare(_tree[r], _tree[swap]) > 0)
                    swap = r;

                if (swap == p)
                    break; // parent is larger than (or equal) both children so we're done

                Swap(p, swap);
                p = swap;
            }

            return v;
        }

        private int Compare(T o1, T o2)
        {
            // For Min, negating CompareTo makes the smaller item count as the larger one.
            return type == PriorityQueueType.Max ? o1.CompareTo(o2) : -o1.CompareTo(o2);
        }

        private void Swap(int i1, int i2)
        {
            var t = _tree[i1];
            _tree[i1] = _tree[i2];
            _tree[i2] = t;
        }

        private int GetParent(int index)
        {
            return (index - 1) / 2;
        }

        private int GetLeft(int index)
        {
            return (index * 2) + 1;
        }

        private int GetRight(int index)
        {
            return (index * 2) + 2;
        }

        /// <summary>
        /// Removes all elements without freeing any resources.
        /// Does not change the priority queue type.
        /// </summary>
        public void Clear()
        {
            _tree.Clear();
        }

        /// <summary>
        /// Changes the priority queue type to the provided value.
        /// Can only be called if the priority queue is empty.
        /// </summary>
        public void SetType(PriorityQueueType type)
        {
            if (Count > 0)
                throw new InvalidOperationException("Can't set priority queue type while it contains elements");

            this.type = type;
        }
        
        /// <summary>
        /// Items behind this pointer are in heap order, not sorted order.
        /// </summary>
        public unsafe void* GetBufferPtr()
        {
            return _tree.GetUnsafePtr();
        }
        
        /// <summary>
        /// Sets the length without writing items. Whoever fills the buffer must leave it in valid
        /// heap order, or Push and Pop will give wrong results.
        /// </summary>
        public void ResizeUninitialized(int length)
        {
            _tree.ResizeUninitialized(length);
        }

        public void Dispose()
        {
            _tree.Dispose();
        }

        public JobHandle Dispose(JobHandle handle)
        {
            return _tree.Dispose(handle);
        }
    }
}

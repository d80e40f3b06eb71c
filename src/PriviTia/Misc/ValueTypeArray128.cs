/*
 * Holds a fixed block of 128 structs inline, made of two 64-element halves, so the whole array can
 * sit inside other value types and be serialized by Unity. The indexer treats the halves as one
 * contiguous run that starts at the address of _value0.
 */
using System;
using UnityEngine;
using System.Diagnostics;
using JetBrains.Annotations;
using Unity.Collections.LowLevel.Unsafe;
using Debug = UnityEngine.Debug;

namespace PriviTia.Misc
{
    [Serializable]
    public struct ValueTypeArray128<T> : IValueTypeArray<T> where T : struct
    {
        [SerializeField]
        private ValueTypeArray64<T> _value0;

        [SerializeField]
        private ValueTypeArray64<T> _value64;

        public int Length
        {
            get
            {
                return LENGTH;
            }
        }

        public unsafe T this[int index]
        {
            get
            {
                VerifyIndex(index);

                return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
            }
            set
            {
                VerifyIndex(index);

                UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
            }
        }

        public const int LENGTH = 128;

        #region constructors

        public ValueTypeArray128([NotNull] T[] arr)
        {
            // Zeroes every slot first, so positions at or past arr.Length read back as default(T).
            this = default(ValueTypeArray128<T>);

            int len = arr.Length;
            for (int i = 0; i < len; ++i)
                this[i] = arr[i];
        }

        #endregion

        #region checks

        /// <summary>
        /// This check is compiled away unless ENABLE_GG_SAFETY_CHKS is defined. In other builds the
        /// indexer goes straight to pointer arithmetic. Valid indices are 0 through 127.
        /// </summary>
        [Conditional("ENABLE_GG_SAFETY_CHKS")]
        private void VerifyIndex(int index)
        {
            if (index < 0 || index >= LENGTH)
                throw new IndexOutOfRangeException();
        }

        #endregion
    }
}

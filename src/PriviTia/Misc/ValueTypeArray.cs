/*
 * Provides fixed-length inline arrays of 4, 8, 16, 32 or 64 elements, held entirely inside a
 * struct, so they copy by value and need no heap allocation. The 4 and 8 versions declare one
 * field per element. Each larger version nests two copies of the next smaller size. Every indexer
 * treats the storage as one contiguous block that starts at its first field and uses UnsafeUtility
 * to read or write by element index. Index checks run only when ENABLE_GG_SAFETY_CHKS is defined.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace PriviTia.Misc {
	[System.Serializable]
	public struct ValueTypeArray4<T> : IValueTypeArray<T> where T:struct {
		[SerializeField]
		private T _value0;

		[SerializeField]
		private T _value1;

		[SerializeField]
		private T _value2;

		[SerializeField]
		private T _value3;
		
		public const int LENGTH = 4;

		public int Length => LENGTH;

		/// <summary>
		/// Access is by index rather than by field name, and it relies on the fields being laid out
		/// back to back with the stride of T.
		/// </summary>
		public T this[int index] {
			get {
				VerifyIndex(index);
				unsafe {
					// Reads the element at index times the size of T, past the address of _value0.
					return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
				}
			}
			set {
				VerifyIndex(index);
				unsafe {
					// Writes through the address of this struct's own field, so only this instance
					// changes; other copies of the struct keep their old values.
					UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
				}
			}
		}

		/// <summary>
		/// this() zeroes every slot first, so slots past arr.Length keep default(T). A null array
		/// throws when its Length is read.
		/// </summary>
		public ValueTypeArray4(T[] arr) : this() {
			for (int i = 0, n = arr.Length; i < n; i++) {
				this[i] = arr[i];
			}
		}
		
		/// <summary>
		/// Because of the Conditional attribute, calls to this method are compiled out unless
		/// ENABLE_GG_SAFETY_CHKS is defined. When they are kept, any index outside 0 to LENGTH - 1
		/// throws.
		/// </summary>
		[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
		[System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
		private void VerifyIndex(int index) {
			if(index<0 || index >= LENGTH) {
				throw new IndexOutOfRangeException();
			}
		}
	}
	
	
	[System.Serializable]
	public struct ValueTypeArray8<T> : IValueTypeArray<T> where T:struct {
		[SerializeField]
		private T _value0;

		[SerializeField]
		private T _value1;

		[SerializeField]
		private T _value2;

		[SerializeField]
		private T _value3;

		[SerializeField]
		private T _value4;

		[SerializeField]
		private T _value5;

		[SerializeField]
		private T _value6;

		[SerializeField]
		private T _value7;

		public const int LENGTH = 8;

		public int Length => LENGTH;

		public T this[int index] {
			get {
				VerifyIndex(index);
				unsafe {
					return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
				}
			}
			set {
				VerifyIndex(index);
				unsafe {
					UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
				}
			}
		}

		public ValueTypeArray8(T[] arr) : this() {
			for (int i = 0, n = arr.Length; i < n; i++) {
				this[i] = arr[i];
			}
		}
		
		[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
		[System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
		private void VerifyIndex(int index) {
			if(index<0 || index >= LENGTH) {
				throw new IndexOutOfRangeException();
			}
		}
	}
	
	[System.Serializable]
	public struct ValueTypeArray16<T> : IValueTypeArray<T> where T:struct {
		[SerializeField]
		private ValueTypeArray8<T> _value0;
		
		[SerializeField]
		private ValueTypeArray8<T> _value8;
		
		public const int LENGTH = 16;

		public int Length => LENGTH;

		public T this[int index] {
			get {
				VerifyIndex(index);

				unsafe {
					// For example, index 11 lands 11 elements past the first slot of _value0,
					// which is slot 3 of _value8.
					return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
				}
			}
			set {
				VerifyIndex(index);
				unsafe {
					UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
				}
			}
		}

		public ValueTypeArray16(T[] arr) : this() {
			for (int i = 0, n = arr.Length; i < n; i++) {
				this[i] = arr[i];
			}
		}
		
		[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
		[System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
		private void VerifyIndex(int index) {
			if(index<0 || index >= LENGTH) {
				throw new IndexOutOfRangeException();
			}
		}
	}
	
	[System.Serializable]
	public struct ValueTypeArray32<T> : IValueTypeArray<T> where T:struct {
		[SerializeField]
		private ValueTypeArray16<T> _value0;
		
		[SerializeField]
		private ValueTypeArray16<T> _value16;

		public const int LENGTH = 32;

		public int Length => LENGTH;

		public T this[int index] {
			get {
				VerifyIndex(index);
				unsafe {
					return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
				}
			}
			set {
				VerifyIndex(index);
				unsafe {
					UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
				}
			}
		}

		public ValueTypeArray32(T[] arr) : this() {
			for (int i = 0, n = arr.Length; i < n; i++) {
				this[i] = arr[i];
			}
		}
		
		[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
		[System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
		private void VerifyIndex(int index) {
			if(index<0 || index >= LENGTH) {
				throw new IndexOutOfRangeException();
			}
		}
	}
	
	[System.Serializable]
	public struct ValueTypeArray64<T> : IValueTypeArray<T> where T:struct {
		[SerializeField]
		private ValueTypeArray32<T> _value0;

		[SerializeField]
		private ValueTypeArray32<T> _value32;

		public const int LENGTH = 64;
		
		public int Length => LENGTH;

		public T this[int index] {
			get {
				VerifyIndex(index);
				unsafe {
					return UnsafeUtility.ReadArrayElement<T>(UnsafeUtility.AddressOf(ref _value0), index);
				}
			}
			set {
				VerifyIndex(index);
				unsafe {
					UnsafeUtility.WriteArrayElement(UnsafeUtility.AddressOf(ref _value0), index, value);
				}
			}
		}

		public ValueTypeArray64(T[] arr) : this() {
			for (int i = 0, n = arr.Length; i < n; i++) {
				this[i] = arr[i];
			}
		}

		[SuppressMessage("ReSharper", "StaticMemberInGenericType")]
		[System.Diagnostics.Conditional("ENABLE_GG_SAFETY_CHKS")]
		private void VerifyIndex(int index) {
			if(index<0 || index >= LENGTH) {
				throw new IndexOutOfRangeException();
			}
		}
	}
}

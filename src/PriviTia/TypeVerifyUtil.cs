using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Annotations;
using Unity.Collections.LowLevel.Unsafe;
using UnityEngine;

namespace PriviTia {
	public static class TypeVerifyUtil {
		/// <summary>
		/// The results are cached per type and never invalidated, and the dictionaries take no
		/// lock, so they should be used from one thread only.
		/// </summary>
		private static Dictionary<Type, bool> _paddingVerified = new Dictionary<Type, bool>();
		private static Dictionary<Type, Dictionary<Type, bool>> _hasFieldTypes = new Dictionary<Type, Dictionary<Type, bool>>();
		private static Dictionary<Type, bool> _hasPointerTypes = new Dictionary<Type, bool>();

		[Pure]
		public static bool HasNoPadding<T>() {
			return HasNoPadding(typeof(T));
		}

		[Pure]
		public static bool HasNoPadding(Type type) {
			if (!_paddingVerified.TryGetValue(type, out bool result)) {
				int totalSize = UnsafeUtility.SizeOf(type);
				int minimumUsageSize = GetNonPaddingByteCount(type);

				// This is true only when the sum of the field sizes equals the full size; for
				// example, a struct holding a byte and an int has size 8 against 5 used bytes, so
				// it is false.
				result = totalSize == minimumUsageSize;
				
				_paddingVerified[type] = result;
			}
			return result;
		}
		
		[Pure]
		public static bool IsEmptyStruct(Type t) {
			// Compiler-generated fixed buffers count as data and not as empty. A struct with no
			// fields, or whose fields are all empty structs, is empty.
			return t.IsValueType && !t.IsPrimitive && !t.IsEnum && !t.Name.Contains("e__FixedBuffer") && t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).All((fi) => IsEmptyStruct(fi.FieldType));
		}

		/// <summary>
		/// Gets the minimum number of bytes that a type needs to be used.
		/// </summary>
		[Pure]
		public static int GetNonPaddingByteCount(Type type) {
			// A fixed buffer is taken whole, because its single visible field covers only the
			// first element.
			if (type.IsPrimitive || type.IsValueType && type.Name.Contains("e__FixedBuffer")) return UnsafeUtility.SizeOf(type);
			if (type.IsPointer || !type.IsValueType) return IntPtr.Size;

			// A reference-type field counts at pointer size and is not recursed into, so a class
			// that refers back to itself ends the walk.
			var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			int byteTotal = 0;
			for (int i = 0; i < fields.Length; i++) {
				byteTotal += GetNonPaddingByteCount(fields[i].FieldType);
			}
			return byteTotal;
		}

		[Pure]
		public static int GetPaddingCount<T>() {
			return GetPaddingCount(typeof(T));
		}

		[Pure]
		public static int GetPaddingCount(Type type) {
			return UnsafeUtility.SizeOf(type) - GetNonPaddingByteCount(type);
		}

		/// <summary>
		/// Verifies whether something is destructured into a certain primitive type.
		/// T1 should be a destructured type
		/// T2 should be what you are checking for, it is recommended this is only primitives
		/// </summary>
		[Pure]
		public static bool ContainsType<T1, T2>() {
			return ContainsType(typeof(T1), typeof(T2));
		}

		/// <summary>
		/// Verifies whether something is destructured into a certain primitive type.
		/// typeToCheck should be a destructured type
		/// checkingFor should be what you are checking for, it is recommended this is only primitives
		/// </summary>
		[Pure]
		public static bool ContainsType(Type typeToCheck, Type checkingFor) {
			
			// The two-level cache is keyed first by the type searched and then by the type sought.
			if (!_hasFieldTypes.TryGetValue(typeToCheck, out var sub)) {
				sub = new Dictionary<Type, bool>();
				_hasFieldTypes[typeToCheck] = sub;
			}
			
			if (!sub.TryGetValue(checkingFor, out bool result)) {
				// Entered as false first, so a class field that leads back here ends the walk.
				sub[checkingFor] = false;
				result = CheckContainsType(typeToCheck, checkingFor);
				sub[checkingFor] = result;
			}
			return result;
		}

		/// <summary>
		/// Verifies whether something is destructured into a nested pointer.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		[Pure]
		public static bool ContainsPointer<T>() {
			return ContainsPointer(typeof(T));
		}

		/// <summary>
		/// Verifies whether something is destructured into a nested pointer.
		/// </summary>
		[Pure]
		public static bool ContainsPointer(Type type) {
			// The type is entered as false before its fields are walked, so a class field that leads
			// back to it ends the recursion; the result stays false when no field leads to a pointer.
			if (!_hasPointerTypes.TryGetValue(type, out bool result)) {
				_hasPointerTypes[type] = false;
				if (IsPointer(type)) {
					result = true;
				}
				else {
					var fields = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
					for (int i = 0; i < fields.Length; i++) {
						if (IsPointer(fields[i].FieldType) || !fields[i].FieldType.IsPrimitive && !fields[i].FieldType.IsEnum && ContainsPointer(fields[i].FieldType)) {
							result = true;
							break;
						}
					}
				}

				_hasPointerTypes[type] = result;
			}
			
			return result;
		}
		
		[Pure]
		private static bool CheckContainsType(Type typeToCheck, Type checkingFor) {
			// Primitive and enum fields are skipped during the walk, so they could never be found;
			// asking for them always returns false.
			if (checkingFor.IsPrimitive || checkingFor.IsEnum) {
				Debug.LogError("Can't check for primitives or enums!");
				return false;
			}

			if (typeToCheck == checkingFor) {
				return true;
			}
			
			var fields = typeToCheck.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			for (int i = 0; i < fields.Length; i++) {
				if (!fields[i].FieldType.IsPrimitive && !fields[i].FieldType.IsEnum && ContainsType(fields[i].FieldType, checkingFor)) {
					return true;
				}
			}

			return false;
		}
		
		[Pure]
		private static bool IsPointer(Type type) {
			return type.IsPointer || type == typeof(IntPtr) || type == typeof(UIntPtr);
		}
	}
}

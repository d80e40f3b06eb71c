/*
 * Converts between Unity.Mathematics vector types and UnityEngine vector types by copying
 * components one by one. Conversions to a wider type fill the extra component with zero, and
 * conversions to a narrower type drop the z component.
 */
using System.Runtime.CompilerServices;
using Unity.Mathematics;
using UnityEngine;
using Random = Unity.Mathematics.Random;

namespace PriviTia {
	public static class UtilExtensions {
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2Int AsVector2Int(this int2 v) => new Vector2Int(v.x, v.y);

		/// <summary>
		/// The z component is set to 0, so (3, 4) becomes (3, 4, 0).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector3Int AsVector3Int(this int2 v) => new Vector3Int(v.x, v.y, 0);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int2 AsInt2(this Vector2Int v) => new int2(v.x, v.y);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Vector2 AsVector2(this float2 v) => new Vector2(v.x, v.y);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float3 AsFloat3(this float2 v) => new float3(v.x, v.y, 0);

		/// <summary>
		/// Keeps x and y and discards z, so (1, 2, 5) becomes (1, 2).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float2 AsFloat2(this float3 v) => new float2(v.x, v.y);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float2 AsFloat2(this Vector2 v) => new float2(v.x, v.y);

		/// <summary>
		/// Drops z just like the float3 overload, for UnityEngine's Vector3.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float2 AsFloat2(this Vector3 v) => new float2(v.x, v.y);

		/// <summary>
		/// Copies the components in x, y, z, w order without normalizing them; AsQuaternion
		/// reverses this exactly.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float4 AsFloat4(this Quaternion q) => new float4(q.x, q.y, q.z, q.w);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Quaternion AsQuaternion(this float4 f) => new Quaternion(f.x, f.y, f.z, f.w);
	}
}

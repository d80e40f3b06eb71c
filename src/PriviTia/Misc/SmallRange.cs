/*
 * Stores a value between two type-supplied integer bounds in a single byte. The bounds come from
 * the ILiteralInteger type arguments. The span is split into 200 or 250 steps, and values are
 * rounded to the nearest step when set and scaled back when read.
 */
using System;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;

namespace PriviTia.Misc {
	[Serializable]
	public struct SmallRange<MinType, MaxType> where MinType:struct, ILiteralInteger where MaxType:struct, ILiteralInteger {

		[SerializeField]
		private byte _value;

		public static SmallRange<MinType, MaxType> Zero = new SmallRange<MinType, MaxType>(0);
		
		private static int _minValue => default(MinType).value;
		private static int _maxValue => default(MaxType).value;

		public SmallRange(float value) {
			// For example, with LiteralInt0 to LiteralInt3 the span is 3 and the scale is 250, so
			// 1.5 gives 1.5 / 3 * 250 = 125.
			_value = (byte)math.round((value - _minValue) / (_maxValue - _minValue) * GetMaxByteValue(_maxValue - _minValue));
		}

		public void SetValue(float value) {
			_value = (byte)math.round((value - _minValue) / (_maxValue - _minValue) * GetMaxByteValue(_maxValue - _minValue));
		}

		[Pure]
		public float GetValue() {
			// Reverses the mapping: a stored 125 with span 3 gives 125 / 250 * 3 + 0 = 1.5.
			return _value / (float)GetMaxByteValue(_maxValue - _minValue) * (_maxValue - _minValue) + _minValue;
		}

		[Pure]
		public static SmallRange<MinType, MaxType> operator +(SmallRange<MinType, MaxType> obj1, SmallRange<MinType, MaxType> obj2) {
			// The sum is clamped to the type's own bounds before it is requantized; the difference
			// operator below does the same.
			return new SmallRange<MinType, MaxType>(math.clamp(obj1.GetValue() + obj2.GetValue(), _minValue, _maxValue));
		}

		[Pure]
		public static SmallRange<MinType, MaxType> operator -(SmallRange<MinType, MaxType> obj1, SmallRange<MinType, MaxType> obj2) {
			return new SmallRange<MinType, MaxType>(math.clamp(obj1.GetValue() - obj2.GetValue(), _minValue, _maxValue));
		}

		#pragma warning disable CS0675
		/// <summary>
		/// The more of a stepped value, the better accuracy
		/// </summary>
		/// <param name="difference"></param>
		[Pure]
		private static byte GetMaxByteValue(int difference) {
			if (difference % 5 == 0)
				return 200;
			return 250;
		}
		#pragma warning restore CS0675
	}
}

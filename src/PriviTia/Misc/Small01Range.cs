/*
 * Stores a value from 0 to 1 in a single byte, in 200 steps of 0.005. Values are rounded to the
 * nearest step when set and scaled back when read.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;

namespace PriviTia.Misc {
	[System.Serializable]
	public struct Small01Range {
		private const byte MAX_VALUE = 200;

		[SerializeField]
		private byte _value;

		public static Small01Range Zero = new Small01Range(0);
		
		public Small01Range(float value) {
			// For example, 0.333 gives round(66.6) = 67, which reads back as 0.335.
			_value = (byte)math.round(value * MAX_VALUE);
		}

		public void SetValue(float value) {
			_value = (byte)math.round(value * MAX_VALUE);
		}

		[Pure]
		public float GetValue() {
			return _value / (float)MAX_VALUE;
		}
		
		[Pure]
		public static Small01Range operator +(Small01Range obj1, Small01Range obj2) {
			// The sum is clamped to 0 to 1 before it is requantized.
			return new Small01Range(math.clamp(obj1.GetValue() + obj2.GetValue(), 0f, 1f));
		}

		[Pure]
		public static Small01Range operator -(Small01Range obj1, Small01Range obj2) {
			// A negative difference clamps to zero, so 0.2 minus 0.5 gives 0.
			return new Small01Range(math.clamp(obj1.GetValue() - obj2.GetValue(), 0f, 1f));
		}
	}
}

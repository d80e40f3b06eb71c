/*
 * Stores a value from -1 to 1 in a single byte. The range is shifted to 0 to 2 and split into 200
 * steps of 0.01, and reads reverse that mapping.
 */
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;
using Unity.Mathematics;
using UnityEngine;

namespace PriviTia.Misc {
	[System.Serializable]
	public struct SmallNeg1Range {
		private const byte MAX_VALUE = 200;

		[SerializeField]
		private byte _value;
		
		public static SmallNeg1Range Zero = new SmallNeg1Range(0);
		
		public SmallNeg1Range(float value) {
			// For example, -0.5 maps to (0.5 / 2) * 200 = 50, 0 maps to 100, and 1 maps to 200.
			_value = (byte)math.round((value + 1) / 2f * MAX_VALUE);
		}
		
		public void SetValue(float value) {
			_value = (byte)math.round((value + 1) / 2f * MAX_VALUE);
		}

		[Pure]
		public float GetValue() {
			// A stored 50 gives 50 / 200 * 2 - 1 = -0.5.
			return _value / (float)MAX_VALUE * 2 - 1;
		}
		
		[Pure]
		public static SmallNeg1Range operator +(SmallNeg1Range obj1, SmallNeg1Range obj2) {
			// Results are clamped to -1 to 1 before they are requantized.
			return new SmallNeg1Range(math.clamp(obj1.GetValue() + obj2.GetValue(), -1f, 1f));
		}

		[Pure]
		public static SmallNeg1Range operator -(SmallNeg1Range obj1, SmallNeg1Range obj2) {
			return new SmallNeg1Range(math.clamp(obj1.GetValue() - obj2.GetValue(), -1f, 1f));
		}
	}
}

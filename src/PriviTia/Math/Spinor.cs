/*
 * Represents a 2D rotation as the pair (x, y) = (cos, sin) of an angle, with conversions to and
 * from degrees and radians. Multiplying two spinors multiplies them as complex numbers, so their
 * angles add; multiplying a float2 rotates it by the negative of the spinor's angle.
 */
using System;
using System.Runtime.CompilerServices;
using Unity.Mathematics;

namespace PriviTia.Math {
    [Serializable]
    public struct spinor : IEquatable<spinor> {
        public float x;
        public float y;

        public static spinor identity => new(1, 0);
        /// <summary>
        /// The conjugate; it undoes the rotation only when x² + y² is 1.
        /// </summary>
        public spinor inverse => new(x, -y);

        public spinor(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public float GetDegrees() {
            return math.degrees(GetRadians());
        }

        public float GetRadians() {
            return math.atan2(y, x);
        }

        public static spinor FromDegrees(float angleDegrees) {
            var angle = math.radians(angleDegrees);
            return new spinor(math.cos(angle), math.sin(angle));
        }

        public static spinor FromRadians(float angleRadians) {
            return new spinor(math.cos(angleRadians), math.sin(angleRadians));
        }

        public static spinor FromVectors(float2 from, float2 to) {
            var x = math.dot(from, to);
            var w = math.cross(from.AsFloat3(), to.AsFloat3());

            // The result has length |from|·|to|, not 1; for from (1,0) and to (0,1) it is (0,-1),
            // and applying that with operator * maps (1,0) to (0,1).
            return new spinor(x, math.sign(-w.z) * math.length(w));
        }

        public static spinor operator *(spinor lhs, spinor rhs) {
            return new spinor(
                lhs.x * rhs.x - lhs.y * rhs.y,
                lhs.x * rhs.y + rhs.x * lhs.y
            );
        }

        /// <summary>
        /// Example: FromDegrees(90), about (0,1), turns (1,0) into (0,-1).
        /// </summary>
        public static float2 operator *(spinor s, float2 v) {
            return new float2(
                v.x * s.x + v.y * s.y,
                v.x * -s.y + v.y * s.x
            );
        }

        public static bool operator ==(spinor lhs, spinor rhs) {
            return lhs.Equals(rhs);
        }

        public static bool operator !=(spinor lhs, spinor rhs) {
            return !(lhs == rhs);
        }

        #region IEquatable
        public bool Equals(spinor other) {
            return x.Equals(other.x) && y.Equals(other.y);
        }

        public override bool Equals(object obj) {
            return obj is spinor other && Equals(other);
        }

        public override int GetHashCode() {
            unchecked {
                return (x.GetHashCode() * 397) ^ y.GetHashCode();
            }
        }
        #endregion  //IEquatable

        public override string ToString() {
            return $"x: {x} y: {y}";
        }
    }
}

using System;
using System.Runtime.CompilerServices;
using Unity.Burst;
using Unity.Collections.LowLevel.Unsafe;
using Unity.Mathematics;

namespace PriviTia.Math {
    /// <summary>
    /// Stores center and half extents; min, max and size are derived from them on every read, so
    /// setting one corner recomputes both center and extents.
    /// </summary>
    [Serializable]
    public struct bounds : IEquatable<bounds> {
        /// the center of the bounding box
        public float2 center;

        /// this represent the half extents of the bounding box
        public float2 extents;

        public float2 size {
            get => extents * 2;
            // Only extents change, so the box grows or shrinks around its current center.
            set => extents = value / 2;
        }

        public float2 min {
            get => center - extents;
            // The current max is kept as the other corner. With center (0,0) and extents (1,1),
            // setting min to (-3,-1) gives center (-1,0) and extents (2,1).
            set => SetMinMax(value, max);
        }

        public float2 max {
            get => center + extents;
            set => SetMinMax(min, value);
        }

        /// <summary>
        /// Constructor to make a bounds from some center and size.
        /// </summary>
        /// <param name="center">The center of the bounding box.</param>
        /// <param name="size">The size of the bounding box.</param>
        public bounds(float2 center, float2 size) {
            this.center = center;
            extents     = size / 2;
        }

        /// <summary>
        /// Expects min &lt;= max on each axis. Extents come from half the span, and center is min
        /// plus that half.
        /// </summary>
        public void SetMinMax(float2 min, float2 max) {
            extents = (max - min) / 2;
            center  = min + extents;
        }

        public void Encapsulate(float2 point) {
            // This only grows the box, so a point already inside leaves it unchanged.
            SetMinMax(math.min(min, point), math.max(max, point));
        }

        public void Encapsulate(bounds bounds) {
            SetMinMax(math.min(min, bounds.min), math.max(max, bounds.max));
        }

        public void Expand(float amount) {
            // Amount is the total growth per axis, so half goes to each side. Expand(2) on extents
            // (1,1) gives (2,2), and the size goes from 2 to 4. A negative amount shrinks the box.
            amount /= 2;
            extents += new float2(amount, amount);
        }

        public bool Intersects(bounds bounds) {
            var min = this.min;
            var max = this.max;

            // The comparisons are inclusive, so boxes that only touch at an edge count as
            // intersecting.
            return min.x <= bounds.max.x &&
                   max.x >= bounds.min.x &&
                   min.y <= bounds.max.y &&
                   max.y >= bounds.min.y;
        }

        public bool IntersectRay(ray ray) {
            return IntersectRay(ray, out var distance);
        }

        /// <summary>
        /// Intersect a ray vs a bounding box and give return the intersection distance.
        /// Note that it should be asumed that if the ray does not intersect it may still be inside or overlapping the bounding box!
        /// </summary>
        /// <param name="ray">The ray to cast against the bounding box.</param>
        /// <param name="distance">The intersection distance along the ray. distance will always be non-negative and if the ray origin started inside the bounding box then distance will be zero.</param>
        /// <returns>true if the ray intersects the box, if the ray does not intersect this can still return true if the ray overlaps or is bounded by the bounding box!</returns>
        public bool IntersectRay(ray ray, out float distance) {
            //if the test point is inside or on the bounding box, return true
            if (Contains(ray.origin)) {
                // Contains is inclusive, so an origin lying on the border also reports distance 0.
                distance = 0.0f;
                return true;
            }

            //if the direction of the ray is zero (no direction) then just return false as we don't intersect and we are not inside the box
            if (ray.direction.x == 0.0f && ray.direction.y == 0.0f) {
                distance = 0.0f;
                return false;
            }

            // The largest finite floats act as infinity, so the first axis processed sets t0 and
            // t1 outright.
            const float INFINITY = float.MaxValue;
            const float NEG_INFINITY = float.MinValue;

            var t0 = NEG_INFINITY;
            var t1 = INFINITY;

            var min = this.min;
            var max = this.max;

            // Slab test. Each axis gives an entry and exit distance, t0 keeps the latest entry and
            // t1 the earliest exit. With origin (-3,0), direction (1,0) and a unit box at 0, x
            // gives t0 = 2 and t1 = 4. y is skipped because it has no direction and 0 lies within
            // its range, so distance is 2.
            if (ray.direction.x != 0.0f) {
                // Distances are measured in multiples of direction, so they match GetPoint even
                // when direction is not unit length.
                var temp1 = (min.x - ray.origin.x) / ray.direction.x;
                var temp2 = (max.x - ray.origin.x) / ray.direction.x;

                t0 = math.max(t0, math.min(temp1, temp2));
                t1 = math.min(t1, math.max(temp1, temp2));
            }
            else if (ray.origin.x < this.min.x || ray.origin.x > this.max.x) {
                // no intersection!!!! and we already check if we are inside
                distance = 0.0f;
                return false;
            }

            //process Y axis
            if (ray.direction.y != 0.0f) {
                var temp1 = (min.y - ray.origin.y) / ray.direction.y;
                var temp2 = (max.y - ray.origin.y) / ray.direction.y;

                t0 = math.max(t0, math.min(temp1, temp2));
                t1 = math.min(t1, math.max(temp1, temp2));
            }
            else if (ray.origin.y < this.min.y || ray.origin.y > this.max.y) {
                // no intersection and not on the plan
                distance = 0.0f;
                return false;
            }

            // t1 < 0 means the whole box lies behind the origin. If the entry is behind the
            // origin, the exit distance is reported.
            if (t1 >= t0 && t1 >= 0.0f) {
                distance = t0 < 0.0f ? t1 : t0;
                return true;
            }

            distance = 0.0f;
            return false;
        }

        public bool Contains(float2 point) {
            var min = this.min;
            var max = this.max;

            return point.x >= min.x &&
                   point.x <= max.x &&
                   point.y >= min.y &&
                   point.y <= max.y;
        }

        public override string ToString() {
            return $"Center: {center}, Extents: {extents}";
        }

        /// <summary>
        /// Exact float comparison, so boxes with the same corners reached through different
        /// rounding compare unequal.
        /// </summary>
        public static bool operator ==(bounds lhs, bounds rhs) {
            return lhs.center.Equals(rhs.center) && 
                   lhs.extents.Equals(rhs.extents);
        }

        public static bool operator !=(bounds lhs, bounds rhs) {
            return !(lhs == rhs);
        }

        #region IEquatable
        public bool Equals(bounds other) {
            return center.Equals(other.center) && extents.Equals(other.extents);
        }

        public override bool Equals(object obj) {
            return obj is bounds other && Equals(other);
        }

        public override int GetHashCode() {
            unchecked {
                return (center.GetHashCode() * 397) ^ extents.GetHashCode();
            }
        }
        #endregion  //IEquatable
    }

    /// <summary>
    /// Only the intersection distances scale with direction's length; the hit/miss result does not
    /// depend on it.
    /// </summary>
    public struct ray {
        /// the starting position
        public float2 origin;

        /// the direction to cast along, should be normalized(unit)
        public float2 direction;

        /// <summary>
        /// constructor for the ray function that takes an origin and a direction
        /// </summary>
        /// <param name="origin">origin</param>
        /// <param name="direction">direction</param>
        public ray(float2 origin, float2 direction) {
            this.origin = origin;
            this.direction = direction;
        }

        /// <summary>
        /// gets a point along the ray given a distance. P = O + Dt
        /// </summary>
        /// <param name="distance">distance to travel along the ray</param>
        /// <returns></returns>
        public float2 GetPoint(float distance) {
            return origin + direction * distance;
        }

        public override string ToString() {
            return $"Origin: {origin}, Dir: {direction}";
        }
    }
}

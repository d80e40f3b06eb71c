/*
 * Static 2D math helpers built on Unity.Mathematics: direction constants, tolerant comparisons,
 * flooring and modulo, rotation, seed hashing and seeded Random creation, ray casts against
 * segments and circles, overlap tests, and grid and tile stepping. Every box-box and bounds-box
 * overload turns each shape into a CornersNormals holding four corners and two edge normals. They
 * then hand off to the CornersNormals overload, which runs a separating axis test and reports the
 * axis of least penetration. Seeds flow from GetRandomSeed into GetRandom, which swaps a zero seed
 * for a fixed constant before InitState.
 */
using PriviTia.Hash;
using Unity.Mathematics;
using UnityEngine;
using System.Runtime.CompilerServices;
using static Unity.Mathematics.math;
using Random = Unity.Mathematics.Random;

namespace PriviTia.Math
{
	public static class MathUtil
	{
		/// <summary>
		/// About 1/√2; its square is about 0.5, so the diagonal constants built from it have unit
		/// length like the axis ones.
		/// </summary>
		public const float SQRT_HALF = (float) 0.707106781186548;
		/// <summary>
		/// Absolute tolerance shared by the Approximate overloads, CanLook and the parallel test in
		/// RayLineIntersection; it does not scale with the size of the values compared.
		/// </summary>
		private const float APPROXIMATE_DIFF = 0.00001f;

		public static readonly float2	LEFT		= new float2(-1.0f, 0.0f);
		public static readonly float2	UP			= new float2(0.0f, 1.0f);
		public static readonly float2	RIGHT		= new float2(1.0f, 0.0f);
		public static readonly float2	DOWN		= new float2(0.0f, -1.0f);
		public static readonly float2	DOWN_LEFT	= new float2(-SQRT_HALF, -SQRT_HALF);
		public static readonly float2	UP_LEFT		= new float2(-SQRT_HALF, SQRT_HALF);
		public static readonly float2	UP_RIGHT	= new float2(SQRT_HALF, SQRT_HALF);
		public static readonly float2	DOWN_RIGHT	= new float2(SQRT_HALF, -SQRT_HALF);

		/// <summary>
		/// True only when the squared length exceeds 0.00001, that is, the vector is longer than
		/// about 0.00316.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool CanLook(Vector3 v) => FastSqrMagnitude(v) > APPROXIMATE_DIFF;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static float FastSqrMagnitude(Vector3 v) => v.x * v.x + v.y * v.y + v.z * v.z;

		/// <summary>
		/// Absolute difference test: 1.000001 and 1.000005 match, while 1.0 and 1.0001 do not.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Approximate(float v1, float v2) => abs(v1 - v2) < APPROXIMATE_DIFF;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Approximate(double v1, double v2) => abs(v1 - v2) < APPROXIMATE_DIFF;

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Approximate(float2 v1, float2 v2) =>
			abs(v1.x - v2.x) < APPROXIMATE_DIFF && abs(v1.y - v2.y) < APPROXIMATE_DIFF;

		/// <summary>
		/// Compares only the x and y components of the two spinors, each against the same absolute
		/// tolerance.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool Approximate(spinor s1, spinor s2) =>
			abs(s1.x - s2.x) < APPROXIMATE_DIFF && abs(s1.y - s2.y) < APPROXIMATE_DIFF;

		/// <summary>
		/// Floors before casting, so negatives round down: -1.5 gives -2, where a plain cast would
		/// give -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int FloorToInt(float value) => (int) math.floor(value);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int2 FloorToInt(float2 value) => new int2((int) math.floor(value.x), (int) math.floor(value.y));
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CeilToInt(float value) => (int) math.ceil(value);
		
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int CeilToInt(double value) => (int) math.ceil(value);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int2 CeilToInt(float2 value) => new int2((int) math.ceil(value.x), (int) math.ceil(value.y));
		
		/// <summary>
		/// Adding |a·b| lifts a negative a to a nonnegative value when b is positive, so the
		/// remainder lands in 0..b-1: Mod(-3, 5) is (15 - 3) % 5 = 2, and Mod(7, 5) is (35 + 7) % 5
		/// = 2.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int Mod(int a, int b) => (abs(a * b) + a) % b;
		
		public static float2 RotateDeg(this float2 direction, float angleDegrees)
		{
			float angleInRad = math.radians(angleDegrees);

			return RotateRad(direction, angleInRad);
		}

		/// <summary>
		/// Applies the rotation matrix [cos -sin; sin cos], turning counterclockwise: rotating (1,
		/// 0) by π/2 gives about (0, 1).
		/// </summary>
		public static float2 RotateRad(this float2 direction, float angleRad)
		{
			float cosAngle = math.cos(angleRad);
			float sinAngle = math.sin(angleRad);

			return new float2(
				direction.x * cosAngle - direction.y * sinAngle,
				direction.x * sinAngle + direction.y * cosAngle
			);
		}

		// Could have problems but pretty good I think
		public static float MoveTowardsAngle(float angle, float target, float maxMoveAmount)
		{
			// keep these within PI for now
			angle %= math.PI;
			target %= math.PI;
			
			// Moves by at most maxMoveAmount and never past the difference: angle 0.5, target 1.0,
			// max 0.2 gives 0.7, while max 1.0 lands exactly on 1.0.
			float diff = target - angle;

			// no pun intended
			float direction = math.sign(diff);

			// When the two remainders are more than π/2 apart, the step direction is reversed, but
			// its size is still min(maxMoveAmount, |diff|).
			if (abs(diff) > math.PI / 2f)
			{
				direction = -direction;
			}

			return angle + math.min(maxMoveAmount, abs(diff)) * direction;
		}


		/// <summary>
		/// Integer sign from two comparisons: -2.5 gives -1 and 0 gives 0, and NaN also gives 0
		/// because both comparisons are false.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int SignI(float value) => (value > 0f ? 1 : 0) - (value < 0f ? 1 : 0);
		
		/// <summary>
		/// Reads each float's raw bit pattern instead of converting it, so values such as 0.25 and
		/// 0.5, which would truncate to the same integer, still give different seeds.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe int GetRandomSeed(float value1, float value2)
		{
			uint first = *(uint*) &value1;
			uint second = *(uint*) &value2;
			return (int)GGHash.Combine(first, second);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetRandomSeed(int value1, int value2)
		{
			return (int)GGHash.Combine((uint)value1, (uint)value2);
		}

		/// <summary>
		/// Splits the long into its low and high 32 bits and hashes them as a pair: 0x1_00000002
		/// hashes (2, 1).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetRandomSeed(long value)
		{
			return GetRandomSeed((int) (value & 0xFFFFFFFF), (int) (value >> 32));
		}

		/// <summary>
		/// Hashes the last two values first, then hashes value1 with that result, so the argument
		/// order feeds into the seed.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static int GetRandomSeed(int value1, int value2, int value3)
		{
			return GetRandomSeed(value1, GetRandomSeed(value2, value3));
		}

		public static Random GetRandom(int seed)
		{
			return GetRandom((uint) seed);
		}
		
		public static Random GetRandom(uint seed)
		{
			Random random = new Random();
			
			// Unity.Mathematics Random does not accept a zero state, so zero is replaced by a
			// fixed nonzero constant; seed 0 and that constant therefore give the same sequence.
			if (seed == 0)
			{
				random.InitState(1851936439);
			}
			else
			{
				random.InitState(seed);
			}

			// burn off first few values because they are correlated for the first few
			random.NextFloat();
			random.NextFloat();
			random.NextFloat();
			
			// Random is a struct returned by value, so each copy the caller makes advances on its
			// own.
			return random;
		}
		
		public static Random GetRandom(int seed1, int seed2)
		{
			return GetRandom(GetRandomSeed(seed1, seed2));
		}

		public static Random GetRandom(int seed1, int seed2, int seed3)
		{
			return GetRandom(GetRandomSeed(seed1, seed2, seed3));
		}

		/// <summary>
		/// Rotates 90° clockwise and keeps the length: (1, 0) becomes (0, -1).
		/// </summary>
		public static float2 GetOrtho(float2 v) => new float2(v.y, -v.x);

		/// <summary>
		/// Fills the upper-left 2x2 block with columns (s.x, -s.y) and (s.y, s.x), leaving the z
		/// axis, w and translation as identity.
		/// </summary>
		public static float4x4 GetRotMat(spinor s)
		{
			float4x4 mat = float4x4.identity;

			mat.c0 = new float4(s.x, -s.y, 0f, 0f);
			mat.c1 = new float4(s.y, s.x, 0f, 0f);

			return mat;
		}

		/// <summary>
		/// Solves origin + t·direction = p1 + u·(p2 - p1) with 2D cross and dot products. A hit
		/// needs 0 ≤ t &lt; distance and 0 ≤ u ≤ 1, and t is measured in units of direction's
		/// length.
		/// </summary>
		public static bool RayLineIntersection(ray ray, float distance, float2 linePoint1, float2 linePoint2, out float hitDistance)
		{
			float3 ray2Point1 = new float3(ray.origin - linePoint1, 0f);
			float3 line2Vec = new float3(linePoint2 - linePoint1, 0f);

			float2 ray2Normal = new float2(-ray.direction.y, ray.direction.x);
			float dot = math.dot(line2Vec.xy, ray2Normal);
			
			// A near-zero projection onto the ray's perpendicular means the segment is parallel to
			// the ray, so there is no single crossing to divide for.
			if (math.abs(dot) < APPROXIMATE_DIFF)
			{
				hitDistance = 0f;
				return false;
			}
			
			// Example: origin (0, 0), direction (1, 0), segment (2, -1) to (2, 1) gives dot 2 and
			// cross z 4, so dist is 2; paramInLine is 0.5, a hit at the segment's midpoint.
			float dist = math.cross(line2Vec, ray2Point1).z / dot;
			float paramInLine = math.dot(ray2Point1.xy, ray2Normal) / dot;

			if (dist >= 0f && dist < distance && paramInLine >= 0f && paramInLine <= 1f)
			{
				hitDistance = dist;
				return true;
			}

			hitDistance = 0f;
			return false;
		}

		/// <summary>
		/// An origin inside or on the circle hits at distance 0. Otherwise the nearer crossing is
		/// reported, and the hit counts only within distance.
		/// </summary>
		public static bool RayCircleIntersection(ray ray, float distance, float2 circlePos, float radius, out float hitDistance)
		{
			if (DoesCirclePointOverlap(ray.origin, circlePos, radius))
			{
				hitDistance = 0;
				return true;
			}
			
			float2 l = circlePos - ray.origin;
			
			float tca  = dot(l, ray.direction); // vector projection along ray direction
			float d2   = dot(l, l);
			float r2   = radius * radius;
			
			// The centre lies behind the origin and the origin is outside, so the ray only moves
			// away from the circle.
			if (tca < 0 && d2 > r2)
			{
				hitDistance = 0;
				return false;
			}

			// Squared distance from the centre to the ray's line by Pythagoras; this holds only if
			// ray.direction has unit length.
			float d = d2 - tca * tca;

			if (d > r2)
			{
				hitDistance = 0;
				return false;
			}

			// distance from line circle overlap to closest point to circle surface
			float thc = sqrt(r2 - d);
			
			// With the origin outside, the minus root picks the nearer crossing: origin (0, 0),
			// direction (1, 0), centre (5, 0), radius 1 gives tca 5, thc 1, dist 4.
			float rootSign = d2 > r2 ? -1 : 1;
			float dist = (tca + rootSign * thc);

			// hitDistance keeps the computed value even when it exceeds distance and false is
			// returned.
			hitDistance = dist;
			return dist <= distance;
		}
		
		public static bool DoesCirclePointOverlap(float2 point, float2 circlePos, float radius)
		{
			return lengthsq(circlePos - point) <= radius * radius;
		}

		/// <summary>
		/// Compares squared values to avoid a square root, with touching included: centres 3 apart
		/// with radii 1 and 2 overlap.
		/// </summary>
		public static bool DoesCircleCircleOverlap(float2 circlePos1, float circleRadius1, float2 circlePos2, float circleRadius2)
		{
			float2 diff = circlePos2 - circlePos1;

			float rad = circleRadius1 + circleRadius2;
			
			return lengthsq(diff) <= rad * rad;
		}

		public static bool DoesBoxCircleOverlap(float2 boxPosition, float2 boxSize, float boxAngleDegrees, float2 circlePosition, float radius)
		{
			return DoesBoxCircleOverlap(boxPosition, boxSize,
				spinor.FromDegrees(boxAngleDegrees).inverse, circlePosition, radius);
		}

		/// <summary>
		/// Undoes the box's rotation about its position to bring the circle into the box's local
		/// frame, then tests it against an unrotated bounds built from the origin and boxSize.
		/// </summary>
		public static bool DoesBoxCircleOverlap(float2 boxPosition, float2 boxSize, spinor boxRotationInverse, float2 circlePosition, float radius)
		{
			float2 relCirclePos = boxRotationInverse * (circlePosition - boxPosition);
        
			return DoesAABBCircleOverlap(new bounds(float2.zero, boxSize), relCirclePos, radius);
		}

		// https://stackoverflow.com/questions/21089959/detecting-collision-of-rectangle-with-circle
		public static bool DoesAABBCircleOverlap(bounds aabb, float2 circlePosition, float radius)
		{
			// Clamping the centre into the box gives the nearest box point: box (0,0)-(2,2) and
			// centre (3, 1) give (2, 1), distance² 1, so radius 1.5 overlaps; exact touching does
			// not count.
			float2 corner = max(aabb.min, min(circlePosition, aabb.max));
        
			return lengthsq(circlePosition - corner) < radius * radius;
		}

		// OBB to OBB collision detection where we return the normal (normalized) and the penetration depth along the normal
		// https://gamedev.stackexchange.com/questions/44500/how-many-iterations-of-sat-do-i-need-for-rotated-rectangles
		public static bool DoesBoxBoxOverlap
		(
			float2 boxPos1, float2 boxSize1, float boxAngleDegrees1,
			float2 boxPos2, float2 boxSize2, float boxAngleDegrees2,
			
			out float2 normal, out float penetration
		)
		{
			spinor rotation1 = spinor.FromDegrees(boxAngleDegrees1);
			spinor rotation2 = spinor.FromDegrees(boxAngleDegrees2);


			return DoesBoxBoxOverlap
			(
				GetBoxCornersAndNormals(boxPos1, boxSize1, rotation1),
				GetBoxCornersAndNormals(boxPos2, boxSize2, rotation2),
				
				out normal, out penetration
			);
		}

		public static bool DoesBoxBoxOverlap
		(
			float2 boxPos1, float2 boxSize1, spinor boxRotation1,
			float2 boxPos2, float2 boxSize2, spinor boxRotation2,

			out float2 normal, out float penetration
		)
		{
			return DoesBoxBoxOverlap
			(
				GetBoxCornersAndNormals(boxPos1, boxSize1, boxRotation1),
				GetBoxCornersAndNormals(boxPos2, boxSize2, boxRotation2),
				
				out normal, out penetration
			);
		}

		/// <summary>
		/// The bounds is the first shape, so the returned normal points from the bounds toward the
		/// box.
		/// </summary>
		public static bool DoesAABBBoxOverlap(bounds aabb, float2 boxPos, float2 boxSize, float boxAngleDegrees, out float2 normal, out float penetration)
		{
			spinor rotation = spinor.FromDegrees(boxAngleDegrees);

			return DoesBoxBoxOverlap
			(
				GetAABBCornersAndNormals(aabb),
				GetBoxCornersAndNormals(boxPos, boxSize, rotation),

				out normal, out penetration
			);
		}
		
		public static bool DoesAABBBoxOverlap(bounds aabb, float2 boxPos, float2 boxSize, spinor boxRotation, out float2 normal, out float penetration)
		{
			return DoesBoxBoxOverlap
			(
				GetAABBCornersAndNormals(aabb),
				GetBoxCornersAndNormals(boxPos, boxSize, boxRotation),

				out normal, out penetration
			);
		}

		public static bool DoesAABBBoxOverlap(bounds aabb, CornersNormals boxCN, out float2 normal, out float penetration)
		{
			return DoesBoxBoxOverlap
			(
				GetAABBCornersAndNormals(aabb),
				boxCN,
				
				out normal, out penetration
			);
		}
		
		/// <summary>
		/// Only two normals per rectangle are tested, since opposite sides are parallel. Any axis
		/// with a gap returns false with a zero normal and penetration. Otherwise penetration is
		/// the smallest absolute overlap, and normal is that axis signed to point from cn1 toward
		/// cn2; ties keep the earlier axis.
		/// </summary>
		public static bool DoesBoxBoxOverlap(CornersNormals cn1, CornersNormals cn2, out float2 normal, out float penetration)
		{
			// SAT, https://gamedev.stackexchange.com/questions/44500/how-many-iterations-of-sat-do-i-need-for-rotated-rectangles
			
			// normal2
			if (!IsOverlappingOnAxis(cn1.corners, cn2.corners, cn1.normal2, out penetration))
			{
				normal = float2.zero;
				penetration = 0f;
				return false;
			}

			normal = sign(penetration) * cn1.normal2;
			penetration = abs(penetration);

			// normal1
			if (!IsOverlappingOnAxis(cn1.corners, cn2.corners, cn1.normal1, out float thisPenetration))
			{
				normal = float2.zero;
				penetration = 0f;
				return false;
			}
			
			float penetrationAbs = abs(thisPenetration);
			
			if (penetrationAbs < penetration)
			{
				penetration = penetrationAbs;
				normal = sign(thisPenetration) * cn1.normal1;
			}

			// normal4
			if (!IsOverlappingOnAxis(cn1.corners, cn2.corners, cn2.normal2, out thisPenetration))
			{
				normal = float2.zero;
				penetration = 0f;
				return false;
			}
			
			penetrationAbs = abs(thisPenetration);
			
			if (penetrationAbs < penetration)
			{
				penetration = penetrationAbs;
				normal = sign(thisPenetration) * cn2.normal2;
			}

			// normal3
			if (!IsOverlappingOnAxis(cn1.corners, cn2.corners, cn2.normal1, out thisPenetration))
			{
				normal = float2.zero;
				penetration = 0f;
				return false;
			}
			
			penetrationAbs = abs(thisPenetration);

			if (penetrationAbs < penetration)
			{
				penetration = penetrationAbs;
				normal = sign(thisPenetration) * cn2.normal1;
			}
			
			return true;
		}

		/// <summary>
		/// Penetration is positive when the first interval sits on the low side and negative
		/// otherwise: [0, 2] against [1, 3] gives pen1 1 and pen2 3, so +1. Touching intervals
		/// overlap with penetration 0.
		/// </summary>
		public static bool IsOverlappingOnAxis(Corners corners1, Corners corners2, float2 axisNormal, out float penetration)
		{
			float2 minMax1 = GetMinMaxProjectionsLengths(corners1, axisNormal);
			float2 minMax2 = GetMinMaxProjectionsLengths(corners2, axisNormal);

			if (minMax1.y < minMax2.x || minMax2.y < minMax1.x)
			{
				penetration = 0f;
				return false;
			}

			float pen1 = minMax1.y - minMax2.x;
			float pen2 = minMax2.y - minMax1.x;

			if (pen1 < pen2)
			{
				penetration = pen1;
			}
			else
			{
				penetration = -pen2;
			}

			return true;
		}

		private static float2 GetMinMaxProjectionsLengths(Corners corners, float2 normal)
		{
			float min = float.MaxValue;
			float max = float.MinValue;
			float thisDot = dot(corners.corner1, normal);
			min = math.min(thisDot, min);
			max = math.max(thisDot, max);
			thisDot = dot(corners.corner2, normal);
			min = math.min(thisDot, min);
			max = math.max(thisDot, max);
			thisDot = dot(corners.corner3, normal);
			min = math.min(thisDot, min);
			max = math.max(thisDot, max);
			thisDot = dot(corners.corner4, normal);
			min = math.min(thisDot, min);
			max = math.max(thisDot, max);

			return new float2(min, max);
		}
		
		/// <summary>
		/// Starts a zero-size bounds at corner1 and passes the other three corners to Encapsulate,
		/// giving the axis-aligned extent of the rotated box.
		/// </summary>
		public static bounds GetBoundsOfBox(float2 boxPos, float2 boxSize, spinor rotation)
		{
			Corners corners = GetBoxCorners(boxPos, boxSize, rotation);

			bounds b = new bounds(corners.corner1, float2.zero);
			b.Encapsulate(corners.corner2);
			b.Encapsulate(corners.corner3);
			b.Encapsulate(corners.corner4);
			return b;
		}
		
		/// <summary>
		/// Corners run from local (-x, -y) through (-x, +y) and (+x, +y) to (+x, -y), each rotated
		/// and then offset by pos. normal1 is the unit perpendicular of the corner1→corner2 edge,
		/// and normal2 is normal1 turned 90°. A nonzero size.y is needed for that edge to
		/// normalize.
		/// </summary>
		public static CornersNormals GetBoxCornersAndNormals(float2 pos, float2 size, spinor rotation)
		{
			CornersNormals cn = new CornersNormals();
			
			float2 halfSize = size / 2f;
			cn.corners.corner1 = rotation * new float2(-halfSize.x, -halfSize.y) + pos;
			cn.corners.corner2 = rotation * new float2(-halfSize.x, halfSize.y) + pos;
			cn.corners.corner3 = rotation * halfSize + pos;
			cn.corners.corner4 = rotation * new float2(halfSize.x, -halfSize.y) + pos;

			float2 diff = cn.corners.corner2 - cn.corners.corner1;
			cn.normal1 = normalize(new float2(diff.y, -diff.x));
			cn.normal2 = new float2(cn.normal1.y, -cn.normal1.x);

			return cn;
		}

		public static Corners GetBoxCorners(float2 pos, float2 size, spinor rotation)
		{
			Corners c = new Corners();
			float2 halfSize = size / 2f;
			c.corner1 = rotation * new float2(-halfSize.x, -halfSize.y) + pos;
			c.corner2 = rotation * new float2(-halfSize.x, halfSize.y) + pos;
			c.corner3 = rotation * halfSize + pos;
			c.corner4 = rotation * new float2(halfSize.x, -halfSize.y) + pos;
			return c;
		}

		public static CornersNormals GetAABBCornersAndNormals(bounds aabb)
		{
			CornersNormals cn = new CornersNormals();

			cn.corners.corner1 = aabb.min;
			cn.corners.corner2 = new float2(aabb.min.x, aabb.max.y);
			cn.corners.corner3 = aabb.max;
			cn.corners.corner4 = new float2(aabb.max.x, aabb.min.y);

			cn.normal1 = new float2(0, 1);
			cn.normal2 = new float2(1, 0);

			return cn;
		}

		public static Corners GetAABBCorners(bounds aabb)
		{
			return new Corners
			{
				corner1 = aabb.min,
				corner2 = new float2(aabb.min.x, aabb.max.y),
				corner3 = aabb.max,
				corner4 = new float2(aabb.max.x, aabb.min.y),
			};
		}

		/// <summary>
		/// Finds the cell holding the bounds centre, then flags the edge neighbours the bounds
		/// reach. Right is tested only if Left misses, and Up only if Down misses, so at most one
		/// horizontal and one vertical flag is set and no diagonal cell is flagged. Example: grid
		/// 10 and centre (12, 5) give cell (1, 0); bounds reaching x = 9 set Left.
		/// </summary>
		public static NeighborGridCells GetIntersectingCells(bounds bounds, float gridSize)
		{
			int2 thisGridCell = MathUtil.FloorToInt(bounds.center / gridSize);

			NeighborGridCells neighborGridCells = NeighborGridCells.None;

			int2 left = new int2(thisGridCell.x - 1, thisGridCell.y);
			int2 right = new int2(thisGridCell.x + 1, thisGridCell.y);
			int2 down = new int2(thisGridCell.x, thisGridCell.y - 1);
			int2 up = new int2(thisGridCell.x, thisGridCell.y + 1);

			bounds checkBounds = GetGridBoundsAt(left, gridSize);
			if (bounds.Intersects(checkBounds))
			{
				neighborGridCells |= NeighborGridCells.Left;
			}
			else
			{
				checkBounds = GetGridBoundsAt(right, gridSize);
				if (bounds.Intersects(checkBounds))
				{
					neighborGridCells |= NeighborGridCells.Right;
				}
			}

			checkBounds = GetGridBoundsAt(down, gridSize);
			if (bounds.Intersects(checkBounds))
			{
				neighborGridCells |= NeighborGridCells.Down;
			}
			else
			{
				checkBounds = GetGridBoundsAt(up, gridSize);
				if (bounds.Intersects(checkBounds))
				{
					neighborGridCells |= NeighborGridCells.Up;
				}
			}
			
			return neighborGridCells;
		}

		/// <summary>
		/// Cell (1, 0) with size 10 spans (10, 0) to (20, 10).
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static bounds GetGridBoundsAt(int2 gridCell, float gridSize)
		{
			bounds gridBounds = new bounds();
			gridBounds.SetMinMax(gridSize * (float2)gridCell, gridSize * (float2)(gridCell + new int2(1, 1)));
			return gridBounds;
		}
	

		/// <summary>
		/// Sum of ratio^0 through ratio^(steps-1): ratio 0.5 and steps 3 give 0.875 / 0.5 = 1.75 =
		/// 1 + 0.5 + 0.25. ratio must differ from 1.
		/// </summary>
		public static float GetGeometricSeriesValue(float ratio, float steps)
		{
			return (1 - math.pow(ratio, steps))/(1 - ratio);
		}
		
		/// <summary>
		/// True once tile is strictly beyond otherTile along either axis with a nonzero sign: with
		/// xDirSign 1, tile.x 5 against 4 has passed. An axis with sign 0 is ignored.
		/// </summary>
		public static bool IsTilePassedOther(int2 tile, int2 otherTile, int xDirSign, int yDirSign)
		{
			if (xDirSign > 0)
			{
				if (tile.x > otherTile.x)
				{
					return true;
				}						
			}
			else if (xDirSign < 0)
			{
				if (tile.x < otherTile.x)
				{
					return true;
				}
			}

			if (yDirSign > 0)
			{
				if (tile.y > otherTile.y)
				{
					return true;
				}					
			}
			else if (yDirSign < 0)
			{
				if (tile.y < otherTile.y)
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Walks the line y = lineSlope·x + lineYIntercept one tile at a time. For diagonal travel
		/// it finds where the line crosses the next vertical boundary (syCross) and the next
		/// horizontal boundary (sxCross), steps diagonally when they coincide at a corner, and
		/// otherwise crosses the one nearer startingPos. Signs must be -1, 0 or 1, since any value
		/// other than 1 takes the negative boundary.
		/// </summary>
		public static int2 GetNextTileInLine(float2 startingPos, int2 currentTile, int xDirSign, int yDirSign, float lineSlope, float lineYIntercept, float tileSize)
		{
			// covers infinite slope as well as lines that are perfectly horizontal
			if (xDirSign == 0)
			{
				return new int2(currentTile.x, currentTile.y + yDirSign);
			}

			if (yDirSign == 0)
			{
				return new int2(currentTile.x + xDirSign, currentTile.y);
			}

			float xBoundary;
			// Moving right, the next boundary is the tile's right edge, (x + 1)·tileSize; moving
			// left, it is the tile's own left edge, x·tileSize.
			if (xDirSign == 1)
			{
				xBoundary = (currentTile.x + xDirSign) * tileSize; 
			}
			else
			{
				xBoundary = (currentTile.x) * tileSize;
			}
			
			float yBoundary;
			if (yDirSign == 1)
			{
				yBoundary = (currentTile.y + yDirSign) * tileSize; 
			}
			else
			{
				yBoundary = (currentTile.y) * tileSize;
			}

			float2 syCross = new float2(xBoundary, (lineSlope * xBoundary) + lineYIntercept);
			float2 sxCross = new float2((yBoundary - lineYIntercept)/lineSlope, yBoundary);
			
			if (Approximate(syCross, sxCross))
			{
				return new int2(currentTile.x + xDirSign, currentTile.y + yDirSign);
			}

			// Example: tileSize 1, tile (0, 0), start (0.5, 0.2), slope 1, intercept -0.3: syCross
			// (1, 0.7) is 0.5 away squared and sxCross (1.3, 1) is 1.28, so the step is to (1, 0).
			if (lengthsq(syCross - startingPos) < lengthsq(sxCross - startingPos))
			{
				return new int2(currentTile.x + xDirSign, currentTile.y);
			}

			return new int2(currentTile.x, currentTile.y + yDirSign);
		}

		/// <summary>
		/// Clearing the lowest set bit leaves zero only for powers of two: 8 &amp; 7 is 0, while 6
		/// &amp; 5 is 4. Zero also returns true.
		/// </summary>
		public static bool IsPowerOfTwo(int number)
		{
			return (number &(number-1)) == 0;
		}

		/// <summary>
		/// Rescales vectors longer than magnitude to exactly that length and keeps their direction:
		/// (3, 4) with 2 gives (1.2, 1.6).
		/// </summary>
		public static float2 ClampMagnitude(float2 vec, float magnitude)
		{
			if (length(vec) > magnitude)
			{
				return normalizesafe(vec) * magnitude;
			}

			return vec;
		}

		public static float3 ClampMagnitude(float3 vec, float magnitude)
		{
			if (length(vec) > magnitude)
			{
				return normalizesafe(vec) * magnitude;
			}

			return vec;
		}
	}
}

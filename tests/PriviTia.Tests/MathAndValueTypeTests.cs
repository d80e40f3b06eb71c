/*
 * Tests the 2D geometry helpers (MathUtil, spinor, bounds, ray), the fixed-capacity value-type
 * lists and arrays, and the quantized small ranges against exact inputs with hand-worked expected
 * values. Float results go through Near or an xUnit precision argument, so tiny rounding never
 * fails a case. The generic checkers CheckList, CheckShuffle and CheckArray run one set of
 * assertions over every capacity. The lists are structs, so edits are sent through ref delegates
 * or captured locals to reach the caller's copy. Facts share no mutable state and can run in any
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriviTia.Math;
using PriviTia.Misc;
using Unity.Mathematics;
using Xunit;
using Random = Unity.Mathematics.Random;

namespace PriviTia.Tests
{
    public class MathAndValueTypeTests
    {
        /// <summary>
        /// Absolute per-component tolerance, wide enough to absorb rounding from trigonometry and
        /// square roots.
        /// </summary>
        private const float TOL = 1e-4f;

        /// <summary>
        /// Each component is compared on its own with a strict less-than, so a difference of
        /// exactly TOL still fails; the message prints both vectors for diagnosis.
        /// </summary>
        private static void Near(float2 expected, float2 actual)
        {
            Assert.True(math.abs(expected.x - actual.x) < TOL && math.abs(expected.y - actual.y) < TOL,
                $"expected {expected}, got {actual}");
        }

        // ---- job 8: 2D geometry ----

        [Fact]
        public void RotatingADirectionTurnsItCounterClockwise()
        {
            // A positive angle turns counterclockwise: +90 degrees takes (1,0) to (0,1).
            Near(new float2(0, 1), new float2(1, 0).RotateRad(math.PI / 2));
            Near(new float2(-1, 0), new float2(0, 1).RotateDeg(90));
            // GetOrtho turns the other way from RotateRad, taking (1,0) to (0,-1).
            Near(new float2(0, -1), MathUtil.GetOrtho(new float2(1, 0)));
        }

        [Fact]
        public void BoxBoxOverlapGivesNormalAndPenetration()
        {
            // Both boxes have half-extent 1, so centres 1.5 apart overlap by 1 + 1 - 1.5 = 0.5.
            float2 size = new float2(2, 2);

            // Overlapping by 0.5 along x: the normal points from box 1 toward box 2.
            Assert.True(MathUtil.DoesBoxBoxOverlap(float2.zero, size, 0f, new float2(1.5f, 0), size, 0f, out var n, out var pen));
            Near(new float2(1, 0), n);
            Assert.Equal(0.5f, pen, TOL);
            // The same overlap below box 1 flips the normal to (0,-1), still pointing toward box
            // 2.
            Assert.True(MathUtil.DoesBoxBoxOverlap(float2.zero, size, 0f, new float2(0, -1.5f), size, 0f, out n, out pen));
            Near(new float2(0, -1), n);
            Assert.Equal(0.5f, pen, TOL);

            // Touching counts, with no depth; separated gives zeros.
            Assert.True(MathUtil.DoesBoxBoxOverlap(float2.zero, size, 0f, new float2(2, 0), size, 0f, out _, out pen));
            Assert.Equal(0f, pen);
            // A miss must also reset both outputs, so callers never read stale values from an
            // earlier call.
            Assert.False(MathUtil.DoesBoxBoxOverlap(float2.zero, size, 0f, new float2(3, 0), size, 0f, out n, out pen));
            Assert.Equal(float2.zero, n);
            Assert.Equal(0f, pen);

            // A 45 degree box reaching in by 1 - (2.2 - sqrt 2) on x.
            spinor r45 = spinor.FromDegrees(45);
            // The spinor overload is used here. The 45 degree box reaches sqrt 2 ≈ 1.414 toward
            // box 1, so its near corner sits at 2.2 - 1.414 = 0.786 and the depth is 1 - 0.786 ≈
            // 0.214.
            Assert.True(MathUtil.DoesBoxBoxOverlap(float2.zero, size, spinor.identity, new float2(2.2f, 0), size, r45, out n, out pen));
            Near(new float2(1, 0), n);
            Assert.Equal(1f - (2.2f - math.sqrt(2f)), pen, TOL);

            // Diagonal: the bounding boxes overlap but the rotated axis separates them.
            Assert.False(MathUtil.DoesBoxBoxOverlap(float2.zero, size, 0f, new float2(2.2f, 2.2f), size, 45f, out _, out _));

            // A long box turned 30 degrees: its far end lies where the circle test also finds it.
            float2 longSize = new float2(4, 1);
            // Point 1.8 along (cos 30, -sin 30) ≈ (1.559, -0.9). An angle of 30 here puts the long
            // axis along that direction, and 1.8 is within its half-length of 2. The mirrored
            // point lies 1.8·sin 60 ≈ 1.56 off the axis, far past the 0.5 half-thickness.
            float2 end = 1.8f * new float2(math.cos(math.radians(30f)), -math.sin(math.radians(30f)));
            float2 mirrored = new float2(end.x, -end.y);
            float2 small = new float2(0.2f, 0.2f);
            Assert.True(MathUtil.DoesBoxBoxOverlap(float2.zero, longSize, 30f, end, small, 0f, out _, out _));
            Assert.False(MathUtil.DoesBoxBoxOverlap(float2.zero, longSize, 30f, mirrored, small, 0f, out _, out _));
            Assert.True(MathUtil.DoesBoxCircleOverlap(float2.zero, longSize, 30f, end, 0.1f));
            Assert.False(MathUtil.DoesBoxCircleOverlap(float2.zero, longSize, 30f, mirrored, 0.1f));

            // AABB against box: same rules, through the angle, spinor and corners overloads.
            var aabb = new bounds(float2.zero, size);
            // With an unrotated box, the AABB overloads must give the same normal and depth as the
            // box-box case above.
            Assert.True(MathUtil.DoesAABBBoxOverlap(aabb, new float2(1.5f, 0), size, 0f, out n, out pen));
            Near(new float2(1, 0), n);
            Assert.Equal(0.5f, pen, TOL);
            Assert.True(MathUtil.DoesAABBBoxOverlap(aabb, new float2(0, -1.5f), size, spinor.identity, out n, out pen));
            Near(new float2(0, -1), n);
            Assert.Equal(0.5f, pen, TOL);
            Assert.False(MathUtil.DoesAABBBoxOverlap(aabb, new float2(2.2f, 2.2f), size, 45f, out _, out _));
            // The corners-and-normals overload takes this precomputed shape and must match the
            // spinor result from the 45 degree case.
            var cn = MathUtil.GetBoxCornersAndNormals(new float2(2.2f, 0), size, r45);
            Assert.True(MathUtil.DoesAABBBoxOverlap(aabb, cn, out n, out pen));
            Assert.Equal(1f - (2.2f - math.sqrt(2f)), pen, TOL);
        }

        [Fact]
        public void CircleOverlapsCountTouchingExceptAgainstBoxes()
        {
            // Centres 2 apart with radii summing to 2 just touch, and that counts as overlapping;
            // 2.01 apart does not.
            Assert.True(MathUtil.DoesCircleCircleOverlap(float2.zero, 1f, new float2(2, 0), 1f));
            Assert.False(MathUtil.DoesCircleCircleOverlap(float2.zero, 1f, new float2(2.01f, 0), 1f));

            var aabb = new bounds(float2.zero, new float2(2, 2));
            // The circle reaches x = 1, exactly the box edge, and this is rejected. At 1.9 it
            // reaches 0.9, inside by 0.1.
            Assert.False(MathUtil.DoesAABBCircleOverlap(aabb, new float2(2, 0), 1f));
            Assert.True(MathUtil.DoesAABBCircleOverlap(aabb, new float2(1.9f, 0), 1f));
            // Near the corner the distance to the corner decides, not the boxes' extents.
            Assert.False(MathUtil.DoesAABBCircleOverlap(aabb, new float2(1.5f, 1.5f), 0.6f));

            // A 4x1 box at (1,1) turned 90 degrees is tall, not wide.
            float2 pos = new float2(1, 1), size = new float2(4, 1);
            // Turned 90 degrees, the box spans y from -1 to 3 and x from 0.5 to 1.5. The circle at
            // y 3.3 reaches down to 2.8 and hits; the one at x 3.3 reaches only to 2.8, far right
            // of 1.5.
            Assert.True(MathUtil.DoesBoxCircleOverlap(pos, size, 90f, new float2(1, 3.3f), 0.5f));
            Assert.False(MathUtil.DoesBoxCircleOverlap(pos, size, 90f, new float2(3.3f, 1), 0.5f));
            // Unrotated, the box spans x from -1 to 3, so the same circle reaching x = 2.8 now
            // hits.
            Assert.True(MathUtil.DoesBoxCircleOverlap(pos, size, spinor.identity, new float2(3.3f, 1), 0.5f));
            // A quarter turn either way gives the same tall footprint, so the inverse spinor also
            // misses.
            Assert.False(MathUtil.DoesBoxCircleOverlap(pos, size, spinor.FromDegrees(90).inverse, new float2(3.3f, 1), 0.5f));
        }

        [Fact]
        public void RaysHitCirclesLinesAndBounds()
        {
            var right = new ray(new float2(-5, 0), new float2(1, 0));

            // A ray starting inside the circle reports distance 0, not the exit point.
            Assert.True(MathUtil.RayCircleIntersection(new ray(new float2(0.2f, 0), new float2(1, 0)), 10f, float2.zero, 1f, out float d));
            Assert.Equal(0f, d);
            // The front of the circle is at x = -1, which is 4 from the origin at -5.
            Assert.True(MathUtil.RayCircleIntersection(right, 10f, float2.zero, 1f, out d));
            Assert.Equal(4f, d, TOL);
            // The circle spans y from 1 to 3, so a ray along y = 0 misses.
            Assert.False(MathUtil.RayCircleIntersection(right, 10f, new float2(0, 2), 1f, out _));
            // The circle is behind the origin, and there is no hit backwards.
            Assert.False(MathUtil.RayCircleIntersection(new ray(new float2(5, 0), new float2(1, 0)), 10f, float2.zero, 1f, out _));
            // The hit at 4 lies beyond the limit 3, so it is rejected.
            Assert.False(MathUtil.RayCircleIntersection(right, 3f, float2.zero, 1f, out _));

            var fromZero = new ray(float2.zero, new float2(1, 0));
            // The vertical segment x = 3, y in [-1,1], is crossed at distance 3.
            Assert.True(MathUtil.RayLineIntersection(fromZero, 10f, new float2(3, -1), new float2(3, 1), out d));
            Assert.Equal(3f, d, TOL);
            // The segment is parallel to the ray, so there is no crossing.
            Assert.False(MathUtil.RayLineIntersection(fromZero, 10f, new float2(0, 1), new float2(5, 1), out d));
            Assert.False(MathUtil.RayLineIntersection(fromZero, 10f, new float2(-3, -1), new float2(-3, 1), out _));
            // The crossing at 3 exceeds the limit 2.
            Assert.False(MathUtil.RayLineIntersection(fromZero, 2f, new float2(3, -1), new float2(3, 1), out _));
            // The line x = 3 is crossed at y = 0, outside this segment's y range of 1 to 2.
            Assert.False(MathUtil.RayLineIntersection(fromZero, 10f, new float2(3, 1), new float2(3, 2), out _));

            // The documented slab example: origin (-3,0) toward +x on a size-2 box at 0 gives 2.
            var box = new bounds(float2.zero, new float2(2, 2));
            // The box spans -1 to 1 on each axis, so entry is at x = -1, which is 2 from -3.
            Assert.True(box.IntersectRay(new ray(new float2(-3, 0), new float2(1, 0)), out d));
            Assert.Equal(2f, d);
            // The direction is not normalized: with length 2 the result is the ray parameter 1,
            // not the distance 2.
            Assert.True(box.IntersectRay(new ray(new float2(-3, 0), new float2(2, 0)), out d));
            Assert.Equal(1f, d);
            // The direction (1,1) reaches corner (-1,-1) at parameter 2, though the Euclidean
            // distance is about 2.83.
            Assert.True(box.IntersectRay(new ray(new float2(-3, -3), new float2(1, 1)), out d));
            Assert.Equal(2f, d);
            // An origin inside the box gives 0, as with circles.
            Assert.True(box.IntersectRay(new ray(new float2(1, 0.5f), new float2(-1, 0)), out d));
            Assert.Equal(0f, d);
            // A zero direction never hits.
            Assert.False(box.IntersectRay(new ray(new float2(-3, 0), float2.zero)));
            Assert.False(box.IntersectRay(new ray(new float2(-3, 5), new float2(1, 0))));
            Assert.False(box.IntersectRay(new ray(new float2(5, -3), new float2(0, 1))));
            Assert.False(box.IntersectRay(new ray(new float2(3, 0), new float2(1, 0))));
            // Slope 2 from (-3,0) reaches y = 1 at x = -2.5, before the box starts at x = -1.
            Assert.False(box.IntersectRay(new ray(new float2(-3, 0), new float2(1, 2))));
        }

        [Fact]
        public void GridCellsAndTileStepping()
        {
            // The box spans 1 to 2 in a cell of size 2, so it only reaches the cell's top and
            // right edges; touching a boundary counts as crossing it.
            Assert.Equal(NeighborGridCells.Right | NeighborGridCells.Up,
                MathUtil.GetIntersectingCells(new bounds(new float2(1.5f, 1.5f), new float2(1, 1)), 2f));
            Assert.Equal(NeighborGridCells.Left | NeighborGridCells.Down,
                MathUtil.GetIntersectingCells(new bounds(new float2(1, 1), new float2(2.5f, 2.5f)), 2f));
            // The box spans 0.5 to 1.5, inside the cell from 0 to 2 on both axes.
            Assert.Equal(NeighborGridCells.None,
                MathUtil.GetIntersectingCells(new bounds(new float2(1, 1), new float2(1, 1)), 2f));
            // x spans -4.25 to -2.75 and crosses the boundary at -4; y spans -3.5 to -2.5 and
            // stays inside the cell from -4 to -2.
            Assert.Equal(NeighborGridCells.Left,
                MathUtil.GetIntersectingCells(new bounds(new float2(-3.5f, -3), new float2(1.5f, 1)), 2f));

            float2 start = new float2(0.5f, 0.5f);
            int2 o = default;
            // Axis-aligned steps just move one tile in the given direction; slope and intercept
            // are unused when only one step sign is nonzero.
            Assert.Equal(new int2(2, 4), MathUtil.GetNextTileInLine(start, new int2(2, 3), 0, 1, 0f, 0f, 1f));
            Assert.Equal(new int2(1, 3), MathUtil.GetNextTileInLine(start, new int2(2, 3), -1, 0, 0f, 0f, 1f));
            // Through the corner on y = x, both ways.
            Assert.Equal(new int2(1, 1), MathUtil.GetNextTileInLine(start, o, 1, 1, 1f, 0f, 1f));
            Assert.Equal(new int2(-1, -1), MathUtil.GetNextTileInLine(start, o, -1, -1, 1f, 0f, 1f));
            // A shallow line leaves through the right edge, a steep one through the top.
            Assert.Equal(new int2(1, 0), MathUtil.GetNextTileInLine(start, o, 1, 1, 0.5f, 0.25f, 1f));
            // y = 2x - 0.5 meets y = 1 at x = 0.75 < 1, so it leaves through the top.
            Assert.Equal(new int2(0, 1), MathUtil.GetNextTileInLine(start, o, 1, 1, 2f, -0.5f, 1f));
            // Tile size 2: the line y = x - 0.5 from (1.5,1) meets x = 2 first.
            Assert.Equal(new int2(1, 0), MathUtil.GetNextTileInLine(new float2(1.5f, 1), o, 1, 1, 1f, -0.5f, 2f));

            int2 tile = new int2(3, 1), other = new int2(2, 5);
            // Moving +x, tile x 3 is past other x 2. Moving -x and +y, 3 has not gone below 2 and
            // 1 has not gone above 5.
            Assert.True(MathUtil.IsTilePassedOther(tile, other, 1, 0));
            Assert.False(MathUtil.IsTilePassedOther(tile, other, -1, 1));
            // Moving -y, tile y 1 is already below other y 5.
            Assert.True(MathUtil.IsTilePassedOther(tile, other, 0, -1));
            // With no direction nothing counts as passed.
            Assert.False(MathUtil.IsTilePassedOther(tile, other, 0, 0));
        }

        [Fact]
        public void ScalarHelpersAndSeededRandoms()
        {
            // Zero is reported as a power of two.
            Assert.True(MathUtil.IsPowerOfTwo(1) && MathUtil.IsPowerOfTwo(64) && MathUtil.IsPowerOfTwo(0));
            Assert.False(MathUtil.IsPowerOfTwo(6) || MathUtil.IsPowerOfTwo(12));
            // Mod gives a non-negative remainder for negative inputs, for example -1 → 3 and -9 →
            // 3, unlike C#'s % operator.
            Assert.Equal(new[] { 3, 0, 1, 3 }, new[] { MathUtil.Mod(-1, 4), MathUtil.Mod(-8, 4), MathUtil.Mod(5, 4), MathUtil.Mod(-9, 4) });
            // Three terms with ratio 0.5: 1 + 0.5 + 0.25 = 1.75.
            Assert.Equal(1.75f, MathUtil.GetGeometricSeriesValue(0.5f, 3), TOL);
            // Length 5 is scaled to 2.5, halving (3,4) to (1.5,2).
            Near(new float2(1.5f, 2), MathUtil.ClampMagnitude(new float2(3, 4), 2.5f));
            Assert.Equal(new float2(3, 4), MathUtil.ClampMagnitude(new float2(3, 4), 10f));
            Assert.Equal(new float3(0, 0, 1), MathUtil.ClampMagnitude(new float3(0, 0, 5), 1f));

            // Steps are capped at 0.25 in either direction; a target within reach is returned
            // exactly.
            Assert.Equal(0.25f, MathUtil.MoveTowardsAngle(0f, 1f, 0.25f), TOL);
            Assert.Equal(-0.25f, MathUtil.MoveTowardsAngle(0f, -1f, 0.25f), TOL);
            Assert.Equal(0.1f, MathUtil.MoveTowardsAngle(0f, 0.1f, 0.25f), TOL);
            // A gap over PI/2 turns the other way; angles are taken modulo PI.
            Assert.Equal(-0.25f, MathUtil.MoveTowardsAngle(0f, 2f, 0.25f), TOL);
            // 1 + PI is treated as 1, so the gap to 2 is 1 and one step gives 1.25, reported
            // without the PI offset.
            Assert.Equal(1.25f, MathUtil.MoveTowardsAngle(1f + math.PI, 2f, 0.25f), TOL);

            // Random is a struct, so each call draws three values from its own copy of the
            // generator passed in.
            int[] Draw(Random r) => new[] { r.NextInt(0, int.MaxValue), r.NextInt(0, int.MaxValue), r.NextInt(0, int.MaxValue) };
            Assert.Equal(Draw(MathUtil.GetRandom(42)), Draw(MathUtil.GetRandom(42)));
            Assert.NotEqual(Draw(MathUtil.GetRandom(42)), Draw(MathUtil.GetRandom(43)));
            Assert.Equal(Draw(MathUtil.GetRandom(7, 9)), Draw(MathUtil.GetRandom(7, 9)));
            // Swapping the two seeds must change the stream, so argument order matters.
            Assert.NotEqual(Draw(MathUtil.GetRandom(7, 9)), Draw(MathUtil.GetRandom(9, 7)));
            // The three-argument form is fixed to fold from the right: seed(1, seed(2, 3)).
            Assert.Equal(Draw(MathUtil.GetRandom(1, 2, 3)), Draw(MathUtil.GetRandom(MathUtil.GetRandomSeed(1, MathUtil.GetRandomSeed(2, 3)))));
            // Seed 0 only has to produce draws without throwing; Unity.Mathematics.Random rejects
            // a zero state, so GetRandom must handle it.
            Draw(MathUtil.GetRandom(0));
            // Two ints packed as low and high halves of a long give the same seed as the two-int
            // overload.
            Assert.Equal(MathUtil.GetRandomSeed(5, 6), MathUtil.GetRandomSeed(5L | (6L << 32)));
            // 0f and -0f are equal as numbers but must seed differently, so float seeds depend on
            // more than numeric value.
            Assert.NotEqual(MathUtil.GetRandomSeed(0f, 1f), MathUtil.GetRandomSeed(-0f, 1f));
        }

        [Fact]
        public void BoundsSettersGrowthAndTests()
        {
            var b = new bounds(float2.zero, new float2(2, 2));
            // Setting min keeps max at (1,1), giving centre (-1,0) and extents (2,1).
            b.min = new float2(-3, -1);
            Assert.Equal(new float2(-1, 0), b.center);
            Assert.Equal(new float2(2, 1), b.extents);
            // Setting max keeps the new min.
            b.max = new float2(5, 5);
            Assert.Equal(new float2(-3, -1), b.min);
            Assert.Equal(new float2(1, 2), b.center);

            b = new bounds(float2.zero, new float2(2, 2));
            // A point already inside leaves the bounds unchanged.
            b.Encapsulate(new float2(0.5f, 0.5f));
            Assert.Equal(new bounds(float2.zero, new float2(2, 2)), b);
            // (3,-2) extends max x to 3 and min y to -2.
            b.Encapsulate(new float2(3, -2));
            Assert.Equal(new float2(-1, -2), b.min);
            Assert.Equal(new float2(3, 1), b.max);
            // This box spans (-5,-3) to (-3,3), so the union is (-5,-3) to (3,3).
            b.Encapsulate(new bounds(new float2(-4, 0), new float2(2, 6)));
            Assert.Equal(new float2(-5, -3), b.min);
            Assert.Equal(new float2(3, 3), b.max);
            b = new bounds(float2.zero, new float2(2, 2));
            // Expand adds its amount to the size: 2 → 4, then -3 takes it to 1.
            b.Expand(2);
            Assert.Equal(new float2(4, 4), b.size);
            b.Expand(-3);
            Assert.Equal(new float2(1, 1), b.size);

            var unit = new bounds(float2.zero, new float2(2, 2));
            // Shared edges at x = 1 and y = -1 count as intersecting; a 0.1 gap does not.
            Assert.True(unit.Intersects(new bounds(new float2(2, 0), new float2(2, 2))));
            Assert.True(unit.Intersects(new bounds(new float2(0, -1.5f), new float2(1, 1))));
            Assert.False(unit.Intersects(new bounds(new float2(2.1f, 0), new float2(2, 2))));
            // Contains includes points on the boundary, here the corner (1,-1).
            Assert.True(unit.Contains(new float2(1, -1)));
            Assert.False(unit.Contains(new float2(1.01f, 0)));

            // A quarter turn swaps width and height: 2x4 becomes 4x2 about the same centre.
            var rotated = MathUtil.GetBoundsOfBox(new float2(1, 1), new float2(2, 4), spinor.FromDegrees(90));
            Near(new float2(1, 1), rotated.center);
            Near(new float2(4, 2), rotated.size);
            // At 45 degrees a 2x2 box spans its diagonal, 2·sqrt 2, on both axes.
            rotated = MathUtil.GetBoundsOfBox(float2.zero, new float2(2, 2), spinor.FromDegrees(45));
            Near(new float2(2 * math.sqrt(2f), 2 * math.sqrt(2f)), rotated.size);
        }

        [Fact]
        public void SpinorsAddAnglesAndRotateVectors()
        {
            // Multiplying spinors adds their angles: 30 + 60 = 90.
            var ninety = spinor.FromDegrees(30) * spinor.FromDegrees(60);
            Assert.True(MathUtil.Approximate(spinor.FromDegrees(90), ninety));
            Assert.Equal(90f, ninety.GetDegrees(), 3);

            // FromVectors gives the turn that takes 'from' onto 'to', scaled by both lengths.
            var turn = spinor.FromVectors(new float2(1, 0), new float2(0, 1));
            // The (0,-1) component form is what maps (1,0) onto (0,1).
            Assert.True(MathUtil.Approximate(new spinor(0, -1), turn));
            Near(new float2(0, 1), turn * new float2(1, 0));
            Near(new float2(0.6f, 0.8f), spinor.FromVectors(new float2(1, 0), new float2(0.6f, 0.8f)) * new float2(1, 0));
            // Parallel vectors of lengths 2 and 3 give scale 6 with no turn; the result is not
            // normalized.
            Assert.Equal(new spinor(6, 0), spinor.FromVectors(new float2(2, 0), new float2(3, 0)));

            var s = spinor.FromDegrees(37);
            // A spinor times its inverse is the identity, and applying both to a vector restores
            // it.
            Assert.True(MathUtil.Approximate(spinor.identity, s * s.inverse));
            Near(new float2(2, -1), s.inverse * (s * new float2(2, -1)));
            // Unlike RotateDeg, a spinor from +90 degrees turns (1,0) clockwise to (0,-1).
            Near(new float2(0, -1), spinor.FromDegrees(90) * new float2(1, 0));
        }

        // ---- job 10: inline value-type collections ----

        private delegate void RefAction<L>(ref L list, int index);

        /// <summary>
        /// Both arguments are by ref so the shuffled struct and the advanced generator reach the
        /// caller.
        /// </summary>
        private delegate void Shuffle<L>(ref L list, ref Random r);

        [Fact]
        public void GameShufflesItsHandOfCards()
        {
            // A list filled to its full capacity of 8.
            var hand = new ValueTypeList8<int>();
            for (int card = 1; card <= 8; card++)
                hand.Add(card);
            // The seed is fixed, so the shuffle is repeatable and the inequality below always
            // holds for this seed.
            var random = MathUtil.GetRandom(2024);

            hand.Randomize(ref random);

            Assert.Equal(8, hand.Count);
            Assert.Equal(Enumerable.Range(1, 8), hand.OrderBy(c => c));
            Assert.NotEqual(Enumerable.Range(1, 8), hand.ToArray());
        }

        [Fact]
        public void ValueTypeListsOfEverySize()
        {
            // UnstableRemoveAt is not part of IList<int>, so each size passes it as a ref lambda.
            CheckList(new ValueTypeList2<int>(), 2, (ref ValueTypeList2<int> l, int i) => l.UnstableRemoveAt(i));
            CheckList(new ValueTypeList4<int>(), 4, (ref ValueTypeList4<int> l, int i) => l.UnstableRemoveAt(i));
            CheckList(new ValueTypeList5<int>(), 5, (ref ValueTypeList5<int> l, int i) => l.UnstableRemoveAt(i));
            CheckList(new ValueTypeList6<int>(), 6, (ref ValueTypeList6<int> l, int i) => l.UnstableRemoveAt(i));
            CheckList(new ValueTypeList8<int>(), 8, (ref ValueTypeList8<int> l, int i) => l.UnstableRemoveAt(i));
            CheckList(new ValueTypeList16<int>(), 16, (ref ValueTypeList16<int> l, int i) => l.UnstableRemoveAt(i));
        }

        /// <summary>
        /// a is a copy, and the lambdas below capture it, so every call here works on one shared
        /// instance.
        /// </summary>
        private static void CheckList<L>(L a, int max, RefAction<L> unstableRemoveAt) where L : struct, IList<int>, IEquatable<L>
        {
            for (int i = 0; i < max; i++)
                a.Add(10 + i);
            Assert.Equal(max, a.Count);
            // A full list refuses another item and keeps what it holds.
            Assert.Throws<ValueTypeListFull>(() => a.Add(99));
            Assert.Throws<ValueTypeListFull>(() => a.Insert(0, 99));
            Assert.Equal(Enumerable.Range(10, max), a);
            Assert.Equal(10 + max - 1, a[max - 1]);
            Assert.Equal(max - 1, a.IndexOf(10 + max - 1));
            Assert.False(a.Contains(9));
            var copy = new int[max + 1];
            // Copying at offset 1 leaves copy[0] at its default of 0.
            a.CopyTo(copy, 1);
            Assert.Equal(new[] { 0 }.Concat(Enumerable.Range(10, max)), copy);

            // RemoveAt shifts the later items down and keeps their order.
            a.RemoveAt(0);
            Assert.Equal(Enumerable.Range(11, max - 1), a);
            a.Insert(0, 10);
            Assert.Equal(Enumerable.Range(10, max), a);
            Assert.True(a.Remove(10 + max - 1));
            Assert.False(a.Remove(99));
            // Inserting at Count appends.
            a.Insert(a.Count, 50);
            Assert.Equal(Enumerable.Range(10, max - 1).Append(50), a);
            // Removing slot 0 moves the last item into it. With max 4, [10,11,12,50] becomes
            // [50,11,12].
            unstableRemoveAt(ref a, 0);
            var expected = new[] { 50 }.Concat(Enumerable.Range(11, max - 2)).ToArray();
            Assert.Equal(expected, a);

            // Equality and hash look only at the first Count items; a has a stale 50 beyond them.
            var b = new L();
            foreach (int v in expected)
                b.Add(v);
            Assert.True(a.Equals(b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            b[0] = 51;
            Assert.False(a.Equals(b));
            b[0] = 50;
            b.Add(7);
            Assert.False(a.Equals(b));

            // The collection initializer works through Add. Contents are order-sensitive for both
            // Equals and the hash.
            var c = new L { 1, 2 };
            var d = new L { 2, 1 };
            Assert.False(c.Equals(d));
            Assert.NotEqual(c.GetHashCode(), d.GetHashCode());

            a.Clear();
            Assert.Empty(a);
            Assert.False(a.Contains(50));
            // An empty list hashes to 0 and equals a new default list, whatever is left in its
            // unused slots.
            Assert.Equal(0, a.GetHashCode());
            Assert.True(a.Equals(new L()));
        }

        [Fact]
        public void RandomizeShufflesTheCallersListOfEverySize()
        {
            CheckShuffle(new ValueTypeList2<int>(), 2, (ref ValueTypeList2<int> l, ref Random r) => l.Randomize(ref r));
            CheckShuffle(new ValueTypeList4<int>(), 4, (ref ValueTypeList4<int> l, ref Random r) => l.Randomize(ref r));
            CheckShuffle(new ValueTypeList16<int>(), 16, (ref ValueTypeList16<int> l, ref Random r) => l.Randomize(ref r));
        }

        private static void CheckShuffle<L>(L list, int max, Shuffle<L> shuffle) where L : struct, IList<int>
        {
            // Seed 11 makes the shuffle sequence repeatable.
            var random = MathUtil.GetRandom(11);

            // One item: left as it is, and the random source is not advanced.
            list.Add(1);
            // The generator's state is compared directly to prove it was not advanced.
            uint before = random.state;
            shuffle(ref list, ref random);
            Assert.Equal(before, random.state);
            Assert.Equal(new[] { 1 }, list);

            for (int i = 2; i <= max; i++)
                list.Add(i);
            bool reordered = false;
            // Up to 20 rounds allow a shuffle to return the original order by chance, but at least
            // one must differ.
            for (int round = 0; round < 20 && !reordered; round++)
            {
                shuffle(ref list, ref random);
                // Every shuffle must keep exactly the values 1 to max.
                Assert.Equal(Enumerable.Range(1, max), list.OrderBy(v => v));
                reordered = !list.SequenceEqual(Enumerable.Range(1, max));
            }
            Assert.True(reordered);
        }

        [Fact]
        public void ValueTypeArraysIndexAcrossTheirWholeLength()
        {
            // Each array gets one item fewer than its length, so the last slot stays default.
            var a4 = new ValueTypeArray4<int>(Seq(3));
            // The lambdas capture the local, so set writes into it and get reads it back.
            CheckArray(4, i => a4[i], (i, v) => a4[i] = v);
            var a8 = new ValueTypeArray8<int>(Seq(7));
            CheckArray(8, i => a8[i], (i, v) => a8[i] = v);
            var a16 = new ValueTypeArray16<int>(Seq(15));
            CheckArray(16, i => a16[i], (i, v) => a16[i] = v);
            var a32 = new ValueTypeArray32<int>(Seq(31));
            CheckArray(32, i => a32[i], (i, v) => a32[i] = v);
            var a64 = new ValueTypeArray64<int>(Seq(63));
            CheckArray(64, i => a64[i], (i, v) => a64[i] = v);
            var a128 = new ValueTypeArray128<int>(Seq(127));
            CheckArray(128, i => a128[i], (i, v) => a128[i] = v);
        }

        private static int[] Seq(int n) => Enumerable.Range(1, n).ToArray();

        private static void CheckArray(int length, Func<int, int> get, Action<int, int> set)
        {
            // The array filled all but the last slot, which stays default.
            for (int i = 0; i < length - 1; i++)
                Assert.Equal(i + 1, get(i));
            Assert.Equal(0, get(length - 1));
            set(length - 1, 77);
            set(0, -5);
            Assert.Equal(77, get(length - 1));
            Assert.Equal(-5, get(0));
            // Both index length and index -1 must throw.
            Assert.Throws<IndexOutOfRangeException>(() => get(length));
            Assert.Throws<IndexOutOfRangeException>(() => set(-1, 0));
        }

        [Fact]
        public void SmallRangesQuantizeWithinTheirStep()
        {
            // 0.333 rounds to 0.335, which fits a step of 0.005; the loop's tolerance of 0.0025 is
            // half of that.
            Assert.Equal(0.335f, new Small01Range(0.333f).GetValue(), 5);
            var r01 = Small01Range.Zero;
            foreach (float v in new[] { 0f, 0.0049f, 0.5f, 0.777f, 1f })
            {
                r01.SetValue(v);
                Assert.Equal(v, r01.GetValue(), 0.0025f);
            }
            // Sums of values that sit exactly on steps stay exact.
            Assert.Equal(0.75f, (new Small01Range(0.25f) + new Small01Range(0.5f)).GetValue(), 5);
            Assert.Equal(0.5f, (new Small01Range(0.75f) - new Small01Range(0.25f)).GetValue(), 5);
            // Results past either end of a range are clamped to it.
            Assert.Equal((0f, 1f), ((new Small01Range(0.25f) - new Small01Range(0.5f)).GetValue(), (new Small01Range(0.9f) + new Small01Range(0.9f)).GetValue()));

            Assert.Equal(-0.5f, new SmallNeg1Range(-0.5f).GetValue(), 5);
            var rn = SmallNeg1Range.Zero;
            foreach (float v in new[] { -1f, -0.333f, 0.004f, 0.777f, 1f })
            {
                rn.SetValue(v);
                // A tolerance of 0.005 is half of a 0.01 step over the span -1 to 1.
                Assert.Equal(v, rn.GetValue(), 0.005f);
            }
            Assert.Equal(0.25f, (new SmallNeg1Range(0.5f) + new SmallNeg1Range(-0.25f)).GetValue(), 5);
            Assert.Equal(-0.75f, (new SmallNeg1Range(-0.5f) - new SmallNeg1Range(0.25f)).GetValue(), 5);
            // -0.5 - 0.75 = -1.25 clamps to -1, and 1.6 clamps to 1.
            Assert.Equal((-1f, 1f), ((new SmallNeg1Range(-0.5f) - new SmallNeg1Range(0.75f)).GetValue(), (new SmallNeg1Range(0.8f) + new SmallNeg1Range(0.8f)).GetValue()));

            // Range 3 uses 250 steps, range 5 uses 200; a nonzero minimum shifts the range.
            Assert.Equal(1.5f, new SmallRange<LiteralInt0, LiteralInt3>(1.5f).GetValue(), 5);
            var r3 = new SmallRange<LiteralInt0, LiteralInt3>(1f);
            Assert.Equal(1f, r3.GetValue(), 3f / 250 / 2);
            var r5 = new SmallRange<LiteralInt0, LiteralInt5>(2.33f);
            // The step is 5/200 = 0.025; 2.33/0.025 = 93.2 rounds to 93, giving 2.325.
            Assert.Equal(2.325f, r5.GetValue(), 5);
            var r28 = new SmallRange<LiteralInt2, LiteralInt8>(2f);
            foreach (float v in new[] { 2f, 3.37f, 5f, 8f })
            {
                r28.SetValue(v);
                Assert.Equal(v, r28.GetValue(), 6f / 250 / 2);
            }
            Assert.Equal(4f, (new SmallRange<LiteralInt0, LiteralInt5>(1.5f) + new SmallRange<LiteralInt0, LiteralInt5>(2.5f)).GetValue(), 5);
            // Both operands are rounded, so the difference is allowed a full step of 6/250 =
            // 0.024.
            Assert.Equal(4.5f, (new SmallRange<LiteralInt2, LiteralInt8>(7.5f) - new SmallRange<LiteralInt2, LiteralInt8>(3f)).GetValue(), 6f / 250);
            // 3 - 7 = -4 clamps to the minimum 2, and 6 + 7 = 13 clamps to the maximum 8.
            Assert.Equal((2f, 8f), ((new SmallRange<LiteralInt2, LiteralInt8>(3f) - new SmallRange<LiteralInt2, LiteralInt8>(7f)).GetValue(), (new SmallRange<LiteralInt2, LiteralInt8>(6f) + new SmallRange<LiteralInt2, LiteralInt8>(7f)).GetValue()));
        }
    }
}

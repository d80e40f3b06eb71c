/*
 * Groups four 2D corner points; CornersNormals pairs such a set with two 2D normals.
 */
using Unity.Mathematics;

namespace PriviTia.Math
{
    public struct Corners
    {
        public float2 corner1;
        public float2 corner2;
        public float2 corner3;
        public float2 corner4;
    }

    public struct CornersNormals
    {
        public Corners corners;
        public float2 normal1;
        public float2 normal2;
    }
}

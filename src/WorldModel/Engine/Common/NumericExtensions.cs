/*
 * Clamps floats to a range, and holds a mutable 3D point with straight-line distance.
 */
using System;

namespace WorldModel.Engine.Common
{
    public static class NumericExtensions
    {
        /// <summary>
        /// Clamps into [minimum, maximum], so 1.5 gives 1 and -0.2 gives 0; NaN fails both tests
        /// and comes back unchanged.
        /// </summary>
        public static float WithinRange(this float value, float minimum = 0, float maximum = 1)
        {
            return value < minimum ? minimum : value > maximum ? maximum : value;
        }
    }

    public class Point3d
    {
        public float X;
        public float Y;
        public float Z;

        public Point3d() { }

        public Point3d(float x, float y, float z) {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// From (0,0,0) to (3,4,0) this gives 5.
        /// </summary>
        public static float EuclideanDistance(Point3d p1, Point3d p2)
        {
            return (float)Math.Sqrt((p2.X - p1.X) * (p2.X - p1.X) + (p2.Y - p1.Y) * (p2.Y - p1.Y) + (p2.Z - p1.Z) * (p2.Z - p1.Z));
        }
    }
}

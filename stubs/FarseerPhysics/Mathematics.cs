// Stand-in for Farseer Physics 2 (not served by any registry): geometry helpers shared by the stand-in,
// written only from how the SelsaNia engine and SpaceGame call Farseer Physics 2.
namespace FarseerGames.FarseerPhysics.Mathematics
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Xna.Framework;

    /// <summary>
    /// Plane geometry used by the bodies, geoms, springs and ray tests of the stand-in.
    /// </summary>
    internal static class PlaneGeometry
    {
        /// <summary>
        /// Rotates a vector counter-clockwise (as Matrix.CreateRotationZ does) by an angle.
        /// </summary>
        /// <param name="vector">Vector to rotate.</param>
        /// <param name="angle">Angle in radians.</param>
        /// <returns>The rotated vector.</returns>
        public static Vector2 Rotate(Vector2 vector, float angle)
        {
            float cosine = (float)Math.Cos(angle);
            float sine = (float)Math.Sin(angle);
            return new Vector2(vector.X * cosine - vector.Y * sine, vector.X * sine + vector.Y * cosine);
        }

        /// <summary>
        /// The scalar cross product of two vectors.
        /// </summary>
        /// <param name="first">First vector.</param>
        /// <param name="second">Second vector.</param>
        /// <returns>first.X * second.Y - first.Y * second.X.</returns>
        public static float Cross(Vector2 first, Vector2 second)
        {
            return first.X * second.Y - first.Y * second.X;
        }

        /// <summary>
        /// The cross product of an angular velocity with an arm: the velocity of the arm's end.
        /// </summary>
        /// <param name="angularVelocity">Angular velocity in radians per second.</param>
        /// <param name="arm">Arm from the centre of rotation.</param>
        /// <returns>The velocity of the point at the end of the arm.</returns>
        public static Vector2 Cross(float angularVelocity, Vector2 arm)
        {
            return new Vector2(-angularVelocity * arm.Y, angularVelocity * arm.X);
        }

        /// <summary>
        /// The signed area of a polygon (positive when counter-clockwise).
        /// </summary>
        /// <param name="polygon">Polygon corners.</param>
        /// <returns>The signed area.</returns>
        public static float SignedArea(IList<Vector2> polygon)
        {
            float area = 0;
            for (int index = 0; index < polygon.Count; index++)
            {
                area += Cross(polygon[index], polygon[(index + 1) % polygon.Count]);
            }

            return area / 2;
        }

        /// <summary>
        /// The moment of inertia of a uniform polygon about the origin.
        /// </summary>
        /// <param name="polygon">Polygon corners.</param>
        /// <param name="mass">Mass of the polygon.</param>
        /// <returns>The moment of inertia, or 0 when the polygon has no area.</returns>
        public static float PolygonMomentOfInertia(IList<Vector2> polygon, float mass)
        {
            float numerator = 0;
            float denominator = 0;
            for (int index = 0; index < polygon.Count; index++)
            {
                Vector2 first = polygon[index];
                Vector2 second = polygon[(index + 1) % polygon.Count];
                float cross = Cross(first, second);
                numerator += cross * (Vector2.Dot(first, first) + Vector2.Dot(first, second) + Vector2.Dot(second, second));
                denominator += cross;
            }

            if (denominator == 0)
            {
                return 0;
            }

            return mass * numerator / (6 * denominator);
        }

        /// <summary>
        /// True when a point lies inside a polygon (even-odd rule, so concave polygons work).
        /// </summary>
        /// <param name="polygon">Polygon corners.</param>
        /// <param name="point">Point to test.</param>
        /// <returns>True if the point is inside.</returns>
        public static bool PolygonContains(IList<Vector2> polygon, Vector2 point)
        {
            bool inside = false;
            for (int index = 0, previous = polygon.Count - 1; index < polygon.Count; previous = index++)
            {
                Vector2 first = polygon[index];
                Vector2 second = polygon[previous];
                if ((first.Y > point.Y) != (second.Y > point.Y))
                {
                    float crossingX = first.X + (point.Y - first.Y) * (second.X - first.X) / (second.Y - first.Y);
                    if (point.X < crossingX)
                    {
                        inside = !inside;
                    }
                }
            }

            return inside;
        }

        /// <summary>
        /// Finds the edge of a counter-clockwise polygon nearest to a point.
        /// </summary>
        /// <param name="polygon">Counter-clockwise polygon corners.</param>
        /// <param name="point">Point to measure from.</param>
        /// <param name="outwardNormal">Outward unit normal of the nearest edge.</param>
        /// <returns>The distance from the point to the nearest edge.</returns>
        public static float NearestEdge(IList<Vector2> polygon, Vector2 point, out Vector2 outwardNormal)
        {
            float nearestDistance = float.MaxValue;
            outwardNormal = Vector2.Zero;
            for (int index = 0; index < polygon.Count; index++)
            {
                Vector2 first = polygon[index];
                Vector2 second = polygon[(index + 1) % polygon.Count];
                Vector2 edge = second - first;
                float lengthSquared = edge.LengthSquared();
                if (lengthSquared == 0)
                {
                    continue;
                }

                float along = MathHelper.Clamp(Vector2.Dot(point - first, edge) / lengthSquared, 0, 1);
                float distance = Vector2.Distance(point, first + edge * along);
                if (distance < nearestDistance)
                {
                    nearestDistance = distance;
                    outwardNormal = Vector2.Normalize(new Vector2(edge.Y, -edge.X));
                }
            }

            return nearestDistance;
        }

        /// <summary>
        /// Intersects two line segments.
        /// </summary>
        /// <param name="start1">Start of the first segment.</param>
        /// <param name="end1">End of the first segment.</param>
        /// <param name="start2">Start of the second segment.</param>
        /// <param name="end2">End of the second segment.</param>
        /// <param name="intersection">The crossing point, if any.</param>
        /// <returns>True if the segments cross.</returns>
        public static bool SegmentIntersect(Vector2 start1, Vector2 end1, Vector2 start2, Vector2 end2, out Vector2 intersection)
        {
            intersection = Vector2.Zero;
            Vector2 direction1 = end1 - start1;
            Vector2 direction2 = end2 - start2;
            float denominator = Cross(direction1, direction2);
            if (denominator == 0)
            {
                return false;
            }

            Vector2 between = start2 - start1;
            float along1 = Cross(between, direction2) / denominator;
            float along2 = Cross(between, direction1) / denominator;
            if (along1 < 0 || along1 > 1 || along2 < 0 || along2 > 1)
            {
                return false;
            }

            intersection = start1 + direction1 * along1;
            return true;
        }
    }
}

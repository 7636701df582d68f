/*
 * Static 2D helpers on WPF Point and Vector values. They cover crossing a segment with a bounded
 * direction vector, tolerant point comparison, distance and rectangle tests, projecting a point
 * onto an infinite line, and the unsigned angle between two vectors. IsPointNearVector builds on
 * GetPerpendicularPoint; the other methods stand alone and keep no state.
 */
using System;
using System.Linq;
using System.Windows;

namespace BGR.classes
{
    public class Geometric
    {
        public static bool VectorIntersectsLine(Point a1, Point a2, Point b1, Vector vb, ref Point intersection)
        {
            // returns true, if vector b intersects line segment A1->A2
            // if true: intersection contains intersection point

            intersection.X = 0.0;
            intersection.Y = 0.0;

            Vector va = a2 - a1;
            // 2D cross product; a value near zero means parallel or collinear, so overlapping
            // collinear inputs also return false.
            double crossVavb = va.X * vb.Y - va.Y * vb.X;
            if (Math.Abs(crossVavb) < 0.00001)
            {  // lines are parallel
                return false;
            }

            Vector diffBA = b1 - a1;
            // t places the hit along A (0 at a1, 1 at a2) and test places it along vb (0 at b1, 1
            // at b1+vb); e.g. a1 (0,0), a2 (10,0), b1 (5,-5), vb (0,10) give cross 100, t 0.5,
            // test 0.5 and intersection (5,0).
            double t = (diffBA.X * vb.Y - diffBA.Y * vb.X) / crossVavb;
            if (t < 0.0 || t > 1.0)
            {  // outside of the line segment
                return false;
            }

            double test = (diffBA.X * va.Y - diffBA.Y * va.X) / crossVavb;

            if (test < 0.0 || test > 1.0)
            {  // outside of the direction vector
                return false;
            }

            intersection = a1 + t * va;
            return true;
        }

        public static bool PointIsEqual(Point pt1, Point pt2)
        {
            return (Math.Abs(pt1.X - pt2.X) < 0.00001 && Math.Abs(pt1.Y - pt2.Y) < 0.00001);
        }

        public static bool PointIsNear(Point point1, Point point2, double fDistance = 5.0)
        {
            var vDiff = point2 - point1;
            return (vDiff.Length <= fDistance);
        }

        public static double PointGetDistance(Point point1, Point point2)
        {
            var vDiff = point2 - point1;
            return vDiff.Length;
        }

        public static bool IsPointInRect(Point point, double x1, double y1, double x2, double y2)
        {
            // Bounds are inclusive and assume x1<=x2 and y1<=y2; with swapped corners no point
            // passes.
            return (point.X >= x1 && point.X <= x2 && point.Y >= y1 && point.Y <= y2);
        }

        public static bool GetPerpendicularPoint(Point pt, Point linePt, Vector lineVec, ref Point result)
        {
            // returns point on line that is perpendicular to pt
            double fsq = lineVec.X * lineVec.X + lineVec.Y * lineVec.Y;
            if (fsq > 0.0)
            {
                double fDeltaX = pt.X - linePt.X;
                double fDeltaY = pt.Y - linePt.Y;

                // fvq is the projection parameter along lineVec and is not clamped, so the result
                // may lie past linePt either way; e.g. pt (3,4), linePt (0,0), lineVec (2,0) give
                // fsq 4, fvq 1.5, result (3,0).
                double fvq = (lineVec.X * fDeltaX + lineVec.Y * fDeltaY) / fsq;
                result.X = linePt.X + fvq * lineVec.X;
                result.Y = linePt.Y + fvq * lineVec.Y;
                return true;
            }
            // A zero-length lineVec defines no line, and result is left as passed in.
            return false;
        }

        public static bool IsPointNearVector(Point point, Point linePt, Vector lineVec, double fDistance = 5.0)
        {
            var pt = new Point();
            if (GetPerpendicularPoint(point, linePt, lineVec, ref pt))
            {
                // Strict less-than, unlike the inclusive test in PointIsNear; because the line is
                // unbounded, points beyond either end of lineVec can still count as near.
                return ((pt - point).Length < fDistance);
            }
            else
            {
                return false;
            }
        }

        public static double VectorGetDifferenceAngle(Vector v1, Vector v2)
        {
            double fLength1 = v1.Length;
            double fLength2 = v2.Length;
            if (fLength1 == 0.0 || fLength2 == 0.0)
            {
                // Zero-length input yields π, the largest angle this method can return.
                return Math.PI;
            }
            double d = (v1 / fLength1) * (v2 / fLength2);
            // Rounding can push the dot product of two unit vectors slightly past ±1, where
            // Math.Acos returns NaN.
            d = Math.Max(-1.0, Math.Min(d, 1.0));

            return Math.Acos(d);
        }
    }
}

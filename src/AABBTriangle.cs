/*
 * Test shifts the triangle so the box sits at the origin and forms the three edge vectors. It then
 * tries the thirteen separating axes and returns false as soon as one axis shows the two
 * projections apart. Each edge-cross-axis test projects two vertices and compares that interval
 * with the box's projected radius. MinMax serves the three box-axis tests and PlaneAABBOverlap the
 * final plane test. Nothing is kept between calls.
 */
using UnityEngine;

/// <summary>
/// Triangle–box overlap by separating axes: nine edge-cross-axis tests, the three box axes, then
/// the triangle's plane. Touching counts as overlap. The triangle array needs three points.
/// </summary>
static class AABBTriangle
{
     static void MinMax(float x0, float x1, float x2, out float min, out float max)
     {
         min = max = x0;
         if (x1 < min) min = x1;
         if (x1 > max) max = x1;
         if (x2 < min) min = x2;
         if (x2 > max) max = x2;
     }
     /// <summary>
     /// vertex is a point on the plane and boundsMax is the box half-size, both relative to the box
     /// centre. For each axis it takes the box corner furthest against the normal (vmin) and
     /// furthest along it (vmax), each shifted by -vertex, so their dot products with the normal
     /// give the lowest and highest plane values over the box.
     /// </summary>
     static bool PlaneAABBOverlap(Vector3 normal, Vector3 vertex, Vector3 boundsMax)
     {
         Vector3 vmin;
         Vector3 vmax;
         float v = vertex.x;
         if (normal.x > 0)
         {
             vmin.x = -boundsMax.x - v;
             vmax.x = boundsMax.x - v;
         }
         else
         {
             vmin.x = boundsMax.x - v;
             vmax.x = -boundsMax.x - v;
         }
         v = vertex.y;
         if (normal.y > 0)
         {
             vmin.y = -boundsMax.y - v;
             vmax.y = boundsMax.y - v;
         }
         else
         {
             vmin.y = boundsMax.y - v;
             vmax.y = -boundsMax.y - v;
         }
         v = vertex.z;
         if (normal.z > 0)
         {
             vmin.z = -boundsMax.z - v;
             vmax.z = boundsMax.z - v;
         }
         else
         {
             vmin.z = boundsMax.z - v;
             vmax.z = -boundsMax.z - v;
         }
         // Even the lowest corner lies on the positive side, so the whole box is off the plane;
         // e.g. normal (0,0,1), vertex (0,0,-3), half-size 1 give vmin.z = 2, dot 2 > 0, false.
         if (Vector3.Dot(normal, vmin) > 0) return false;
         // The highest corner reaches or crosses the plane, so the plane cuts or touches the box;
         // a zero normal from a degenerate triangle gives dot 0 and lands here as overlap.
         if (Vector3.Dot(normal, vmax) >= 0) return true;
         return false;
     }
     public static bool Test(Vector3 boundsCenter, Vector3 boundsHalfSize, Vector3[] triangle)
     {
         Vector3 v0, v1, v2;
         float min, max, fex;
         
         // Working relative to the centre puts the box faces at plus or minus the half-size on
         // each axis, which every later test relies on.
         v0 = triangle[0] - boundsCenter;
         v1 = triangle[1] - boundsCenter;
         v2 = triangle[2] - boundsCenter;
         Vector3 f0 = v1 - v0, f1 = v2 - v1, f2 = v0 - v2;
         fex = Mathf.Abs(f0.x);
         float fey = Mathf.Abs(f0.y);
         float fez = Mathf.Abs(f0.z);
         // Axis is x crossed with f0, negated, which leaves the test unchanged. v0 and v1 project
         // alike on any axis perpendicular to f0, so v0 and v2 span the interval.
         min = f0.z * v0.y - f0.y * v0.z; max = f0.z * v2.y - f0.y * v2.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         float rad = fez * boundsHalfSize.y + fey * boundsHalfSize.z;
         // Strict comparisons mean an interval that just touches the box radius does not separate.
         if (min > rad || max < -rad) return false;
         min = -f0.z * v0.x + f0.x * v0.z; max = -f0.z * v2.x + f0.x * v2.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         rad = fez * boundsHalfSize.x + fex * boundsHalfSize.z;
         if (min > rad || max < -rad) return false;
         var p0 = f0.y * v1.x - f0.x * v1.y; var p2 = f0.y * v2.x - f0.x * v2.y;
         if (p2 < p0) { min = p2; max = p0; }
         else { min = p0; max = p2; }
         rad = fey * boundsHalfSize.x + fex * boundsHalfSize.y;
         if (min > rad || max < -rad) return false;

         // Same three axes for f1; here v1 and v2 project alike, so the pairs are v0 with v2 and
         // v0 with v1.
         fex = Mathf.Abs(f1.x);
         fey = Mathf.Abs(f1.y);
         fez = Mathf.Abs(f1.z);
         min = f1.z * v0.y - f1.y * v0.z; max = f1.z * v2.y - f1.y * v2.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         rad = fez * boundsHalfSize.y + fey * boundsHalfSize.z;
         if (min > rad || max < -rad) return false;
         min = -f1.z * v0.x + f1.x * v0.z; max = -f1.z * v2.x + f1.x * v2.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         rad = fez * boundsHalfSize.x + fex * boundsHalfSize.z;
         if (min > rad || max < -rad) return false;
         var d0 = f1.y * v0.x - f1.x * v0.y; var d1 = f1.y * v1.x - f1.x * v1.y;
         if (d0 < d1) {min = d0; max = d1; }
         else { min = d1; max = d0; }
         rad = fey * boundsHalfSize.x + fex * boundsHalfSize.y;
         if (min > rad || max < -rad) return false;

         // Same three axes for f2; v0 and v2 project alike, so each pair uses v1 with one of them.
         fex = Mathf.Abs(f2.x);
         fey = Mathf.Abs(f2.y);
         fez = Mathf.Abs(f2.z);
         min = f2.z * v0.y - f2.y * v0.z; max = f2.z * v1.y - f2.y * v1.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         rad = fez * boundsHalfSize.y + fey * boundsHalfSize.z;
         if (min > rad || max < -rad) return false;
         min = -f2.z * v0.x + f2.x * v0.z; max = -f2.z * v1.x + f2.x * v1.z;
         if (min > max)
         {
             var t = min; min = max; max = t;
         }
         rad = fez * boundsHalfSize.x + fex * boundsHalfSize.z;
         if (min > rad || max < -rad) return false;
         d1 = f2.y * v1.x - f2.x * v1.y; d0 = f2.y * v2.x - f2.x * v2.y;
         if (d0 < d1) { min = d0; max = d1; }
         else { min = d1; max = d0; }
         rad = fey * boundsHalfSize.x + fex * boundsHalfSize.y;
         if (min > rad || max < -rad) return false;

         // Box face axes compare the triangle's own bounds per axis, e.g. x values 2, 3, 4 against
         // half-size 1 give min 2 > 1 and return false.
         MinMax(v0.x, v1.x, v2.x, out min, out max);
         if (min > boundsHalfSize.x || max < -boundsHalfSize.x)
             return false;
         MinMax(v0.y, v1.y, v2.y, out min, out max);
         if (min > boundsHalfSize.y || max < -boundsHalfSize.y)
             return false;
         MinMax(v0.z, v1.z, v2.z, out min, out max);
         if (min > boundsHalfSize.z || max < -boundsHalfSize.z)
             return false;
         // The triangle's normal axis: the box must meet the triangle's plane.
         if (!PlaneAABBOverlap(Vector3.Cross(f0, f1), v0, boundsHalfSize))
             return false;
         return true;
     }
}

/*
 * Tests the geometry behind decals. GeoClipper cuts edges and triangles against a plane and writes
 * what it keeps into its static edgeClipData and triangleClipData buffers, which each test reads
 * right after the call. AABBTriangle is found by reflection and called with a box center,
 * half-size and three corners. The last test builds a small scene and runs frames so the decal can
 * produce its mesh.
 */
using System;
using System.Linq;
using System.Reflection;
using NUnit.Framework;
using UnityEngine;
using UnityStub;

// GeoClipper (clip against z = 0, keeping z > 0), AABBTriangle (triangle/box overlap) and the
// StaticDecal that clips meshes to its box.
public class GeometryTests
{
    [SetUp]
    public void SetUp()
    {
        // The clip plane and its offset are static and shared, so every test starts from z = 0
        // with normal +z and delta 0.
        GeoClipper.clipPlane = Vector3.forward;
        GeoClipper.planeDelta = 0;
    }

    [Test]
    public void ClipEdge_CutsAtPlane_CutPointTakesOutsideEndsIndex()
    {
        var inside = new VertexData(0, 0, 1, 7);
        var outside = new VertexData(4, 0, -3, 9);

        // From inside (z = 1) to outside (z = -3) the cut falls a quarter of the way along the
        // edge: x = 4 · 0.25 = 1, z = 0. The cut vertex takes index 9 from the outside end.
        Assert.AreEqual(EdgeClipResult.Clipped, GeoClipper.ClipEdgePlane(inside, outside));
        Assert.AreSame(inside, GeoClipper.edgeClipData[0]);
        Assert.AreEqual(new Vector3(1, 0, 0), GeoClipper.edgeClipData[1].xyz);
        Assert.AreEqual(9, GeoClipper.edgeClipData[1].index);

        // Reversed input keeps the edge's direction: the cut point comes first and the inside
        // vertex second.
        Assert.AreEqual(EdgeClipResult.Clipped, GeoClipper.ClipEdgePlane(outside, inside));
        Assert.AreEqual(new Vector3(1, 0, 0), GeoClipper.edgeClipData[0].xyz);
        Assert.AreEqual(9, GeoClipper.edgeClipData[0].index);
        Assert.AreSame(inside, GeoClipper.edgeClipData[1]);

        // Both ends are below the plane, the second by only 0.0005, and that is still treated as
        // outside by ClipEdgePlane and TestEdgePlane alike.
        Assert.AreEqual(EdgeClipResult.Culled, GeoClipper.ClipEdgePlane(outside, new VertexData(1, 1, -0.0005f, 0)));
        Assert.IsFalse(GeoClipper.TestEdgePlane(outside, new VertexData(1, 1, -0.0005f, 0)));
    }

    // A = (0,0), B = (2,0), C = (0,2), each at z = +1 (kept) or -1 (clipped away); cut points sit
    // at the edge midpoints. Output: the kept triangle, or a quad as two triangles, same winding.
    [TestCase(1, 1, 1, TriangleClipResult.Triangle, "0 0|2 0|0 2")]
    [TestCase(-1, -1, -1, TriangleClipResult.Culled, "")]
    [TestCase(1, 1, -1, TriangleClipResult.ConvexQuad, "0 0|2 0|1 1|0 1|0 0|1 1")]
    [TestCase(-1, 1, 1, TriangleClipResult.ConvexQuad, "1 0|2 0|0 2|0 1|1 0|0 2")]
    [TestCase(1, -1, 1, TriangleClipResult.ConvexQuad, "0 0|1 0|1 1|0 2|0 0|1 1")]
    [TestCase(1, -1, -1, TriangleClipResult.Triangle, "0 0|1 0|0 1")]
    [TestCase(-1, 1, -1, TriangleClipResult.Triangle, "1 0|2 0|1 1")]
    [TestCase(-1, -1, 1, TriangleClipResult.Triangle, "0 1|1 1|0 2")]
    public void ClipTriangle_KeepsThePartAbovePlane(float zA, float zB, float zC, TriangleClipResult expected, string points)
    {
        // A, B and C carry indices 0, 1 and 2. For (1, 1, -1), C is cut away; the cuts at (1, 1)
        // on BC and (0, 1) on CA make the quad split into (A, B, BC) and (CA, A, BC).
        var result = GeoClipper.ClipTrianglePlane(new VertexData(0, 0, zA, 0), new VertexData(2, 0, zB, 1), new VertexData(0, 2, zC, 2));

        Assert.AreEqual(expected, result);
        // The result decides how much of the shared buffer is read: 3 vertices for a triangle, 6
        // for a quad, none when culled.
        int count = result == TriangleClipResult.Triangle ? 3 : result == TriangleClipResult.ConvexQuad ? 6 : 0;
        var kept = GeoClipper.triangleClipData.Take(count).ToArray();
        Assert.AreEqual(points, string.Join("|", kept.Select(v => v.x + " " + v.y)));
        // Every kept vertex lies on or above the plane, within 0.001 for the cut points.
        Assert.IsTrue(kept.All(v => v.z > -0.001f));
    }

    private static bool Overlaps(Vector3 center, Vector3 halfSize, params Vector3[] triangle)
    {
        // The type and method are looked up by name at run time, so renaming either breaks these
        // tests only when they run, not when they compile.
        var test = typeof(GeoClipper).Assembly.GetType("AABBTriangle").GetMethod("Test", BindingFlags.Public | BindingFlags.Static);
        return (bool)test.Invoke(null, new object[] { center, halfSize, triangle });
    }

    [Test]
    public void AABBTriangle_CrossingTriangleOverlaps_EvenWithAllCornersOutside()
    {
        Assert.IsTrue(Overlaps(new Vector3(5, 5, 5), Vector3.one, new Vector3(0, 5, 5), new Vector3(10, 4, 5), new Vector3(10, 6, 5)));
        // The first corner (1, 0, 0) lies exactly on the box face x = 1, and touching is enough to
        // count as overlap.
        Assert.IsTrue(Overlaps(Vector3.zero, Vector3.one, new Vector3(1, 0, 0), new Vector3(2, 1, 0), new Vector3(2, -1, 0)), "touching counts");
    }

    [Test]
    public void AABBTriangle_SeparatedAlongBoxAxis_DoesNotOverlap()
    {
        // All three corners sit above z = 1, the box's top, so the z box axis alone separates
        // them.
        Assert.IsFalse(Overlaps(Vector3.zero, Vector3.one, new Vector3(-3, 0, 1.2f), new Vector3(3, 0, 1.5f), new Vector3(0, 3, 1.1f)));
    }

    [Test]
    public void AABBTriangle_SeparatedOnlyByEdgeAxis_DoesNotOverlap()
    {
        // The triangle's bounds overlap the box; its long edge x + y = 2.3 passes beyond the corner.
        Assert.IsFalse(Overlaps(Vector3.zero, Vector3.one, new Vector3(1.5f, 0.8f, 0), new Vector3(1.5f, 1.5f, 0), new Vector3(0.8f, 1.5f, 0)));
        // Moving the long edge to x + y = 1.9, below the corner's sum of 2, makes it reach the
        // box.
        Assert.IsTrue(Overlaps(Vector3.zero, Vector3.one, new Vector3(1.5f, 0.4f, 0), new Vector3(1.5f, 1.5f, 0), new Vector3(0.4f, 1.5f, 0)));
    }

    [Test]
    public void AABBTriangle_TiltedPlanePassesTheCorner_DoesNotOverlap()
    {
        // x + y + z = 3.2 misses the corner (1, 1, 1); every edge and box axis overlaps.
        Assert.IsFalse(Overlaps(Vector3.zero, Vector3.one, new Vector3(1.6f, 1.6f, 0), new Vector3(1.6f, 0, 1.6f), new Vector3(0, 1.6f, 1.6f)));
        // At x + y + z = 2.8, below the corner's sum of 3, the triangle's plane cuts the box.
        Assert.IsTrue(Overlaps(Vector3.zero, Vector3.one, new Vector3(1.4f, 1.4f, 0), new Vector3(1.4f, 0, 1.4f), new Vector3(0, 1.4f, 1.4f)));
    }

    [Test]
    public void StaticDecal_ProjectsOntoTheMeshUnderACollider_BoundsAreItsLocalBox()
    {
        Engine.Reset();
        var table = new GameObject("Table");
        table.AddComponent<BoxCollider>();
        var top = new GameObject("Top");
        top.transform.SetParent(table.transform);
        top.AddComponent<MeshFilter>().sharedMesh = new Mesh
        {
            vertices = new[] { new Vector3(-1, 0, -1), new Vector3(-1, 0, 1), new Vector3(1, 0, 1), new Vector3(1, 0, -1) },
            normals = new[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up },
            triangles = new[] { 0, 1, 2, 0, 2, 3 }
        };
        var decal = new GameObject("Decal");
        // Rotating 90° about x turns the decal's local +z to point straight down onto the top at y
        // = 0; the scale sets the size of its box in the world.
        decal.transform.localScale = new Vector3(0.5f, 0.5f, 0.2f);
        decal.transform.rotation = Quaternion.Euler(90, 0, 0);
        var staticDecal = decal.AddComponent<StaticDecal>();
        // ~0 sets every bit, so the mask lets every layer through.
        staticDecal.mask = ~0;
        // Turns on the decal's update flag before the frames run; the asserts after RunFor expect
        // a built mesh.
        TestSupport.Set(staticDecal, "update", true);

        Engine.RunFor(0.1f);

        Mesh mesh = decal.GetComponent<MeshFilter>().sharedMesh;
        Assert.IsNotEmpty(mesh.vertices);
        // Bounds are measured in the decal's local space, where its box is unit-sized, so they
        // come out at (1, 1, 1) whatever the object's scale.
        Assert.AreEqual(Vector3.one, mesh.bounds.size);
    }
}

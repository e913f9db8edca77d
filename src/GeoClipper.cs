/*
 * Clips edges and triangles against one plane set by the static clipPlane and planeDelta, keeping
 * the side whose signed value is at least epsilon. Results go into the shared static arrays
 * edgeClipData and triangleClipData, which the next call overwrites, so callers read them first.
 * ClipTrianglePlane chains ClipEdgePlane over AB, BC and CA and reads edgeClipData after each
 * step; a Triangle result fills three entries and a ConvexQuad six, as two triangles.
 */
using UnityEngine;

public static class GeoClipper
{
    /// <summary>
    /// Clip plane normal, defaults to forward
    /// planeDelta: offset along the clipPlane vector, defaults to zero
    /// </summary>
    public static Vector3 clipPlane = Vector3.forward;
    public static float planeDelta = 0;
    
    public static VertexData[] edgeClipData = new VertexData[2];
    public static VertexData[] triangleClipData = new VertexData[6];
    private static VertexData edgeIntersection = new VertexData(0, 0, 0, 0);

    // output from plane/edge testing
    private static float dA = 0;
    private static float dB = 0;
    private static float edgeT = 0;
    /// <summary>
    /// Points within epsilon of the plane count as lying on it.
    /// </summary>
    private static float epsilon = 0.001f;
    
    /// <summary>
    /// Decides only cull or keep: false just when both values are below epsilon and not both near
    /// zero, e.g. dA = -1, dB = 0.0005 returns false.
    /// </summary>
    public static bool TestEdgePlane(VertexData A, VertexData B) {       
        dA = clipPlane.x * A.x + clipPlane.y * A.y + clipPlane.z * A.z + planeDelta;
        dB = clipPlane.x * B.x + clipPlane.y * B.y + clipPlane.z * B.z + planeDelta;

        var zeroA = (dA >= 0 ? dA : -dA) < epsilon;
        var zeroB = (dB >= 0 ? dB : -dB) < epsilon;
        
        if (zeroA && zeroB) return true;// entire line is on the plane - return no intersection
        
        if (dA < epsilon) {
            if (dB < epsilon) {
                return false; // Cull
            }
        }
        else if (dA >= epsilon) {
            if (dB >= epsilon) {
                return true; // Retain
            }
        }

        return true;
    }
    
    /// <summary>
    /// Retained copies both ends and Clipped replaces the outside end with the crossing point;
    /// Culled writes nothing, leaving the previous edgeClipData in place.
    /// </summary>
    public static EdgeClipResult ClipEdgePlane(VertexData A, VertexData B)
    {
        dA = clipPlane.x * A.x + clipPlane.y * A.y + clipPlane.z * A.z + planeDelta;
        dB = clipPlane.x * B.x + clipPlane.y * B.y + clipPlane.z * B.z + planeDelta;

        var zeroA =(dA >= 0 ? dA : -dA) < epsilon;
        var zeroB =(dB >= 0 ? dB : -dB) < epsilon;
        
        if (zeroA && zeroB)
        {
            edgeClipData[0] = A;
            edgeClipData[1] = B;
            return EdgeClipResult.Retained;// entire line is on the plane - return no intersection
        }
        if (dA < epsilon)
        {
            if (dB < epsilon)
            {
                return EdgeClipResult.Culled; // Cull
            }
        }
        else if (dA >= epsilon)
        {
            if (dB >= epsilon)
            {
                edgeClipData[0] = A;
                edgeClipData[1] = B;
                return EdgeClipResult.Retained; // Retain
            }
        }

        // Here one value is below epsilon and the other at least epsilon, so dA - dB is never
        // zero; e.g. dA = 2, dB = -2 gives t = 0.5, the midpoint.
        edgeT = dA / (dA - dB);
        edgeIntersection = new VertexData(0, 0, 0, 0)
        {
            x = A.x + edgeT * (B.x - A.x),
            y = A.y + edgeT * (B.y - A.y),
            z = A.z + edgeT * (B.z - A.z)
        };
        
        if (dA < epsilon)
        {
            // The crossing point takes the index of the outside endpoint it replaces.
            edgeIntersection.index = A.index;
            edgeClipData[0] = edgeIntersection;
            edgeClipData[1] = B;
            return EdgeClipResult.Clipped;
        }
        
        edgeIntersection.index = B.index;
        edgeClipData[0] = A;
        edgeClipData[1] = edgeIntersection;
        return EdgeClipResult.Clipped;
    }
    
    public static TriangleClipResult ClipTrianglePlane(VertexData A, VertexData B, VertexData C)
    {
        switch (ClipEdgePlane(A, B))
        {
            case EdgeClipResult.Culled: // else Culled
                // With A and B behind, a clipped BC means C is in front, giving the triangle of
                // the CA crossing, the BC crossing and C.
                switch (ClipEdgePlane(B, C))
                {
                    case EdgeClipResult.Culled:
                        return TriangleClipResult.Culled;
                    case EdgeClipResult.Clipped:                    
                        triangleClipData[1] = edgeClipData[0];
                        triangleClipData[2] = edgeClipData[1];
                        ClipEdgePlane(C, A);
                        triangleClipData[0] = edgeClipData[1];
                        return TriangleClipResult.Triangle;
                    // Reachable only when B and C both lie within epsilon of the plane; treated as
                    // culled.
                    case EdgeClipResult.Retained:
                        return TriangleClipResult.Culled;
                    default:
                    // shouldn't happen
                        return  TriangleClipResult.Error;
                }
            case EdgeClipResult.Retained:
                triangleClipData[0] = A;
                triangleClipData[1] = B;
                switch (ClipEdgePlane(B, C))
                {
                    case EdgeClipResult.Retained:
                        triangleClipData[2] = C;
                        return TriangleClipResult.Triangle;
                    case EdgeClipResult.Clipped:
                        // The quad is (A, B, BC crossing) plus (CA crossing, A, BC crossing).
                        triangleClipData[2] = edgeClipData[1]; // B
                        ClipEdgePlane(C, A);
                        triangleClipData[3] = edgeClipData[0]; // C
                        triangleClipData[4] = triangleClipData[0]; // A
                        triangleClipData[5] = triangleClipData[2]; // B
                        return TriangleClipResult.ConvexQuad;
                    // Reachable when A and B sit within epsilon of the plane and C is behind it.
                    case EdgeClipResult.Culled:
                        return TriangleClipResult.Culled;
                    default:
                        // shouldn't happen
                        return  TriangleClipResult.Error;
                }
            case EdgeClipResult.Clipped:
                triangleClipData[0] = edgeClipData[0];
                triangleClipData[1] = edgeClipData[1];
                switch (ClipEdgePlane(B, C))
                {
                    // B and C are behind, so A is in front: the result is A, the AB crossing and
                    // the CA crossing.
                    case EdgeClipResult.Culled:
                        ClipEdgePlane(C, A);
                        triangleClipData[2] = edgeClipData[0];
                        return TriangleClipResult.Triangle;
                    // Only A is behind: the quad is (AB crossing, B, C) plus (CA crossing, AB
                    // crossing, C).
                    case EdgeClipResult.Retained:
                        triangleClipData[2] = C;
                        ClipEdgePlane(C, A);
                        triangleClipData[3] = edgeClipData[1];
                        triangleClipData[4] = triangleClipData[0];
                        triangleClipData[5] = triangleClipData[2];
                        return TriangleClipResult.ConvexQuad;
                    case EdgeClipResult.Clipped:
                        triangleClipData[2] = edgeClipData[0];
                        switch (ClipEdgePlane(C, A))
                        {
                            case EdgeClipResult.Culled:
                                // edgeClipData still holds the BC result because a Culled return
                                // writes nothing, so entry 1 is the BC crossing.
                                triangleClipData[2] = edgeClipData[1];
                                return TriangleClipResult.Triangle;
                            case EdgeClipResult.Retained:
                                triangleClipData[3] = C;
                                triangleClipData[4] = A;
                                triangleClipData[5] = triangleClipData[2];
                                return TriangleClipResult.ConvexQuad;
                            case EdgeClipResult.Clipped:
                                //shouldn't happen
                                return TriangleClipResult.Error;
                            default:
                                // also shouldn't happen
                                return  TriangleClipResult.Error;
                        }

                    default:
                        //shouldn't happen
                        return  TriangleClipResult.Error;
                }
            default:
                // for readablity
                return TriangleClipResult.Error;
        }
    }
}

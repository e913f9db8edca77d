/*
 * Builds a decal mesh from the geometry its box covers. Meshes under colliders that overlap a
 * sphere around the box are read, and their vertices are lifted slightly along their normals and
 * moved into box-local space. Triangles that fail a slope test against the box's forward are
 * dropped, and the rest are clipped against the six box faces. The survivors from every source
 * mesh are merged into one new mesh, with UVs taken from box-local x and y, normals carried over
 * and tangents computed. Rebuilds run every frame while the update flag is set, in the editor too.
 */
using PeyoteCore.Unity.Utilities;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer)), ExecuteInEditMode]
public class StaticDecal : MonoBehaviour
{
    //-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+

    protected static Vector4[] clipPlanes = new Vector4[6];

    private static Color gizmoColor = new Color( 0.25f, 0.5f, 1.0f );

    //-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-

    public LayerMask mask;

    private Transform tform;

    private MeshFilter meshFilter;

    private MeshRenderer meshRenderer;

    private Bounds bounds;

    private Vector3 scale;

    private float time;

    /// <summary>
    /// Transforms holding a MeshFilter under any overlapping collider; because this is a set, a
    /// transform reached through several colliders is processed only once.
    /// </summary>
    private HashSet<Transform> colliderTransforms = new HashSet<Transform>();

    /// <summary>
    /// The output vertex, index, UV and normal buffers accumulate across every source mesh and are
    /// cleared at the start of each rebuild.
    /// </summary>
    private List<Vector3> vertexBuffer = new List<Vector3>();

    private List<int> triangleBuffer = new List<int>();

    private List<Vector2> uvBuffer = new List<Vector2>();

    private List<Vector3> normalBuffer = new List<Vector3>();

    /// <summary>
    /// Maps each VertexData object already emitted to its index in vertexBuffer; it is cleared per
    /// source mesh, so vertices are shared only within one mesh.
    /// </summary>
    private Dictionary<VertexData, int> vertexMap = new Dictionary<VertexData, int>();

    /// <summary>
    /// When set, Update rebuilds the whole mesh every frame, including in edit mode.
    /// </summary>
    [SerializeField]
    private bool update = false;

    /// <summary>
    /// Distance that vertices are pushed along their normals, in multiples of the decal's z scale.
    /// </summary>
    [Range( 0.001f, 1.0f )]
    public float surfaceOffset = 0.001f;

    /// <summary>
    /// Sets the threshold slopeBias*2-1, which a face's dot product with forward must stay under; a
    /// value of 0.5 gives a threshold of 0.
    /// </summary>
    [Range( 0.00f, 1.0f )]
    public float slopeBias = 100.0f;

    //-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-+-

    private void Awake()
    {
        tform = transform;

        meshFilter = GetComponent<MeshFilter>();

        meshRenderer = GetComponent<MeshRenderer>();

        meshFilter.hideFlags = HideFlags.None;

        meshRenderer.hideFlags = HideFlags.None;

        meshRenderer.castShadows = false;

        meshRenderer.receiveShadows = false;

        bounds = new Bounds( Vector3.zero, tform.localScale );
    }

    private void Update()
    {
        if (update)
        {
            UpdateDecalMesh();
        }
    }

    private void OnDrawGizmos()
    {
        DrawGizmos(1.0f);
    }

    protected void UpdateDecalMesh()
    {
        // Empties the shared output buffers first, because BufferMeshData only appends to them.
        ClearMeshBuffers();

        scale = tform.localScale;

        bounds.size = scale;

        // Six planes, one per face of the decal's local unit cube: each is an axis normal with
        // distance 0.5. They match the box the gizmo draws and the -0.5..0.5 range the UVs assume.
        clipPlanes[0] = new Vector4( 0.0f, 0.0f, 1.0f, 0.5f );

        clipPlanes[1] = new Vector4( 0.0f, 1.0f, 0.0f, 0.5f );

        clipPlanes[2] = new Vector4( 0.0f, -1.0f, 0.0f, 0.5f );

        clipPlanes[3] = new Vector4( 1.0f, 0.0f, 0.0f, 0.5f );

        clipPlanes[4] = new Vector4( -1.0f, 0.0f, 0.0f, 0.5f );

        clipPlanes[5] = new Vector4( 0.0f, 0.0f, -1.0f, 0.5f );

        // The sphere radius is twice the largest local scale component; for example, scale (1,
        // 0.2, 3) gives a radius of 6.
        Collider[] overlaps = Physics.OverlapSphere( tform.position, Mathf.Max( new[] { scale.x, scale.y, scale.z }) * 2.0f, mask );

        for( int i = 0; i < overlaps.Length; ++i )

        {
            Collider collider = overlaps[i];

            // Collects the transforms of MeshFilters on the collider's object and its children;
            // the set drops repeats.
            MeshFilter[] filters = collider.GetComponentsInChildren<MeshFilter>();

            for( int k = 0; k < filters.Length; ++k )

            {
                if( filters[k] != null ) colliderTransforms.Add( filters[k].transform );
            }

            filters = collider.GetComponentsInChildren<MeshFilter>();

            for( int j = 0; j < filters.Length; ++j )

            {
                if( filters[j] != null ) colliderTransforms.Add( filters[j].transform );
            }
        }

        // Each transform holds a MeshFilter, found on the collider or its children.
        foreach(Transform meshTransform in colliderTransforms)
        {
            // Here meshFilter is a local for the source mesh and hides the field; the decal's own
            // filter is used again after the loop.
            MeshFilter meshFilter = meshTransform.GetComponent<MeshFilter>();

            if(meshFilter == null)

            {
                continue;
            }

            Mesh sourceMesh = meshFilter.sharedMesh;

            Vector3 forward = tform.forward;

            Vector3 offset = Vector3.zero;

            Vector3 normal;

            int[] triangles;

            int vertexCount;

            int triangleCount;

            int i1;

            int i2;

            int i3;

            List<int> triangleClipBuffer;

            List<int> triangleSourceBuffer = new List<int>();

            List<VertexData> vertexSourceBuffer = new List<VertexData>();

            List<VertexData> vertexClipBuffer = new List<VertexData>();

            Vector3[] vertices = sourceMesh.vertices;

            Vector3[] normals = sourceMesh.normals;

            Vector4[] tangents = sourceMesh.tangents;

            triangles = sourceMesh.triangles;

            triangleSourceBuffer = new List<int>(triangles);

            triangleClipBuffer = new List<int>();

            triangleCount = triangles.Length;

            vertexCount = vertices.Length;

            // Each vertex is pushed along its normal by surfaceOffset*scale.z, divided by the
            // source mesh's local scale so that TransformPoint cancels it out. For example,
            // surfaceOffset 0.001, scale.z 2 and a mesh scale of 2 give 0.001 locally and 0.002
            // after the transform. The point then moves into decal local space.
            for (int i = 0; i < vertexCount; ++i)
            {
                normal = normals[i] * surfaceOffset * scale.z;

                normal.x /= meshTransform.localScale.x;

                normal.y /= meshTransform.localScale.y;

                normal.z /= meshTransform.localScale.z;

                offset = meshTransform.TransformPoint( vertices[i] + normal );

                offset = tform.InverseTransformPoint( offset );

                // Keeps the source vertex index i, so that normals can still be looked up for
                // vertices after clipping.
                vertexSourceBuffer.Add( new VertexData( offset.x, offset.y, offset.z, i ) );
            }

            for (int i = 0; i < triangleCount; i += 3)
            {
                i1 = triangles[i];

                i2 = triangles[i + 1];

                i3 = triangles[i + 2];

                // The face normal is the normalised sum of its three vertex normals, taken into
                // world space before the dot product with the decal's forward.
                Vector3 faceNormal = Vector3.Normalize( normals[i1] + normals[i2] + normals[i3] );

                float slopeAngle = Vector3.Dot( forward, meshTransform.TransformDirection( faceNormal ) );

                // Only faces with a dot product below slopeBias*2-1 survive. With slopeBias 0.5
                // the limit is 0, which keeps faces pointing against forward; with slopeBias 1,
                // only faces whose dot product reaches 1 are dropped.
                if ( slopeAngle < ( ( slopeBias * 2.0f ) - 1.0f ) )
                {
                    triangleClipBuffer.Add( i1 );

                    triangleClipBuffer.Add( i2 );

                    triangleClipBuffer.Add( i3 );
                }
            }

            triangleSourceBuffer = triangleClipBuffer;

            triangleClipBuffer = new List<int>();

            // Clips against one plane per pass; the output of each pass becomes the input of the
            // next, so the six planes apply in sequence to the same geometry.
            for( int i = 0; i < clipPlanes.Length; ++i )

            {
                // GeoClipper takes its plane through static fields, which must be set before each
                // ClipTrianglePlane call.
                GeoClipper.clipPlane = new Vector3( clipPlanes[i].x, clipPlanes[i].y, clipPlanes[i].z );

                GeoClipper.planeDelta = clipPlanes[i].w;

                triangleCount = triangleSourceBuffer.Count;

                for( int j = 0; j < triangleCount; j += 3 )

                {
                    i1 = triangleSourceBuffer[j];

                    i2 = triangleSourceBuffer[j + 1];

                    i3 = triangleSourceBuffer[j + 2];

                    VertexData data0 = vertexSourceBuffer[i1];

                    VertexData data1 = vertexSourceBuffer[i2];

                    VertexData data2 = vertexSourceBuffer[i3];

                    TriangleClipResult result = GeoClipper.ClipTrianglePlane( data0, data1, data2 );

                    // Results not listed here add nothing, which removes that triangle from later
                    // passes.
                    switch( result )

                    {
                        case TriangleClipResult.Triangle:

                        {
                            // New indices start at the current clip buffer size; for example, with
                            // 9 vertices already present, this triangle gets indices 9, 10 and 11.
                            vertexCount = vertexClipBuffer.Count;

                            vertexClipBuffer.Add( GeoClipper.triangleClipData[0] );

                            vertexClipBuffer.Add( GeoClipper.triangleClipData[1] );

                            vertexClipBuffer.Add( GeoClipper.triangleClipData[2] );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            break;
                        }
                        // A quad result arrives as six vertices forming two triangles, which are
                        // appended as-is with consecutive indices.
                        case TriangleClipResult.ConvexQuad:

                        {
                            vertexCount = vertexClipBuffer.Count;

                            VertexData vert0 = GeoClipper.triangleClipData[0];

                            VertexData vert1 = GeoClipper.triangleClipData[1];

                            VertexData vert2 = GeoClipper.triangleClipData[2];

                            VertexData vert3 = GeoClipper.triangleClipData[3];

                            VertexData vert4 = GeoClipper.triangleClipData[4];

                            VertexData vert5 = GeoClipper.triangleClipData[5];

                            vertexClipBuffer.Add( vert0 );

                            vertexClipBuffer.Add( vert1 );

                            vertexClipBuffer.Add( vert2 );

                            vertexClipBuffer.Add( vert3 );

                            vertexClipBuffer.Add( vert4 );

                            vertexClipBuffer.Add( vert5 );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            triangleClipBuffer.Add( vertexCount++ );

                            break;
                        }

                        case TriangleClipResult.Error:

                        {
                            Debug.Log( "Error X" );

                            break;
                        }
                    }
                }

                // Swaps the buffers: the clipped vertices and indices become the next pass's
                // input, and fresh lists receive its output.
                vertexSourceBuffer = vertexClipBuffer;

                vertexClipBuffer = new List<VertexData>();


                triangleSourceBuffer = triangleClipBuffer;

                triangleClipBuffer = new List<int>();
            }

            // Appends this mesh's surviving geometry to the shared output buffers, so all source
            // meshes merge into one decal mesh.
            BufferMeshData( vertexSourceBuffer, triangleSourceBuffer, normals, tangents, meshTransform );
        }

        // This is the decal's own MeshFilter field. The previously built mesh is destroyed
        // immediately, which also works in edit mode, before a new one replaces it.
        Mesh decalMesh = meshFilter.sharedMesh;

        if (decalMesh != null)

        {
            DestroyImmediate(decalMesh);
        }

        decalMesh = new Mesh();

        // Vertices are assigned before triangles so the indices are valid. Tangents come last
        // because CalculateMeshTangents reads triangles, vertices, UVs and normals back from the
        // mesh.
        decalMesh.vertices = vertexBuffer.ToArray();

        decalMesh.triangles = triangleBuffer.ToArray();

        decalMesh.normals = normalBuffer.ToArray();

        decalMesh.uv = uvBuffer.ToArray();

        CalculateMeshTangents( decalMesh );

        // The vertices lie in the decal's local unit cube; the renderer scales the bounds with the
        // transform.
        decalMesh.bounds = new Bounds( Vector3.zero, Vector3.one );

        meshFilter.sharedMesh = decalMesh;
    }

    /// <summary>
    /// Emits each referenced vertex once per source mesh and appends an index for every triangle
    /// corner. The position is the decal-local point, the UV is its x and y shifted by 0.5, and the
    /// normal is the source normal carried through world space into decal space.
    /// </summary>
    private void BufferMeshData( List<VertexData> vertices, List<int> triangles, Vector3[] normals, Vector4[] tangents, Transform meshTransform )
    {

        vertexMap.Clear();

        {
            int triangleCount = triangles.Count;
            int triangleIndex;

            bool found;

            VertexData data;

            for( int i = 0; i < triangleCount; ++i )

            {
                found = false;

                triangleIndex = triangles[i];

                data = vertices[triangleIndex];

                // VertexData defines no equality, so == matches only the same object; a vertex is
                // reused only when that object appears again in the index list.
                foreach( VertexData vert in vertexMap.Keys )

                {
                    if( data == vert )

                    {
                        triangleIndex = vertexMap[vert];

                        found = true;

                        break;
                    }
                }

                if(!found)

                {
                    triangleIndex = vertexBuffer.Count;

                    vertexBuffer.Add( data.xyz );

                    // Maps the box's -0.5..0.5 range to 0..1; for example, x -0.5 gives u 0 and x
                    // 0.25 gives u 0.75. z plays no part.
                    Vector2 uv = new Vector2( data.x + 0.5f, data.y + 0.5f );

                    uvBuffer.Add( uv );

                    // data.index points into the source mesh's normals, so every emitted vertex
                    // needs an index that is valid for that array.
                    Vector3 normal = normals[data.index];

                    normal = meshTransform.TransformDirection( normal );

                    normal = tform.InverseTransformDirection( normal );

                    normalBuffer.Add( normal );

                    vertexMap.Add( data, triangleIndex );
                }

                triangleBuffer.Add( triangleIndex );
            }
        }
    }

    private void ClearMeshBuffers()
    {
        colliderTransforms.Clear();

        vertexBuffer.Clear();

        normalBuffer.Clear();

        uvBuffer.Clear();

        triangleBuffer.Clear();
    }

    /// <summary>
    /// Draws the decal box as a unit cube under the transform matrix, so it appears at the
    /// transform's scale: a translucent fill at a fifth of alpha, a solid wire outline and a
    /// direction arrow. Gizmos.matrix is restored afterwards.
    /// </summary>
    private void DrawGizmos( float alpha )
    {
        Transform tform = transform;

        Matrix4x4 savedMtx = Gizmos.matrix;

        Gizmos.matrix = tform.localToWorldMatrix;

        Gizmos.color = ColorHelpers.SetAlpha( gizmoColor, alpha * 0.2f );

        Gizmos.DrawCube( Vector3.zero, Vector3.one );

        Gizmos.color = ColorHelpers.SetAlpha( gizmoColor, alpha );

        Gizmos.DrawWireCube( Vector3.zero, Vector3.one );

        DebugUtility.DrawArrow( Vector3.zero, Quaternion.identity, 1.0f, 0.33f, 45.0f, gizmoColor, true, null );

        Gizmos.matrix = savedMtx;
    }

    /// <summary>
    /// Computes per-vertex tangents from UV gradients. Each triangle's position edges are solved
    /// against its UV edges for a u direction (sdir) and a v direction (tdir), which are summed
    /// into every vertex the triangle touches.
    /// </summary>
    public void CalculateMeshTangents(Mesh mesh)
    {
        int[] triangles = mesh.triangles;

        Vector3[] vertices = mesh.vertices;

        Vector2[] uv = mesh.uv;

        Vector3[] normals = mesh.normals;

        int triangleCount = triangles.Length;

        int vertexCount = vertices.Length;

        Vector3[] tan1 = new Vector3[vertexCount];

        Vector3[] tan2 = new Vector3[vertexCount];

        Vector4[] tangents = new Vector4[vertexCount];

        for (long a = 0; a < triangleCount; a += 3)

        {
            long i1 = triangles[a + 0];

            long i2 = triangles[a + 1];

            long i3 = triangles[a + 2];

            Vector3 v1 = vertices[i1];

            Vector3 v2 = vertices[i2];

            Vector3 v3 = vertices[i3];

            Vector2 w1 = uv[i1];

            Vector2 w2 = uv[i2];

            Vector2 w3 = uv[i3];

            float x1 = v2.x - v1.x;

            float x2 = v3.x - v1.x;

            float y1 = v2.y - v1.y;

            float y2 = v3.y - v1.y;

            float z1 = v2.z - v1.z;

            float z2 = v3.z - v1.z;

            float s1 = w2.x - w1.x;

            float s2 = w3.x - w1.x;

            float t1 = w2.y - w1.y;

            float t2 = w3.y - w1.y;

            // r inverts the UV determinant; for example, UV edges (1,0) and (0,1) give r = 1, so
            // sdir equals the first position edge and tdir the second.
            float r = 1.0f / (s1 * t2 - s2 * t1);

            Vector3 sdir = new Vector3( (t2 * x1 - t1 * x2) * r, (t2 * y1 - t1 * y2) * r, (t2 * z1 - t1 * z2) * r );

            Vector3 tdir = new Vector3( (s1 * x2 - s2 * x1) * r, (s1 * y2 - s2 * y1) * r, (s1 * z2 - s2 * z1) * r );

            tan1[i1] += sdir;

            tan1[i2] += sdir;

            tan1[i3] += sdir;

            tan2[i1] += tdir;

            tan2[i2] += tdir;

            tan2[i3] += tdir;
        }

        for (long a = 0; a < vertexCount; a++)

        {
            Vector3 n = normals[a];

            Vector3 t = tan1[a];

            // Makes the summed u direction perpendicular to the normal and of unit length.
            Vector3.OrthoNormalize( ref n, ref t );

            tangents[a].x = t.x;

            tangents[a].y = t.y;

            tangents[a].z = t.z;

            // w stores handedness: -1 when the cross product of normal and tangent opposes the
            // summed v direction, as with mirrored UVs, and 1 otherwise.
            tangents[a].w = (Vector3.Dot( Vector3.Cross( n, t), tan2[a]) < 0.0f) ? -1.0f : 1.0f;
        }

        mesh.tangents = tangents;
    }
}

/// <summary>
/// A position in decal local space plus the index of the source vertex whose normal it reuses.
/// </summary>
public class VertexData
{
    public float x;

    public float y;

    public float z;

    public int index;

    public VertexData( float x, float y, float z, int index )

    {
        this.x = x;

        this.y = y;

        this.z = z;

        this.index = index;
    }

    public Vector3 xyz
    {
        get { return new Vector3( x, y, z ); }
    }
}

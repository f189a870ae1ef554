using UnityEngine;

/// <summary>
/// Builds a mesh from the two triangles of the land patch under this object, drawn just above the
/// terrain.
/// </summary>
public class TerrainQuad : MonoBehaviour
{

    /// <summary>
    /// This lift keeps the quad from z-fighting with the terrain surface.
    /// </summary>
    const float offsetY = 0.01f;
    public Vector2 offset; //set these as needed
    public Vector2 tiling = Vector2.one;

    Vector3[] vertices = new Vector3[6];
    Vector2[] uvs = new Vector2[6];
    /// <summary>
    /// Six unshared vertices give each triangle its own flat normal.
    /// </summary>
    int[] triangles = new int[] { 0, 1, 2, 3, 4, 5 };
    Vector3[] normals = new Vector3[6];

    public Mesh mesh { get; private set; }
    public MeshFilter meshFilter { get; private set; }
    public MeshRenderer meshRenderer { get; private set; }

    protected virtual void Awake()
    {
        //create points for mesh
        meshFilter = GetComponent<MeshFilter>();
        meshRenderer = GetComponent<MeshRenderer>();
        mesh = new Mesh();
        // Vertices must be assigned before triangles, because Unity rejects indices beyond the
        // vertex count.
        mesh.vertices = vertices;
        mesh.triangles = triangles;
        mesh.MarkDynamic(); //optimise it for fast updates, see http://docs.unity3d.com/Documentation/ScriptReference/Mesh.MarkDynamic.html
        meshFilter.sharedMesh = mesh;
    }

    protected virtual void Start() //adding this means it doesn't mess up the tiling when OnEnable is called before LandPatches generated and wrongly redisplays old values
    {
        project();
    }

    protected virtual void OnEnable()
    {
        project(); //call whenever re-enabling game object so it displays things correctly
    }

    public void project()
    {
        //get parent
        LandPatch parent = GameController.Instance.park.getTerrain(transform.position);
        if (parent == null)
        {
            // With no patch underneath, the quad is only hidden and the old mesh data stays.
            meshRenderer.enabled = false;
            return;
        }
        meshRenderer.enabled = true;

        //make sure it is at height of landpatch
        Vector3 p = transform.position;
        // The height is moved before converting vertices, so the local positions are measured from
        // the new height.
        p.y = parent.getLowestHeight();
        transform.position = p;

        //convert vertex positions to local space
        Vector3 vert0 = transform.InverseTransformPoint(parent.Triangles[0].vertices[0]) + Vector3.up * offsetY;
        Vector3 vert1 = transform.InverseTransformPoint(parent.Triangles[0].vertices[1]) + Vector3.up * offsetY;
        Vector3 vert2 = transform.InverseTransformPoint(parent.Triangles[0].vertices[2]) + Vector3.up * offsetY;
        Vector3 vert3 = transform.InverseTransformPoint(parent.Triangles[1].vertices[0]) + Vector3.up * offsetY;
        Vector3 vert4 = transform.InverseTransformPoint(parent.Triangles[1].vertices[1]) + Vector3.up * offsetY;
        Vector3 vert5 = transform.InverseTransformPoint(parent.Triangles[1].vertices[2]) + Vector3.up * offsetY;

        //return if no vertex position had changed
        if (vert0 == vertices[0]
            && vert1 == vertices[1]
            && vert2 == vertices[2]
            && vert3 == vertices[3]
            && vert4 == vertices[4]
            && vert5 == vertices[5])
            return;

        //set mesh vertices
        vertices[0] = vert0;
        vertices[1] = vert1;
        vertices[2] = vert2;
        vertices[3] = vert3;
        vertices[4] = vert4;
        vertices[5] = vert5;

        //transform uvs
        Vector2 offsetTiling = Vector2.Scale(offset, new Vector2(1.0f / tiling.x, 1.0f / tiling.y)); //fix for when the offset reads wrong based on the tiling parameter since it works on default tiling values (e.g if it's 2,1, you need to move the offset which is relative to the 2,1 by 1, not 0.5)
        uvs[0] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[0].uv[0]), tiling);
        uvs[1] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[0].uv[1]), tiling);
        uvs[2] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[0].uv[2]), tiling);
        uvs[3] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[1].uv[0]), tiling);
        uvs[4] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[1].uv[1]), tiling);
        uvs[5] = Vector2.Scale(offsetTiling + inverseTransformUV(parent.Triangles[1].uv[2]), tiling);

        //get normals
        normals[0] = -parent.Triangles[0].normal;
        normals[1] = -parent.Triangles[0].normal;
        normals[2] = -parent.Triangles[0].normal;
        normals[3] = -parent.Triangles[1].normal;
        normals[4] = -parent.Triangles[1].normal;
        normals[5] = -parent.Triangles[1].normal;

        //set mesh data
        mesh.vertices = vertices;
        mesh.uv = uvs;
        mesh.normals = normals;

        //recalculate bounds
        mesh.RecalculateBounds();
    }

    protected virtual void OnDestroy()
    {
        // A mesh created in code is not freed with the GameObject, so it is destroyed here.
        Object.Destroy(mesh);
    }

    /// <summary>
    /// Rotates and scales a terrain UV about the tile centre (0.5,0.5) into this quad's local
    /// orientation, treating u,v as x,z.
    /// </summary>
    Vector2 inverseTransformUV(Vector2 input)
    {
        Vector3 input3D = new Vector3(input.x, 0, input.y); //convert 2d position to x,0,z
        input3D -= new Vector3(0.5f, 0, 0.5f);
        input3D = transform.InverseTransformVector(input3D);
        input3D += new Vector3(0.5f, 0, 0.5f);
        return new Vector2(input3D.x, input3D.z); //convert to other way
    }
}

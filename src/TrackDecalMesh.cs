/*
 * Builds an n by n patch that copies part of a segment's top surface, raised slightly along the
 * surface normals, as its own rendered child object. GenerateIndicesAndUVs must run first. The
 * static sizes, UVs and triangles it sets are shared by every decal and are read by the
 * constructor.
 */
using UnityEngine;

public class TrackDecalMesh
{
   	/// <summary>
   	/// Distance each vertex is lifted along its top normal, so the decal sits above the track
   	/// surface.
   	/// </summary>
   	const float yOffset = 0.3f;
   	private GameObject tdm;
   	private TrackSegment topSegment;
    public static Vector2[] uvs;
    public static int[] tris;
	public  Vector3[] verts;
	public  Vector3[] normals;
    private static int numHQuads;
    private static int numVQuads;
    private static int numHVerts;
    private static int numVVerts;
    private static int numTris;
    private static int numTriIndices;
    public Material mat;
	
    private Mesh mesh;

	/// <summary>
	/// Sets the sizes of the n x n patch that GenerateVerts walks, and its UVs and triangles, wound
	/// as the track's.
	/// </summary>
	public static void GenerateIndicesAndUVs(int n)
	{
		numHQuads = n;
		numVQuads = n;
		numHVerts = n + 1;
		numVVerts = n + 1;
		numTris = n * n * 2;
		numTriIndices = numTris * 3;
		uvs = TrackSegment.GridUVs(n, n, 1f / n, 1f / n);
		tris = TrackSegment.GridTriangles(n, n, false);
	}

	public TrackDecalMesh(TrackSegment ts_, Transform parent_, Material mat_)
	{
        tdm = new GameObject();
		topSegment = ts_;
        tdm.name = "decal" + ts_._index;
		GenerateVerts();
		mat = mat_;
        tdm.transform.parent = parent_;
		GenerateMesh();
	}
	
	void GenerateVerts()
	{
    	verts = new Vector3[numHVerts*numVVerts];
    	normals = new Vector3[numHVerts*numVVerts];
		
		// Centres the patch along the segment. With 20 rows and n = 4, it starts at row 8 and
		// copies rows 8 to 12.
		int startIndex = topSegment._numVQuads/2-numHQuads/2;
    	for(int vvert = startIndex, decalvert = 0; decalvert < numHVerts*numVVerts; vvert ++,decalvert+= numHVerts)
    	{
			for(int hvert = 0; hvert < numHVerts; hvert++)
			{
				// The decal's row width numHVerts is also used as the stride into the segment's
				// arrays, so n + 1 must equal the segment's vertices per row.
				normals[hvert+decalvert] = topSegment._topNormals[vvert*numHVerts+hvert];
				verts[hvert+decalvert] = topSegment._verts[vvert*numHVerts+hvert]+normals[hvert+decalvert]*yOffset;
			}
    	}
	}
	
	void GenerateMesh()
	{
        mesh = new Mesh();
        mesh.name = "decal_" + topSegment._index;
        mesh.Clear();
        mesh.vertices = verts;
		mesh.uv = uvs;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
        MeshFilter mf = tdm.AddComponent<MeshFilter>();
        mf.mesh = mesh;

        MeshRenderer mr = tdm.AddComponent<MeshRenderer>();
        mr.material = mat;
	}
	
	public void Clear()
	{
		Object.Destroy(mesh);
		Object.Destroy(tdm);
	}
}

/*
 * Builds two tubes that run along the left and right edges of one track segment. The constructor
 * samples the segment's frame at each row and stores one ring of vertices per row for each side.
 * GenerateMesh then wraps those vertices in two child objects, using the static UVs and triangles
 * that all borders share. GenerateIndicesAndUVs must run first with the segment's row count,
 * because those shared arrays have to match each border's vertex count. Clear reads fields that
 * only GenerateMesh fills.
 */
using UnityEngine;

public class TrackBorder
{
	/// <summary>
	/// Radius of each tube. The tube centre sits this far outside the track edge, so each ring
	/// touches the edge.
	/// </summary>
	const float borderRadius  = 1.5f;
	const float borderTexRepeat = 4f;
	
	private TrackSegment ts;
	
	//track border
	public Vector3[] borderVertsLeft;
	public Vector3[] borderVertsRight;
	
	public static Vector2[] borderUVsLeft;
	public static Vector2[] borderUVsRight;
	public static int[] borderTris;
	
	private GameObject borderMeshLeft;
	private GameObject borderMeshRight;
	private Mesh leftMesh;
	private Mesh rightMesh;
	
	/// <summary>
	/// Fills the shared UVs and triangles for rings of numBorderHQuads + 1 points over numVQuads + 1
	/// rows, wound to face out of the tube. The texture repeats borderTexRepeat times along a
	/// segment, mirrored on the right tube.
	/// </summary>
	public static void GenerateIndicesAndUVs(int numVQuads)
	{
		borderUVsLeft = TrackSegment.GridUVs(numBorderHQuads, numVQuads, 1f / numBorderHQuads, borderTexRepeat / numVQuads);
		borderUVsRight = TrackSegment.GridUVs(numBorderHQuads, numVQuads, -1f / numBorderHQuads, borderTexRepeat / numVQuads);
		borderTris = TrackSegment.GridTriangles(numBorderHQuads, numVQuads, true);
	}

	public TrackBorder(TrackSegment ts_)
	{
		ts = ts_;
		Generate();
	}

	/// <summary>
	/// Number of quads around each tube. Each ring stores one extra point so the seam vertex can
	/// carry its own UV. If this changes after GenerateIndicesAndUVs has run, the shared arrays no
	/// longer match new borders.
	/// </summary>
	public static int numBorderHQuads = 6;
	void Generate()
	{
		int numVQuads = ts._numVQuads;
		int numVPoints = numVQuads+1;
		int numBorderHPoints = numBorderHQuads+1;
		
		int numborderVerts = numBorderHPoints*numVPoints;
		
	   	borderVertsLeft = new Vector3[numborderVerts];
    	borderVertsRight = new Vector3[numborderVerts]; 
		
    	for(int vert = 0; vert < numVPoints; vert++)
    	{
			Vector3 normal = Vector3.up;
			Vector3 baseLine = Vector3.right;
			Vector3 forward = Vector3.forward;
			
			// The last row has no row data of its own, so it takes the segment end point's normal
			// and the previous row's forward direction.
			if(vert < (numVPoints-1))
			{
				normal = ts.getNormalAt(vert);
				baseLine = ts.getBaseLineAt(vert);
				forward = ts.getForwardAt(vert);
			}
			else
			{
				normal = ts.endPoint.normal;
				baseLine = ts.getBaseLineAt(vert);
				forward = ts.getForwardAt(vert-1);
			}
			
			// Half the track width. With a quad width of 2 and 5 horizontal quads, the origins lie
			// 5 units to either side of the row centre.
			Vector3 quadOriginLeft = ts.getPosAt(vert) - baseLine * ts._quadWidth * ts._numHQuads/2;
			Vector3 quadOriginRight = ts.getPosAt(vert) + baseLine * ts._quadWidth * ts._numHQuads/2;
			
			GenerateBorderVerts(vert, quadOriginLeft, quadOriginRight, normal, baseLine, forward);
    	}
	}
	
	void GenerateBorderVerts(int line ,Vector3 originLeft, Vector3 originRight, Vector3 normal, Vector3 baseLine, Vector3 forward)
	{
		int numBorderHPoints = numBorderHQuads+1;
		// Rows are laid end to end. With 6 quads, row 3 fills indices 21 to 27.
		int quadStartIndex = line * numBorderHPoints;
		Vector3 borderCenterLeft = originLeft - baseLine * borderRadius;
		Vector3 borderCenterRight = originRight + baseLine * borderRadius;
		
		// With 6 quads the step is 60 degrees. Point 6 turns a full 360 degrees and lands on point
		// 0, which closes the ring.
		float angleStep = 360/((float)numBorderHQuads);
		for(int point = 0; point < numBorderHPoints; point++)
		{
			Quaternion quatAngleLeft = Quaternion.AngleAxis(angleStep*point, forward);
			// At angle 0 this direction points back toward the track, so point 0 sits on the track
			// edge. The right side starts from -baseLine for the same reason.
			Vector3 voffsetDirLeft = quatAngleLeft*baseLine;
			Vector3 pointPosLeft = borderCenterLeft + voffsetDirLeft*borderRadius;
			borderVertsLeft[quadStartIndex+point] = pointPosLeft;

			Quaternion quatAngleRight = Quaternion.AngleAxis(angleStep*point, forward);
			Vector3 voffsetDirRight = quatAngleRight*-baseLine;
			Vector3 pointPosRight = borderCenterRight + voffsetDirRight*borderRadius;
			borderVertsRight[quadStartIndex+point] = pointPosRight;
		}	
	}
	
	public void GenerateMesh(Transform parent_, Material mat_)
	{	
		borderMeshLeft = new GameObject("borderLeft"+ts._index);
		borderMeshRight = new GameObject("borderRight"+ts._index);
		borderMeshLeft.transform.parent = parent_;
		borderMeshRight.transform.parent = parent_;
		
        leftMesh = new Mesh();
        leftMesh.Clear();
        leftMesh.name = "borderMeshLeft"+ts._index;
        // Vertices are set before triangles so the indices are checked against a complete vertex
        // array. Normals are then computed from the finished triangles.
        leftMesh.vertices = borderVertsLeft;
        leftMesh.uv = borderUVsLeft;
        leftMesh.triangles = borderTris;
        leftMesh.RecalculateNormals();
        leftMesh.RecalculateBounds();
        MeshFilter mfleft = borderMeshLeft.AddComponent<MeshFilter>();
        mfleft.mesh = leftMesh;



        rightMesh = new Mesh();
        rightMesh.Clear();
        rightMesh.name = "borderMeshRight" + ts._index;
        rightMesh.vertices = borderVertsRight;
        rightMesh.uv = borderUVsRight;
        rightMesh.triangles = borderTris;
        rightMesh.RecalculateNormals();
        rightMesh.RecalculateBounds();
        MeshFilter mfright = borderMeshRight.AddComponent<MeshFilter>();
        mfright.mesh = rightMesh;

        MeshRenderer mr = borderMeshLeft.AddComponent<MeshRenderer>();
        mr.castShadows = false;
        mr.receiveShadows = false;
        mr.material = mat_;

        MeshRenderer mr2 = borderMeshRight.AddComponent<MeshRenderer>();
        mr2.castShadows = false;
        mr2.receiveShadows = false;
        mr2.material = mat_;
	}
	
	public void Clear()
	{
		// GenerateMesh must have run first, because it creates these objects and meshes.
		Object.Destroy(borderMeshLeft.GetComponent<MeshRenderer>());
		Object.Destroy(borderMeshLeft.GetComponent<MeshFilter>());
		Object.Destroy(leftMesh);
		
		Object.Destroy(borderMeshRight.GetComponent<MeshRenderer>());
		Object.Destroy(borderMeshRight.GetComponent<MeshFilter>());
		Object.Destroy(rightMesh);
		
		Object.Destroy(borderMeshLeft);
		Object.Destroy(borderMeshRight);
	}
}

/*
 * Builds one piece of the track surface as a row-major grid of _numVQuads + 1 rows, each
 * _numHQuads + 1 vertices across, with the grid sizes read from TrackGenerator. The constructor
 * starts from the predecessor's endPoint. generateSegment then walks that point forward row by
 * row, easing bend, slope and concavity from the predecessor's values to this segment's. After
 * that a TrackBorder and a lowered, mirrored bottom grid are built. The UV and triangle arrays are
 * static, and _topNormals stays null until a top TrackSegmentMesh fills it. The getters derive
 * positions, normals, forward and sideways directions from the vertex rows.
 */
using UnityEngine;

public class TrackSegment {

	public const int EMPTY_FLAG = 0;
	public const int LOOPING_FLAG = 1;
	public const int SCREW_FLAG = 2;
	
	
	protected string _name;
	public int _numHQuads;
	public int _numVQuads;
	public int _index;
	public float _quadWidth;
	public float _width;
	public float _quadLength;
	
	private TrackSegment _previous;
	public float _bend;
	public float _slope;
	public float _concave;
	protected int _flag;

	/// <summary>
	/// Vertex i of row j sits at j * (_numHQuads + 1) + i; rows run along the track, and i runs
	/// from the left edge to the right.
	/// </summary>
	public Vector3[] _verts;
	public Vector3[] _bottomVerts;

	/// <summary>
	/// Filled only by generateTriangleIndices; a single array serves every segment, since each
	/// segment reads its grid size from the same TrackGenerator.
	/// </summary>
	public static Vector2[] _uvs;
	public static int[] _tris;
	/// <summary>
	/// Null until a TOP TrackSegmentMesh copies its recalculated normals here; getNormalAt(line, x)
	/// reads it.
	/// </summary>
	public Vector3[] _topNormals;
	
	public float trackTextureLength = 20;
	
	/// <summary>
	/// Moved along as rows are built, so after construction it holds the pose at the last row,
	/// where the next segment begins.
	/// </summary>
	public TrackPoint endPoint;

	public TrackBorder border;

	public TrackSegment(int index_, TrackSegment predecessor_, float curve_, float slope_, float concave_, int flag_) {
		_topNormals = null;
		_slope = slope_;
		_bend = curve_;
		_concave = concave_;
		_previous = predecessor_;
		_index = index_;
		_name = "TrackSegment #" + _index;
		_quadWidth = TrackGenerator.instance()._quadWidth;
		_quadLength = TrackGenerator.instance()._quadLength;
		_numHQuads = TrackGenerator.instance()._numHQuads;
		_numVQuads = TrackGenerator.instance()._numVQuads;
		_width = _quadWidth * _numHQuads;
		
		
		
		// The first segment starts at the origin heading forward, with its rows laid out along
		// Vector3.right.
		if(_previous != null) {
			endPoint = new TrackPoint(_previous.endPoint);
		} else {
			endPoint = new TrackPoint(Vector3.zero, Vector3.forward, Vector3.right);
		}
		generateSegment(endPoint);
		border = new TrackBorder(this);
		
		// Runs after generateSegment because it reads the finished _verts.
		generateBottom();
	}
	
	public string name() {
		return _name;
	}

	private void generateSegment(TrackPoint start_) {
		int vertSideCount = _numHQuads + 1;
		int vertBuildingCount = _numVQuads + 1;
		int MAX_BUFFER_COUNT = vertSideCount * vertBuildingCount;
		_verts = new Vector3[MAX_BUFFER_COUNT];
		
		float bend_ = 0.0f;
		float slope_ = 0.0f;
		float concave_ = 0;
		
		if(_previous != null) {
			bend_ = _previous._bend;
			slope_ = _previous._slope;
			concave_ = _previous._concave;
		}
		// Each property moves by an even step per row and reaches this segment's value at the last
		// row. For example, a previous bend of 0, a bend of 10 and 5 row quads give a step of 2.
		float concaveAt = concave_;
		float concaveStep = (_concave - concave_) / _numVQuads;

		float bendAt = bend_;
		float bendStep = (_bend - bend_) / _numVQuads;
		
		float slopeAt = slope_;
		float slopeStep = (_slope - slope_) / _numVQuads;
	
		// With no predecessor, row 0 is built here. bendAt is advanced once extra, so row j of the
		// first segment rotates by (j + 1) * bendStep, and row 0 gets no concavity because
		// concave_ is 0.
		if(_previous == null) {
			// Offsets start half the track width left of centre: 4 quads of width 2 give -4, -2,
			// 0, 2, 4.
			float tmp = -_numHQuads * 0.5f * _quadWidth;
			bendAt += bendStep;
			concaveAt = concave_;

			// Sine over 0 to pi across the row leaves both edges flat and lifts the centre by
			// concaveAt along the normal; with 4 quads the factors are 0, 0.71, 1, 0.71 and about
			// 0.
			float innerStep  = Mathf.PI / _numHQuads;
			float angle = 0;
			for(int i = 0; i < vertSideCount; i++) {
				float val  = concaveAt * Mathf.Sin(angle);
				angle += innerStep;
				
				_verts[i] = endPoint.pos + endPoint.baseLine * tmp;
				_verts[i] += endPoint.normal * val;

				tmp += _quadWidth;
			}
		} else {
			// Reuses the predecessor's last row as row 0, so neighbouring meshes share an edge.
			int idx = MAX_BUFFER_COUNT - vertSideCount;
			for(int i = 0; i < vertSideCount; i++) {
				_verts[i] = _previous._verts[idx + i];
			}
		}
		
		for(int j = 1; j < vertBuildingCount; j++) {
 			bendAt += bendStep;
			slopeAt += slopeStep;
			endPoint.Rotate(bendAt, slopeAt, -bendAt);
			
			// Steeper rows advance less: a quadLength of 4 and a slopeAt of 0.5 give a movement of
			// 1.8 and a step of 2.2.
			float movement = _quadLength * slopeAt * 0.9f;
			endPoint.Move(_quadLength - movement);

			float tmp = -_numHQuads * 0.5f * _quadWidth;
			concaveAt += concaveStep;

			float innerStep  = Mathf.PI / _numHQuads;
			float angle = 0;
			for(int i = 0; i < vertSideCount; i++) {
				int idx = j * vertSideCount + i;
				float val  = concaveAt * Mathf.Sin(angle);
				angle += innerStep;
				
				_verts[idx] = endPoint.pos + endPoint.baseLine * tmp;
				_verts[idx] += endPoint.normal * val;

				tmp += _quadWidth;
			}
		}
	}
	
	/// <summary>
	/// Mirrors each row left to right and drops it 0.5 units. Because the column order is reversed,
	/// the shared triangle list winds the other way, so the bottom faces away from the top.
	/// </summary>
	private void generateBottom() {

		_bottomVerts = new Vector3[_verts.Length];
		
		for(int vc = 0; vc < _numVQuads + 1; vc++) {
			for(int i = 0; i < _numHQuads + 1; i++) {
				int idx = vc * (_numHQuads+1) + i;
				int idx2 = vc * (_numHQuads+1) + (_numHQuads-i);

				Vector3 tmp = _verts[idx2];
				tmp.y -= 0.5f;
				_bottomVerts[idx] = tmp;
			}
		}
	}
	
	/// <summary>
	/// Fills the UVs and triangles that every segment shares, and the borders' through TrackBorder.
	/// The texture repeats every trackTextureLength rows along the track.
	/// </summary>
	public void generateTriangleIndices() {
		// Every segment uses this same array, so v runs from 0 to _numVQuads / trackTextureLength
		// within each segment rather than carrying on from the previous one.
		_uvs = GridUVs(_numHQuads, _numVQuads, 1f / _numHQuads, 1f / trackTextureLength);
		_tris = GridTriangles(_numHQuads, _numVQuads, false);
		TrackBorder.GenerateIndicesAndUVs(_numVQuads);
	}

	/// <summary>
	/// UVs for rows of cols + 1 vertices, rows + 1 rows: column i of row j gets (i * uStep, j * vStep).
	/// </summary>
	public static Vector2[] GridUVs(int cols, int rows, float uStep, float vStep) {
		Vector2[] uvs = new Vector2[(cols + 1) * (rows + 1)];
		for(int j = 0; j <= rows; j++) {
			for(int i = 0; i <= cols; i++) {
				uvs[j * (cols + 1) + i] = new Vector2(i * uStep, j * vStep);
			}
		}
		return uvs;
	}

	/// <summary>
	/// Two triangles per quad of the same grid. Unflipped, a grid whose rows run forward and whose
	/// columns run right faces up; flipped, the winding is reversed.
	/// </summary>
	public static int[] GridTriangles(int cols, int rows, bool flip) {
		int[] tris = new int[cols * rows * 6];
		int t = 0;
		for(int j = 0; j < rows; j++) {
			for(int i = 0; i < cols; i++) {
				// For cols 2, quad 0 unflipped gives (0, 3, 1) and (3, 4, 1); flipped, it gives
				// (0, 1, 3) and (1, 4, 3), the reverse winding.
				int here = j * (cols + 1) + i;
				int ahead = here + cols + 1;
				int side = flip ? ahead : here + 1;
				ahead = flip ? here + 1 : ahead;
				tris[t++] = here;
				tris[t++] = ahead;
				tris[t++] = side;
				tris[t++] = ahead;
				tris[t++] = here + cols + 2;
				tris[t++] = side;
			}
		}
		return tris;
	}

	public Vector3[] getVerts() {
		return _verts;
	}
	
	public Vector3 getLastLeftPoint() {
		// Length - _numHQuads - 1 is the first vertex of the last row, its left edge.
		return _verts[_verts.Length - _numHQuads-1];
	}
	
	public Vector3 getLastRightPoint() {
		return _verts[_verts.Length-1];
	}

	/// <summary>
	/// Unity's Plane takes its normal from cross(B - A, C - A). The left-to-right edge crossed with
	/// straight up gives a level vector pointing ahead of the last row, +z for a flat track running
	/// along +z.
	/// </summary>
	public Vector3 getForwardVector() {
		Vector3 lastRight = getLastRightPoint();
		Vector3 lastLeft = getLastLeftPoint();
		
		
		Vector3 A = lastLeft;
		Vector3 B = lastRight;
		Vector3 C = lastLeft+new Vector3(0.0f, 1.0f, 0.0f);

		Plane p = new Plane(A,B,C);
		return p.normal;
	}

	public Vector3 getNormal() {
		Vector3 right = getLastRightPoint();
		Vector3 left = getLastLeftPoint();
		// This is the second vertex of the row before last; on a flat track the plane through it
		// and the last row's edges has an upward normal.
		Vector3 A = _verts[_verts.Length -1 - 2*_numHQuads];
		Plane p = new Plane(left, right, A);
		return p.normal;
	}

	public Vector3 getBaseLine() {
		Vector3 right = getLastRightPoint();
		Vector3 left = getLastLeftPoint();
		
		return (right - left).normalized;
	}
	
	public static float degToRad(float f_) {
		return f_ * Mathf.Deg2Rad;
	}
	
	/// <summary>
	/// The normal is level and at right angles to v0-to-v1; with v0 on the left and v1 on the right
	/// of a track along +z, it is +z.
	/// </summary>
	public static Vector3 getForward(Vector3 v0_, Vector3 v1_) {
		Plane p = new Plane(v0_, v1_, v1_ + new Vector3(0, 1,0));
		return p.normal;
	}
	
	public static Vector3 getForward(Vector3 v0_, Vector3 v1_, Vector3 vn_) {
		Plane p = new Plane(v0_, v1_, v1_+ vn_);
		return p.normal;
	}
	
	public Vector3 getPosAt(int line_) {

		int idx = line_ * (_numHQuads+1);
		int idx2 = line_ * (_numHQuads+1) + _numHQuads;
		
		Vector3 right = _verts[idx2];
		Vector3 left = _verts[idx];

		left += (right - left) * 0.5f;

		return left;
	}
	
	public Vector3 getPosAt(int line_, float normalizedXOffset_) {


		// Offsets of 1 or more return the right edge directly, because the interpolation below
		// would read one vertex past the end of the row.
		if(normalizedXOffset_ >= 1.0f) {
			int idx = line_ * (_numHQuads+1) + _numHQuads;
			return _verts[idx];
		}

		// With 4 quads of width 2 and an offset of 0.3: xOffset is 2.4, quadIndex 1 and
		// remainingWidth 0.4, so the result lies 0.4 units from vertex 1 toward vertex 2.
		float trackWidth = _numHQuads * _quadWidth;
		float xOffset = normalizedXOffset_ * trackWidth;
		int quadIndex = (int)(normalizedXOffset_ * _numHQuads);
		Vector3 from = _verts[line_ * (_numHQuads + 1) + quadIndex];
		Vector3 to = _verts[line_ * (_numHQuads + 1) + quadIndex + 1];
		Vector3 dir = (to - from).normalized;
		
		float remainingWidth = xOffset - quadIndex * _quadWidth;
		
		return from + (dir * remainingWidth);
	}
	
	
	
	/// <summary>
	/// Needs _topNormals. Between the edges it blends only the two edge normals, not the inner
	/// ones.
	/// </summary>
	public Vector3 getNormalAt(int line_, float xOffset_) {

		if(xOffset_ >= 1.0f) {
			return _topNormals[line_ * (_numHQuads+1) + _numHQuads];
		}
	
		if(xOffset_ <= 0.0f) {
			return _topNormals[line_ * (_numHQuads+1)];
		}
		
		Vector3 left = _topNormals[line_*(_numHQuads+1)];
		Vector3 right = _topNormals[line_*(_numHQuads+1) + _numHQuads];
		
		
		return Vector3.Lerp(left, right, xOffset_);
	}
	
	
	
	
	
	/// <summary>
	/// xOffset_ is an int here, so getNormalAt picks the left-edge normal for 0 or less and the
	/// right-edge normal otherwise. Because right comes before left, the plane normal points back
	/// along the track, and the minus turns it forward.
	/// </summary>
	public Vector3 getForwardAt(int line_, int xOffset_) {
		int left_idx = line_ * (_numHQuads+1);
		int right_idx = line_ * (_numHQuads+1) + _numHQuads;
		
		Vector3 right = _verts[right_idx];
		Vector3 left = _verts[left_idx];
		return -getForward(right, left, getNormalAt(line_, xOffset_));
	}


	/// <summary>
	/// Unlike the overload above, this result is not negated, so on a flat track along +z it is -z.
	/// </summary>
	public Vector3 getForwardAt(int line_) {
		int left_idx = line_ * (_numHQuads+1);
		int right_idx = line_ * (_numHQuads+1) + _numHQuads;
		
		Vector3 right = _verts[right_idx];
		Vector3 left = _verts[left_idx];
		return getForward(right, left, getNormalAt(line_));
	}
	
	/// <summary>
	/// Uses the two middle vertices of the row and the one ahead of the left one. With 4 quads
	/// these are columns 2 and 3 plus column 2 of the next row, which gives an upward normal on a
	/// flat track.
	/// </summary>
	public Vector3 getNormalAt(int line_) {
		Vector3 left = _verts[line_ * (_numHQuads+1) + _numHQuads / 2];
		Vector3 right = _verts[line_ * (_numHQuads+1) + _numHQuads / 2 +1];
		
		Vector3 A;
		
		if(line_ < _numVQuads) {
			A = _verts[line_ * (_numHQuads+1) + _numHQuads/2 + _numHQuads + 1];
		} else {
			// The last row has none ahead, so the step from the row before is carried past it.
			A = left * 2 - _verts[line_ * (_numHQuads+1) + _numHQuads/2 - _numHQuads - 1];
		}
		Plane p = new Plane(left, A, right);
		return p.normal;
	}

	public Vector3 getBaseLineAt(int line_) {
		Vector3 left = _verts[line_ * (_numHQuads+1) + _numHQuads / 2];
		Vector3 right = _verts[line_ * (_numHQuads+1) + _numHQuads / 2 + 1];
		
		// Equal heights keep the result level even where the row is tilted.
		right.y = left.y;
		return (right - left).normalized;
	}
	
	public float GetCurveAngleAt(int line) {
		float val = 0.0f;
		// Row 0 has no row before it, so it uses the turn from row 0 to row 1.
		if(line > 0) {
			Quaternion rot = Quaternion.FromToRotation(getForwardAt(line-1), getForwardAt(line));
			val = rot.eulerAngles.y;

		} else {
			Quaternion rot = Quaternion.FromToRotation(getForwardAt(line), getForwardAt(line+1));
			val = rot.eulerAngles.y;
		}
		
		// DeltaAngle maps 0 to 360 onto -180 to 180: a yaw of 350 becomes -10, which is returned
		// as 10.
		return -Mathf.DeltaAngle(0.0f, val);
	}
}

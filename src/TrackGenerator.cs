/*
 * Builds a procedural track as a chain of segments and manages its meshes, borders, decals and
 * decorations. TrackPoint holds a moving frame (position, forward, side "baseLine" and normal)
 * that can be turned by yaw and slope and pushed forward. Generate clears any previous track, then
 * over several fixed updates creates one TrackSegment per step, chained to the previous one and
 * steered by audio analysis values and config, with a top and bottom mesh and a border for each.
 * CreateDecalMeshes and CreatePostDecoration read the finished segment and mesh lists, so they
 * need Generate to have completed. The get*At methods map a global line index to a segment and a
 * row inside it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TrackPoint 
{
	public Vector3 pos;
	public Vector3 forward;
	/// <summary>
	/// Side direction of the track at this point; it takes the yaw from Rotate but not the slope.
	/// </summary>
	public Vector3 baseLine;
	public Vector3 normal;
	
	/// <summary>
	/// Yaw-only heading that builds up over successive Rotate calls; forward is rebuilt from it
	/// each time.
	/// </summary>
	public Vector3 flatForward;
	public Vector3 flatBaseLine;
	
	public TrackPoint (Vector3 pos_, Vector3 forward_, Vector3 baseLine_)
	{
		pos = pos_;
		forward = forward_;
		baseLine = baseLine_;
		
		flatForward = forward;
		flatBaseLine = baseLine;
		normal = Vector3.up;
	}
	
	public TrackPoint (TrackPoint tp_)
	{
		pos = tp_.pos;
		forward = tp_.forward;
		baseLine = tp_.baseLine;
		
		flatForward = tp_.flatForward;
		flatBaseLine = tp_.flatBaseLine;
	}
	
	/// <summary>
	/// Turns only the flat vectors and renormalizes them, so repeated turns do not drift in length.
	/// </summary>
	private void Rotate (Quaternion q)
	{
		flatForward = (q * flatForward).normalized;
		flatBaseLine = (q * flatBaseLine).normalized;
	}
	
	/// <summary>
	/// Yaw adds to the stored flat heading, but slope is applied fresh on each call by setting
	/// forward.y before normalizing. Example: flatForward (0,0,1), yAngle 0, slope 1 gives forward
	/// of about (0, 0.707, 0.707). The normal is the normalized cross product of forward and
	/// baseLine, so it is perpendicular to both.
	/// </summary>
	public void Rotate (float yAngle, float slope_, float tilt_)
	{
		Quaternion q0 = Quaternion.Euler (0, yAngle, 0);
		Rotate (q0);
		
		forward = flatForward;
		forward.y = slope_;
		forward.Normalize ();
		
		baseLine = flatBaseLine;
		Plane plane = new Plane (pos, pos + forward, pos + baseLine);
		normal = plane.normal;
	}
	
	/// <summary>
	/// Advances along the sloped forward, so the height changes as well as the ground position.
	/// </summary>
	public void Move (float length)
	{
		pos = pos + forward * length;
	}
}

sealed class TrackGenerator : MonoBehaviour
{
	public string[] decorationNames = new string[]{"SpaceGate"};
	public string platformPrefabName = "Platform";
	public const string decorationPrefix = "prefabs/";
	public const float PLATFORM_SCALE_FACTOR = 0.59f;
	
	private ArrayList _segments;
	private ArrayList _meshes;
	private ArrayList decals;
	private ArrayList borders;
	
	public int _numSegments;
	public float _quadWidth;
	public float _quadLength;
	public int _numHQuads;
	public int _numVQuads;
	
	public GameObject _group;
	
	/// <summary>
	/// Static, so it is shared by every instance and is emptied on each clear.
	/// </summary>
	public static ArrayList _obstacles = new ArrayList();

	private TrackGenerator ()
	{
	}

	private static TrackGenerator _instance = null;
	private static object syncRoot = new object ();
	
	/// <summary>
	/// Lazy singleton with a double-checked lock: it creates a new GameObject and adds this
	/// component on first use, then returns the same component afterwards.
	/// </summary>
	public static TrackGenerator instance ()
	{
		if (_instance == null) {
			lock (syncRoot) {
				if (_instance == null) {
					GameObject go = new GameObject ("TrackGenerator");
					_instance = go.AddComponent<TrackGenerator> ();
				}
			}
		}
		return _instance;
	}
	
	public GameObject getGroup ()
	{
		return _group;
	}
	
	public bool isRunning;
	public bool isReady;
	
	/// <summary>
	/// Places one decoration at the start of every fifth segment beginning at index 5 (20 segments
	/// gives 5, 10 and 15), then one more at the track end. The prefab's own position is added to
	/// the segment position as an offset, and each placement waits one fixed update.
	/// </summary>
	public IEnumerator CreatePostDecoration ()
	{
		TrackSegment ts;
		for (int i=5; i < _segments.Count; i+=5) {
			ts = (TrackSegment)_segments[i];
			GameObject deco = (GameObject)Instantiate (Resources.Load (decorationPrefix + decorationNames[0]));
			deco.transform.parent = TrackGenerator.instance ()._group.transform;
			deco.transform.localPosition = ts.getPosAt (0) + deco.transform.position;
			deco.transform.localRotation = Quaternion.LookRotation (ts.getForwardAt (0), ts.getNormalAt (0));
			
			float scale = URConfig.instance().quad_width / 2;
			deco.transform.localScale = new Vector3(scale, scale, scale);
			yield return new WaitForFixedUpdate ();
		}
		
		GameObject decoEnd = (GameObject)Instantiate (Resources.Load (decorationPrefix + decorationNames[0]));
		decoEnd.transform.parent = TrackGenerator.instance ()._group.transform;
		
		decoEnd.transform.localPosition = GetLastPosInTrack() + decoEnd.transform.position;
		decoEnd.transform.localRotation = Quaternion.LookRotation (GetLastForwardInTrack(), GetLastNormalInTrack());
		
		float scaleEnd = URConfig.instance().quad_width / 2;
		decoEnd.transform.localScale = new Vector3(scaleEnd, scaleEnd, scaleEnd);
		
		yield return new WaitForFixedUpdate ();
	}
	
	/// <summary>
	/// Border meshes go under decoGroup rather than _group, which is why clear destroys decoGroup
	/// separately.
	/// </summary>
	private void CreateTrackBorder (TrackSegment ts_)
	{
		Material m = (Material)Resources.Load ("materials/track_border_material");
		TrackBorder tb = ts_.border;
		tb.GenerateMesh (decoGroup.transform, m);
		borders.Add (tb);
	}
	
	/// <summary>
	/// Expects _meshes to hold two entries per segment, the top mesh at index i*2. materialIndex
	/// only counts; each time it wraps, decoSpanIndex moves to the next material. Only segments
	/// with i divisible by 3 use decoSpanIndex, and all others use material 0. Example with 3
	/// materials: at i=2 materialIndex wraps and decoSpanIndex becomes 1, so segment 3 uses
	/// material 1.
	/// </summary>
	public IEnumerator CreateDecalMeshes ()
	{
		TrackDecalMesh.GenerateIndicesAndUVs (_numHQuads);
		
		decals = new ArrayList (_numSegments);
		
		int materialIndex = 0;
		int decoSpanIndex = 0;
		for (int i=0; i < _segments.Count; i++) {
			materialIndex++;
			if (materialIndex > Globals.Instance.TRACK_DECAL_MATERIALS.Length - 1) {
				materialIndex = 0;
			}
			
			if (materialIndex == 0) {
				if (decoSpanIndex < Globals.Instance.TRACK_DECAL_MATERIALS.Length - 1) {
					decoSpanIndex++;
				} else {
					decoSpanIndex = 0;
				}
			}
			
			int decoIndex = (i % 3 == 0) ? decoSpanIndex : 0;
			
			if (decoIndex >= Globals.Instance.TRACK_DECAL_MATERIALS.Length) {
				decoIndex = 0;
			}
			
			Material mat = Globals.Instance.TRACK_DECAL_MATERIALS [decoIndex];
			
			TrackSegmentMesh tsm = (TrackSegmentMesh)_meshes [i * 2];
			TrackDecalMesh tdm = new TrackDecalMesh ((TrackSegment)_segments [i], tsm.tsm.transform, mat);
			
			decals.Add (tdm);
			yield return new WaitForFixedUpdate ();
		}
		
		yield return new WaitForFixedUpdate ();
	}

	private GameObject decoGroup;

	/// <summary>
	/// Adds the top mesh and then the bottom mesh, which keeps the top mesh of segment i at index
	/// i*2.
	/// </summary>
	public void GenerateMesh (TrackSegment ts_)
	{
		TrackSegmentMesh tsm1 = new TrackSegmentMesh (ts_, TrackSegmentMesh.TOP);
		tsm1.tsm.transform.parent = _group.transform;
		
		TrackSegmentMesh tsm2 = new TrackSegmentMesh (ts_, TrackSegmentMesh.BOTTOM);
		tsm2.tsm.transform.parent = _group.transform;
		
		_meshes.Add (tsm1);
		_meshes.Add (tsm2);
		CreateTrackBorder (ts_);
	}

	/// <summary>
	/// isReady stays false and isRunning true until every segment exists. The platform is placed at
	/// a fixed world position after it is parented, and a matching platform is placed at the end,
	/// 3.5 units below the last point along its normal.
	/// </summary>
	public IEnumerator Generate(int numSegments_, int numHQuads_, int numVQuads_, float quadWidth_, float quadLength_)
	{

		isReady = false;
		isRunning = true;

		this.clear();
		
		_group = new GameObject("track_group");
		
		_numSegments = numSegments_;
		_numHQuads = numHQuads_;
		_numVQuads = numVQuads_;
		_quadWidth = quadWidth_;
		_quadLength = quadLength_;
		
		_segments = new ArrayList (_numSegments);
		TrackSegment prevTrackSegment = null;
		_meshes = new ArrayList (_numSegments * 2);
		if (borders != null) {
			borders.Clear ();
		}
		
		borders = new ArrayList ();
		
		decoGroup = new GameObject ("deco group");
		
		GameObject posts = (GameObject)Instantiate (Resources.Load (decorationPrefix + platformPrefabName));
		posts.transform.parent = TrackGenerator.instance ()._group.transform;
		posts.transform.position = new Vector3(0, -3.5f, 0.05f);
		posts.transform.localScale = new Vector3(PLATFORM_SCALE_FACTOR * _quadWidth, 1, 1);
		
		// Start line
		GameObject startLineDecoration = (GameObject)Instantiate(Resources.Load(decorationPrefix + decorationNames[0]));
		startLineDecoration.transform.parent = TrackGenerator.instance().getGroup().transform;
		startLineDecoration.transform.localPosition = startLineDecoration.transform.position;
		startLineDecoration.transform.forward = -Vector3.forward;
		
		float decoScale = URConfig.instance().quad_width / 2;
		startLineDecoration.transform.localScale = new Vector3(decoScale, decoScale, decoScale);

		for (int i=0; i < _numSegments; i++) {
			// The fraction of segments started so far, for example 10 of 50 gives 0.2. Inside this
			// loop it never reaches 1.
			progress = i / (float)_numSegments;
			currentSegmentIndex = i;
			
			float deltaYAngle = AudioAnalyzer.Instance.GetPanAt (i) * (URConfig.instance().curve / URConfig.curve_scale);
			
			// Maps traffic linearly so that 0.25 gives no slope and 0.5 gives 0.5, before config
			// scaling.
			float deltaSlope = AudioAnalyzer.Instance.GetBeatTrafficAt (i);
			deltaSlope = deltaSlope * 2 - 0.5f;
			deltaSlope *= URConfig.instance().slope / URConfig.slope_scale;
			
			float deltaTilt = -URConfig.instance().concave;
			
			// the last segment should be horizontal, let's do it here
			if (i == _numSegments - 1) {
				deltaSlope = 0;
				deltaTilt = 0;
			}

			// Yaw and slope are passed negated. Each segment builds on the previous one, so the
			// order of creation matters.
			TrackSegment tss = new TrackSegment (i, prevTrackSegment, -deltaYAngle, -deltaSlope, deltaTilt, TrackSegment.EMPTY_FLAG);
			if (i == 0) {
				tss.generateTriangleIndices ();
			}
			prevTrackSegment = tss;
			_segments.Add (tss);
			GenerateMesh (tss);

			yield return new WaitForFixedUpdate ();
		}
		
		GameObject posts2 = (GameObject)Instantiate (Resources.Load (decorationPrefix + platformPrefabName));
		posts2.transform.parent = TrackGenerator.instance ()._group.transform;
		posts2.transform.forward = prevTrackSegment.endPoint.flatForward;
		posts2.transform.localScale = new Vector3(PLATFORM_SCALE_FACTOR * _quadWidth, 1, 1);
		posts2.transform.localPosition = prevTrackSegment.endPoint.pos - prevTrackSegment.endPoint.normal * 3.5f;

		isReady = true;
		isRunning = false;
	
		yield return new WaitForFixedUpdate ();
	}
	
	private int currentSegmentIndex;
	private float progress;
	
	/// <summary>
	/// Reports the progress and index last written by Generate.
	/// </summary>
	public Status getStatus()
	{
		return new Status(){ name = "Generating Track", percentage = progress, index = currentSegmentIndex };
	}
	
	public Vector3 getPosAt (int line_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		return ts.getPosAt (n2);
	}
	
	public Vector3 getPosAt (int line_, float xOffset_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		
		return ts.getPosAt (n2, xOffset_);
	}
	
	
	
	/// <summary>
	/// Unlike the other overloads, this one turns the fractional offset into a quad column.
	/// Example: _numHQuads 8 and xOffset 0.3 give 2.4, which rounds to column 2.
	/// </summary>
	public Vector3 getForwardAt (int line_, float xOffset_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		int hPart = Mathf.RoundToInt(xOffset_ * _numHQuads);
		
		TrackSegment ts = (TrackSegment)_segments[n];
		return ts.getForwardAt(n2, hPart);
	}
	
	public Vector3 getNormalAt (int line_, float xOffset_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		return ts.getNormalAt (n2, xOffset_);
	}
	
	public Vector3 getForwardAt (int line_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		return ts.getForwardAt (n2);
	}
	
	public Vector3 getNormalAt (int line_)
	{
		int n = line_ / _numVQuads;
		int n2 = line_ % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		return ts.getNormalAt (n2);
	}

	public float GetCurveAngleAt(int line)
	{
		int n = line / _numVQuads;
		int n2 = line % _numVQuads;
		
		TrackSegment ts = (TrackSegment)_segments [n];
		return ts.GetCurveAngleAt(n2);
	}

	/// <summary>
	/// One line per vertical quad row across every segment.
	/// </summary>
	public int getNumLines ()
	{
		return _numSegments * _numVQuads;
	}
	
	public TrackSegment GetSegment (int index)
	{
		return (TrackSegment)_segments [index];
	}

	/// <summary>
	/// Does nothing unless a track exists. Afterwards _segments and _meshes are null, so the lookup
	/// methods throw until Generate runs again. Unity's Destroy takes effect at the end of the
	/// frame.
	/// </summary>
	public void clear ()
	{
		if (_segments != null) {
			_segments.Clear ();
			
			// Borders and decals are removed in pairs from the end; CreateDecalMeshes may not have
			// run or finished yet, so there can be fewer decals than borders, or none.
			while(borders.Count > 0){
				TrackBorder tb = (TrackBorder)borders[borders.Count - 1];
				if(decals != null && decals.Count > 0){
					TrackDecalMesh tdm = (TrackDecalMesh)decals[decals.Count - 1];
					tdm.Clear();
					decals.RemoveAt(decals.Count - 1);
				}
				tb.Clear();
				
				borders.RemoveAt(borders.Count - 1);
			}
			
			while(_meshes.Count > 0){
				TrackSegmentMesh tsm = (TrackSegmentMesh)_meshes[_meshes.Count - 1];
				tsm.Destroy();
				_meshes.RemoveAt(_meshes.Count - 1);
			}
			
			_obstacles.Clear();
			
			Destroy(_group);
			
			_segments = null;
			_meshes = null;
			
			Destroy(decoGroup);
	
		}
	}
	
	
	/// <summary>
	/// Each segment contributes both a top and a bottom mesh, so both get the material.
	/// </summary>
	public void setMaterial (Material mat_)
	{
		foreach (TrackSegmentMesh tsm in _meshes) {
			tsm.setMaterial (mat_);
		}
	}
	
	/// <summary>
	/// Position reads row _numVQuads at xOffset 0.5, while forward and normal below read row
	/// _numVQuads - 1.
	/// </summary>
	public Vector3 GetLastPosInTrack ()
	{
		TrackSegment tss = (TrackSegment)_segments [_segments.Count - 1];
		return tss.getPosAt (_numVQuads, 0.5f);
	}
	
	public Vector3 GetLastForwardInTrack ()
	{
		TrackSegment tss = (TrackSegment)_segments [_segments.Count - 1];
		return tss.getForwardAt (_numVQuads - 1);
	}
	
	public Vector3 GetLastNormalInTrack ()
	{
		TrackSegment tss = (TrackSegment)_segments [_segments.Count - 1];
		return tss.getNormalAt (_numVQuads - 1);
	}
}

/*
 * Wraps a segment's top or bottom vertex grid, chosen by flag, in a Unity mesh on a new GameObject
 * with a road material. The mesh takes its UVs and triangles from TrackSegment's static arrays, so
 * generateTriangleIndices has to run first. A top mesh also hands its recalculated normals back to
 * the segment's _topNormals. Destroy frees the components, the mesh and the object.
 */
using UnityEngine;

public class TrackSegmentMesh {

	public const int TOP = 0;
	public const int BOTTOM = 1;
	
	public GameObject tsm;

	public Mesh _modelMesh;

	protected MeshFilter 	_meshFilter;
	protected MeshRenderer	_meshRenderer;
	
	public Material _mat; 
	
	private TrackSegment _ts;
	int flag;

	public TrackSegmentMesh(TrackSegment ts_, int flag_) {
		tsm = new GameObject();
		flag = flag_;
		_ts = ts_;
		
		generate();
	}
	
	
	private void generate() {
		_mat = Resources.Load("materials/track_material_road") as Material;
		
		
		if(flag == TOP) {
			_modelMesh = new Mesh();
			_modelMesh.Clear();
			_modelMesh.name = "TopSegment " + _ts._index;
	
			_modelMesh.vertices = _ts._verts;
			_modelMesh.uv =  TrackSegment._uvs;
			_modelMesh.triangles = TrackSegment._tris;
			
		} 
		
		if(flag == BOTTOM) {
			_modelMesh = new Mesh();
			_modelMesh.Clear();
			_modelMesh.name = "BottomSegment " + _ts._index;
	
			_modelMesh.vertices = _ts._bottomVerts;
			_modelMesh.uv =  TrackSegment._uvs;
			_modelMesh.triangles = TrackSegment._tris;
		}
		
		tsm.name = _modelMesh.name;
		_modelMesh.Optimize();
		_modelMesh.RecalculateNormals();
		_modelMesh.RecalculateBounds();
		
		// Copied after RecalculateNormals, so getNormalAt(line, x) on the segment sees the shading
		// normals.
		if(flag == TOP) {
			_ts._topNormals = _modelMesh.normals;
		}
		
 		_meshFilter = (MeshFilter)tsm.AddComponent(typeof(MeshFilter));
		_meshFilter.mesh = _modelMesh;
		
		_meshRenderer = (MeshRenderer)tsm.AddComponent(typeof(MeshRenderer));
		
		if(flag == BOTTOM) {
			// The bottom grid lies 0.5 below the top and takes no part in shadows.
			tsm.renderer.receiveShadows = false;
			tsm.renderer.castShadows = false;
		}
		
		if(_mat) {
			_meshRenderer.renderer.material = _mat;
		} else {
			// Resources.Load yields null when the material is missing, so the default material is
			// tinted green instead.
			_meshRenderer.renderer.material.color = new Color(0.2f,0.7f,0.2f);
		}
	}
	
	public void setMaterial(Material mat_) {
		if(mat_) {
			_mat = mat_;
			_meshRenderer.renderer.material = _mat;
		} else {
			_meshRenderer.renderer.material.color = new Color(0.2f,0.7f,0.2f);
		}
	}
	
	
	/// <summary>
	/// Destroys all unmanaged resources used by this instance.
	///  Always call Destroy() to avoid memory leaks!
	/// </summary>
	public void Destroy() {
		GameObject.Destroy(_meshRenderer);
		GameObject.Destroy(_meshFilter);
		GameObject.Destroy(_modelMesh);
		GameObject.Destroy(tsm);
	}
}

/*
 * Feeds TrackGenerator a hand-written analysis file for three segments of 86 buffers, with slope
 * and concave set to 0. It checks that the built meshes fit together: shared rows and matching
 * normals and forward vectors across segments, upward top normals, and triangle indices inside
 * every mesh, border and decal.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class TrackTests {
	static T Field<T>(object o, string name) {
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(o);
	}

	[Fact]
	public void TrackFromAnAnalysisFileJoinsFacesUpAndIndexesItsVertices() {
		TestGame.Start("slope=0\nconcave=0\n");
		string song = Path.Combine(TestGame.Folder, "song.wav");
		// The file holds the buffer count, the band count, that many bands of spectrum values with
		// a 1 at every twentieth value from index 5, then the segment count and one pan per
		// segment.
		using (BinaryWriter w = new BinaryWriter(File.Create(song + ".anal"))) {
			w.Write(3 * 86);
			w.Write(6);
			for (int i = 0; i < 6 * 3 * 86; i++) {
				w.Write(i % 20 == 5 ? 1f : 0f);
			}
			w.Write(3);
			foreach (float pan in new[] { 0.5f, -1f, 0.2f }) {
				w.Write(pan);
			}
		}
		AudioAnalyzer.Instance.useAnalysisFile = true;
		AudioAnalyzer.Instance.Analyze(song, 0.5f);
		// When the analysis is read from the file, it is expected to be ready as soon as Analyze
		// returns.
		Assert.True(AudioAnalyzer.Instance.isReady);

		TrackGenerator track = TrackGenerator.instance();
		track.StartCoroutine(track.Generate(AudioAnalyzer.Instance.numOfSegments, 12, 86, 2, 1.5f));
		Assert.True(TestGame.Until(() => track.isReady));
		track.StartCoroutine(track.CreateDecalMeshes());
		TestGame.Until(() => Field<ArrayList>(track, "decals").Count == 3);

		for (int s = 1; s < 3; s++) {
			Vector3[] before = track.GetSegment(s - 1)._verts, after = track.GetSegment(s)._verts;
			// Segments have 87 rows of 13 vertices, so skipping 86 rows leaves only the last row.
			Assert.Equal(before.Skip(86 * 13).ToArray(), after.Take(13).ToArray());
			// A segment's last row is the next one's first.
			Assert.True(Vector3.Distance(track.GetSegment(s - 1).getNormalAt(86), track.GetSegment(s).getNormalAt(0)) < 1e-3f);
			Assert.True(Vector3.Distance(track.GetSegment(s - 1).getForwardAt(86), track.GetSegment(s).getForwardAt(0)) < 1e-3f);
		}
		Assert.NotEqual(0, track.GetLastPosInTrack().x, 1);
		for (int s = 0; s < 3; s++) {
			Assert.All(track.GetSegment(s)._topNormals, n => Assert.True(Vector3.Distance(n, Vector3.up) < 1e-3f, n.x + " " + n.y + " " + n.z));
		}

		Assert.Equal(87 * 13, TrackSegment._uvs.Length);
		foreach (TrackSegmentMesh m in Field<ArrayList>(track, "_meshes")) {
			Assert.Equal(TrackSegment._tris.Length, m._modelMesh.triangles.Length);
			// Every triangle index must point at an existing vertex.
			Assert.True(m._modelMesh.triangles.Max() < m._modelMesh.vertices.Length);
		}
		foreach (TrackBorder b in Field<ArrayList>(track, "borders")) {
			Assert.Equal(TrackBorder.borderUVsLeft.Length, b.borderVertsLeft.Length);
			Assert.True(TrackBorder.borderTris.Length > 0 && TrackBorder.borderTris.Max() < b.borderVertsRight.Length);
		}
		foreach (TrackDecalMesh d in Field<ArrayList>(track, "decals")) {
			Assert.Equal(TrackDecalMesh.uvs.Length, d.verts.Length);
			Assert.True(TrackDecalMesh.tris.Max() < d.verts.Length);
			Assert.All(d.normals, n => Assert.True(n.y > 0.99f));
		}
	}
}

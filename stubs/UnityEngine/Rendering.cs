// Stand-in for Unity's engine: meshes, materials, textures, lights, cameras, particles and the
// trigger colliders. Nothing is drawn; these hold the data the scripts set and read back.
using System;

namespace UnityEngine {
	public enum LightShadows { None, Hard, Soft }
	public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

	public class Shader : Object {
		/// <summary>
		/// This is always true here, whereas Unity reports whether the graphics hardware can run
		/// the shader.
		/// </summary>
		public bool isSupported { get { return true; } }
	}

	public class Texture : Object {
		public virtual int width { get { return 0; } }
		public virtual int height { get { return 0; } }
	}

	public class Texture2D : Texture {
		readonly int w, h;
		Color[] pixels;

		public Texture2D(int width, int height) {
			w = width;
			h = height;
			pixels = new Color[w * h];
			for (int i = 0; i < pixels.Length; i++) {
				pixels[i] = Color.white;
			}
		}

		public override int width { get { return w; } }
		public override int height { get { return h; } }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void SetPixels(Color[] colors) { pixels = (Color[])colors.Clone(); }
		public Color GetPixel(int x, int y) { return pixels[y * w + x]; }
		public void SetPixel(int x, int y, Color color) { pixels[y * w + x] = color; }
		public void Apply() { }
	}

	public class Material : Object {
		public Shader shader;
		public Color color = Color.white;
		public Texture mainTexture;

		public Material(Shader shader) { this.shader = shader; }

		public Material(Material source) {
			shader = source.shader;
			color = source.color;
			mainTexture = source.mainTexture;
			name = source.name;
		}
	}

	public class Mesh : Object {
		Vector3[] verts = new Vector3[0];
		Vector3[] norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		int[] tris = new int[0];

		public Vector3[] vertices { get { return (Vector3[])verts.Clone(); } set { verts = (Vector3[])value.Clone(); } }
		public Vector3[] normals { get { return (Vector3[])norms.Clone(); } set { norms = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uvs.Clone(); } set { uvs = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }

		/// <summary>As Unity does, indices that point past the vertices are refused with an error.</summary>
		public int[] triangles {
			get { return (int[])tris.Clone(); }
			set {
				if (value.Length % 3 != 0 || Array.Exists(value, i => i < 0 || i >= verts.Length)) {
					Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
					return;
				}
				tris = (int[])value.Clone();
			}
		}

		public void Clear() {
			verts = new Vector3[0];
			norms = new Vector3[0];
			uvs = new Vector2[0];
			tris = new int[0];
		}

		public void Optimize() { }
		public void RecalculateBounds() { }

		/// <summary>Each face's area-weighted normal cross(b-a, c-a), summed per vertex.</summary>
		public void RecalculateNormals() {
			norms = new Vector3[verts.Length];
			for (int i = 0; i + 2 < tris.Length; i += 3) {
				Vector3 a = verts[tris[i]];
				Vector3 n = Vector3.Cross(verts[tris[i + 1]] - a, verts[tris[i + 2]] - a);
				norms[tris[i]] += n;
				norms[tris[i + 1]] += n;
				norms[tris[i + 2]] += n;
			}
			for (int i = 0; i < norms.Length; i++) {
				norms[i] = norms[i].normalized;
			}
		}
	}

	public class MeshFilter : Component {
		public Mesh mesh;
	}

	public class Renderer : Component {
		Material shared;
		bool instanced;
		public bool enabled = true;
		public bool castShadows = true;
		public bool receiveShadows = true;

		public Material sharedMaterial {
			get { return shared; }
			set { shared = value; instanced = false; }
		}

		/// <summary>The first read makes this renderer its own copy of the shared material.</summary>
		public Material material {
			get {
				if (!instanced) {
					// The copy keeps the source's name, whereas Unity appends " (Instance)" to the
					// name of a material it instantiates this way.
					shared = shared == null ? new Material((Shader)null) : new Material(shared);
					instanced = true;
				}
				return shared;
			}
			set { shared = value; instanced = true; }
		}
	}

	public class MeshRenderer : Renderer { }

	public class Light : Behaviour {
		public LightShadows shadows;
	}

	public class Camera : Behaviour {
		public static Camera mainCamera { get { return main; } }
		/// <summary>
		/// This returns the first live Camera in Host's list, whatever its tag or enabled state,
		/// whereas Unity returns the first enabled camera tagged MainCamera.
		/// </summary>
		public static Camera main {
			get {
				foreach (Component c in Host.components) {
					if (c is Camera && !c.destroyed) {
						return (Camera)c;
					}
				}
				return null;
			}
		}
	}

	public class TextMesh : Component {
		public string text = "";
	}

	public class ParticleEmitter : Component {
		public bool emit = true;
	}

	public class ParticleAnimator : Component {
		public Color[] colorAnimation = new Color[5];
	}

	/// <summary>The trigger stand-in: a sphere of radius (times the largest scale) at the object's position.</summary>
	public class Collider : Component {
		public float radius = 0.5f;
		public bool isTrigger;
	}

	public class Rigidbody : Component { }

	public class CharacterController : Collider { }

	public static class RenderSettings {
		public static Material skybox;
	}

	public static class QualitySettings {
		public static QualityLevel currentLevel = QualityLevel.Good;
	}

	public static class SystemInfo {
		/// <summary>
		/// This is always true here, whatever the hardware.
		/// </summary>
		public static bool supportsImageEffects { get { return true; } }
	}
}

// Stand-in for Unity's engine: objects, game objects, components and the transform hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public enum HideFlags { None = 0, HideAndDontSave = 13 }

	public class Object {
		string objectName = "";
		internal bool destroyed;
		public HideFlags hideFlags;

		public virtual string name {
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b) {
			if (IsNull(a) || IsNull(b)) {
				return IsNull(a) && IsNull(b);
			}
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return this == o as Object; }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		/// <summary>
		/// Only a GameObject can be copied here; any other Object, such as a component, fails the
		/// cast with InvalidCastException. Unity's Instantiate accepts any Object and copies a
		/// component together with its game object.
		/// </summary>
		public static Object Instantiate(Object original) {
			return GameObject.Clone((GameObject)original, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			return GameObject.Clone((GameObject)original, t => { t.position = position; t.rotation = rotation; });
		}

		public static void Destroy(Object o) {
			if (!ReferenceEquals(o, null)) {
				Host.destroyQueue.Add(o);
			}
		}

		public static void DestroyObject(Object o) { Destroy(o); }

		public static void DestroyImmediate(Object o) {
			if (!ReferenceEquals(o, null)) {
				o.DestroyNow();
			}
		}

		internal virtual void DestroyNow() { destroyed = true; }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute {
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class AddComponentMenu : Attribute {
		public AddComponentMenu(string menuName) { }
	}

	public sealed class GameObject : Object {
		internal static List<GameObject> scene = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		internal bool inScene;
		public Transform transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }

		internal GameObject(string name, bool inScene) {
			this.name = name;
			this.inScene = inScene;
			transform = new Transform();
			Attach(transform);
			if (inScene) {
				scene.Add(this);
			}
		}

		/// <summary>An object kept outside the scene, as a prefab asset is: nothing runs on it and Find does not see it.</summary>
		public static GameObject CreatePrefab(string name) { return new GameObject(name, false); }

		/// <summary>
		/// This matches the whole name exactly. Unity reads a name containing '/' as a path through
		/// the hierarchy, which this stub does not.
		/// </summary>
		public static GameObject Find(string name) {
			return scene.Find(g => g.name == name);
		}

		void Attach(Component c) {
			c.gameObject = this;
			components.Add(c);
			if (inScene) {
				Host.Register(c);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type) {
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true)) {
				if (GetComponent(r.m_Type0) == null) {
					AddComponent(r.m_Type0);
				}
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (inScene) {
				Host.Awake(c);
			}
			return c;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public Component GetComponent(Type type) {
			return components.Find(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		public Component GetComponent(string type) {
			return components.Find(c => c.GetType().Name == type && !c.destroyed);
		}

		public T GetComponentInChildren<T>() where T : Component {
			T found = GetComponent<T>();
			foreach (Transform child in transform.children) {
				if (found != null) {
					break;
				}
				found = child.gameObject.GetComponentInChildren<T>();
			}
			return found;
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		internal override void DestroyNow() {
			if (destroyed) {
				return;
			}
			base.DestroyNow();
			foreach (Transform child in transform.children.ToArray()) {
				child.gameObject.DestroyNow();
			}
			foreach (Component c in components.ToArray()) {
				c.DestroyNow();
			}
			transform.parent = null;
			scene.Remove(this);
		}

		/// <summary>
		/// Copies the hierarchy with every component; fields that point into the original point into
		/// the copy. Awake runs on the copy once it is placed.
		/// </summary>
		internal static GameObject Clone(GameObject original, Action<Transform> place) {
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyTree(original, map);
			copy.name = original.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map) {
				if (pair.Key is Component && !(pair.Key is Transform)) {
					CopyFields(pair.Key, pair.Value, map);
				}
			}
			if (place != null) {
				place(copy.transform);
			}
			foreach (Object o in map.Values) {
				if (o is Component) {
					Host.Awake((Component)o);
				}
			}
			return copy;
		}

		static GameObject CopyTree(GameObject original, Dictionary<Object, Object> map) {
			GameObject copy = new GameObject(original.name);
			map[original] = copy;
			map[original.transform] = copy.transform;
			copy.transform.localPosition = original.transform.localPosition;
			copy.transform.localRotation = original.transform.localRotation;
			copy.transform.localScale = original.transform.localScale;
			foreach (Component c in original.components) {
				if (!(c is Transform)) {
					Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.Attach(cc);
					map[c] = cc;
				}
			}
			foreach (Transform child in original.transform.children) {
				GameObject childCopy = CopyTree(child.gameObject, map);
				childCopy.transform.SetParent(copy.transform);
			}
			return copy;
		}

		/// <summary>
		/// This copies every instance field, including private and non-serialized ones. A list or
		/// other reference object stays shared with the original, since only arrays are copied.
		/// Unity's Instantiate copies only serialized fields and gives the clone its own copies of
		/// serialized lists and classes.
		/// </summary>
		static void CopyFields(object from, object to, Dictionary<Object, Object> map) {
			for (Type t = from.GetType(); t != typeof(Component); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map) {
			Object o = value as Object;
			if (!ReferenceEquals(o, null)) {
				Object mapped;
				return map.TryGetValue(o, out mapped) ? mapped : o;
			}
			Array a = value as Array;
			if (a != null) {
				Array copy = (Array)a.Clone();
				for (int i = 0; i < copy.Length; i++) {
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				}
				return copy;
			}
			return value;
		}
	}

	public class Component : Object {
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public AudioSource audio { get { return gameObject.audio; } }
		public Renderer renderer { get { return gameObject.renderer; } }

		public override string name {
			get { return gameObject.name; }
			set { gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component { return gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return gameObject.GetComponent(type); }
		public T GetComponentInChildren<T>() where T : Component { return gameObject.GetComponentInChildren<T>(); }

		internal override void DestroyNow() {
			base.DestroyNow();
			gameObject.components.Remove(this);
		}
	}

	public class Behaviour : Component {
		bool isEnabled = true;
		/// <summary>
		/// Setting this only stores the flag in this stub, whereas Unity also calls OnEnable or
		/// OnDisable when the value changes.
		/// </summary>
		public bool enabled {
			get { return isEnabled; }
			set { isEnabled = value; }
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
	}

	public class MonoBehaviour : Behaviour {
		internal bool started;

		public Coroutine StartCoroutine(IEnumerator routine) {
			Coroutine c = new Coroutine { owner = this, routine = routine };
			Host.coroutines.Add(c);
			Host.Step(c);
			return c;
		}
	}

	public sealed class WaitForSeconds {
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate { }

	public class Transform : Component {
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 scale = Vector3.one;
		Transform parentTransform;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get { return localPos; } set { localPos = value; } }
		public Quaternion localRotation { get { return localRot; } set { localRot = value; } }
		public Vector3 localScale { get { return scale; } set { scale = value; } }

		public Vector3 lossyScale {
			get { return parentTransform == null ? scale : Vector3.Scale(parentTransform.lossyScale, scale); }
		}

		/// <summary>Setting the parent keeps the world pose, as Unity does.</summary>
		public Transform parent {
			get { return parentTransform; }
			set {
				Vector3 p = position;
				Quaternion r = rotation;
				Vector3 s = lossyScale;
				SetParent(value);
				position = p;
				rotation = r;
				Vector3 ps = value == null ? Vector3.one : value.lossyScale;
				scale = new Vector3(s.x / ps.x, s.y / ps.y, s.z / ps.z);
			}
		}

		internal void SetParent(Transform value) {
			if (parentTransform != null) {
				parentTransform.children.Remove(this);
			}
			parentTransform = value;
			if (value != null) {
				value.children.Add(this);
			}
		}

		public Vector3 position {
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation {
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }

		public Vector3 InverseTransformPoint(Vector3 p) {
			Vector3 q = Quaternion.Inverse(rotation) * (p - position);
			Vector3 s = lossyScale;
			return new Vector3(q.x / s.x, q.y / s.y, q.z / s.z);
		}

		public Vector3 forward {
			get { return rotation * Vector3.forward; }
			set { rotation = Quaternion.LookRotation(value); }
		}

		public Vector3 up {
			get { return rotation * Vector3.up; }
			set { rotation = Quaternion.FromToRotation(Vector3.up, value); }
		}

		public Vector3 right {
			get { return rotation * Vector3.right; }
			set { rotation = Quaternion.FromToRotation(Vector3.right, value); }
		}

		public void LookAt(Vector3 worldPosition) {
			Vector3 d = worldPosition - position;
			if (d != Vector3.zero) {
				rotation = Quaternion.LookRotation(d, Vector3.up);
			}
		}

		public void Rotate(Vector3 axis, float angle) { localRot = localRot * Quaternion.AngleAxis(angle, axis); }

		/// <summary>The old overload: about a world axis through the object's own position, the angle in radians.</summary>
		public void RotateAround(Vector3 axis, float angle) { rotation = Quaternion.AngleAxis(angle * Mathf.Rad2Deg, axis) * rotation; }

		public void Translate(Vector3 translation) { position += rotation * translation; }
		public void Translate(float x, float y, float z) { Translate(new Vector3(x, y, z)); }
	}
}

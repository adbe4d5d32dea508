// Part of the stand-in for Unity's engine, but no Unity API: the host class that the start (Game.exe)
// and the tests use to run frames, queue input and read the screen, the record of what was drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class Host {
		public const float FixedStep = 0.02f;

		/// <summary>One drawn control: its kind, text, value, grid items and the box label drawn last before it.</summary>
		public class Control {
			public string kind, text, value, label;
			public string[] items;
			public int selected;

			public override string ToString() {
				string s = kind + (text == "" ? "" : " " + text);
				if (items != null) {
					s += " " + string.Join(" | ", items.Select((t, i) => i == selected ? "[" + t + "]" : t).ToArray());
				}
				return value == null ? s : s + " = " + value;
			}
		}

		internal static List<Component> components = new List<Component>();
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal static List<Object> destroyQueue = new List<Object>();
		internal static bool quitRequested;
		static bool ended;
		static int frameCount, fixedSteps;
		static float fixedAccumulated;
		internal static string clickText;

		static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
		static readonly Dictionary<Coroutine, Func<bool>> waits = new Dictionary<Coroutine, Func<bool>>();
		static readonly HashSet<Collider> touching = new HashSet<Collider>();
		static readonly Queue<string[]> inputs = new Queue<string[]>();
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static double lastFrame = -1;

		/// <summary>What the last frame drew, in draw order.</summary>
		public static List<Control> Drawn = new List<Control>();
		/// <summary>True once the game has quit.</summary>
		public static bool Ended { get { return ended; } }

		public static void AddResource(string path, Object asset) {
			asset.name = path.Substring(path.LastIndexOf('/') + 1);
			Resources.assets[path] = asset;
		}

		/// <summary>A click on the first control showing this text (a button, toggle or grid item, else the control under a box with that label).</summary>
		public static void Click(string text) { inputs.Enqueue(new[] { "click", text }); }
		public static void Key(KeyCode key) { inputs.Enqueue(new[] { "key", key.ToString() }); }
		public static void Scroll(float value) { inputs.Enqueue(new[] { "scroll", value.ToString("R") }); }
		/// <summary>Sets the slider drawn under the box with this label.</summary>
		public static void Slide(string label, float value) { inputs.Enqueue(new[] { "slide", label, value.ToString("R") }); }
		public static void Axis(string name, float value) { Input.axes[name] = value; }
		public static bool InputPending { get { return inputs.Count > 0; } }

		public static string ScreenText() { return string.Join("\n", Drawn.Select(c => c.ToString()).ToArray()); }

		internal static void Register(Component c) { components.Add(c); }

		internal static void Awake(Component c) {
			if (c is MonoBehaviour) {
				Send(c, "Awake");
			}
		}

		static MethodInfo Method(Type type, string message) {
			string key = type.FullName + "." + message;
			MethodInfo m;
			if (!methods.TryGetValue(key, out m)) {
				for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType) {
					m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
						.FirstOrDefault(x => x.Name == message && x.GetParameters().Length == (message == "OnTriggerEnter" ? 1 : 0));
				}
				methods[key] = m;
			}
			return m;
		}

		/// <summary>An exception from a callback is printed, as Unity's console does, and the frame goes on.</summary>
		static void Send(Component c, string message, params object[] args) {
			MethodInfo m = c is MonoBehaviour ? Method(c.GetType(), message) : null;
			if (m == null) {
				return;
			}
			try {
				m.Invoke(c, args);
			} catch (TargetInvocationException e) {
				Console.Error.WriteLine(e.InnerException);
			}
		}

		static void Call(string message) {
			foreach (Component c in components.ToArray()) {
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.destroyed || !b.enabled) {
					continue;
				}
				if (!b.started) {
					b.started = true;
					Send(b, "Start");
				}
				if (message == "OnGUI") {
					GUI.BeginCall();
				}
				if (!b.destroyed && b.enabled) {
					Send(b, message);
				}
			}
		}

		internal static void Step(Coroutine c) {
			waits.Remove(c);
			bool more;
			try {
				more = c.routine.MoveNext();
			} catch (Exception e) {
				Console.Error.WriteLine(e);
				more = false;
			}
			if (!more) {
				coroutines.Remove(c);
				return;
			}
			object y = c.routine.Current;
			if (y is WaitForSeconds) {
				float until = Time.time + ((WaitForSeconds)y).seconds;
				waits[c] = () => Time.time >= until;
			} else if (y is WWW) {
				WWW www = (WWW)y;
				waits[c] = () => www.isDone;
			} else if (y is WaitForFixedUpdate) {
				int after = fixedSteps;
				waits[c] = () => fixedSteps > after;
			} else {
				int frame = frameCount;
				waits[c] = () => frameCount > frame;
			}
		}

		static void RunCoroutines() {
			foreach (Coroutine c in coroutines.ToArray()) {
				if (c.owner.destroyed) {
					coroutines.Remove(c);
				} else if (waits[c]()) {
					Step(c);
				}
			}
		}

		/// <summary>Calls OnTriggerEnter on both objects when a trigger and a body with a Rigidbody come to overlap.</summary>
		static void Triggers() {
			List<Collider> all = components.OfType<Collider>().Where(c => !c.destroyed).ToList();
			foreach (Collider body in all.Where(c => c.GetComponent<Rigidbody>() != null)) {
				foreach (Collider other in all) {
					if (other.gameObject == body.gameObject || !(other.isTrigger || body.isTrigger)) {
						continue;
					}
					float reach = body.radius * MaxScale(body) + other.radius * MaxScale(other);
					bool overlap = Vector3.Distance(body.transform.position, other.transform.position) < reach;
					if (overlap && touching.Add(other)) {
						foreach (Component c in body.gameObject.components.ToArray()) {
							Send(c, "OnTriggerEnter", other);
						}
						foreach (Component c in other.gameObject.components.ToArray()) {
							Send(c, "OnTriggerEnter", body);
						}
					} else if (!overlap) {
						touching.Remove(other);
					}
				}
			}
		}

		static float MaxScale(Component c) {
			Vector3 s = c.transform.lossyScale;
			return Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
		}

		/// <summary>Runs one frame: fixed steps, Update, coroutines, LateUpdate, the GUI passes, then the destroys.</summary>
		public static void Frame() {
			double now = clock.Elapsed.TotalSeconds;
			float dt = lastFrame < 0 ? 1 / 60f : (float)Math.Min(now - lastFrame, 0.1);
			lastFrame = now;

			fixedAccumulated = Math.Min(fixedAccumulated + dt, 5 * FixedStep);
			for (; fixedAccumulated >= FixedStep; fixedAccumulated -= FixedStep) {
				Time.deltaTime = FixedStep;
				fixedSteps++;
				Call("FixedUpdate");
				Triggers();
			}
			Time.deltaTime = dt;
			Time.time += dt;

			string[] input = inputs.Count > 0 ? inputs.Dequeue() : null;
			Input.keyThisFrame = input != null && input[0] == "key" ? (KeyCode)Enum.Parse(typeof(KeyCode), input[1]) : KeyCode.None;
			Input.scrollThisFrame = input != null && input[0] == "scroll" ? float.Parse(input[1]) : 0;

			Call("Update");
			RunCoroutines();
			Call("LateUpdate");
			if (input != null) {
				InputPass(input);
			}
			Event.current = new Event { type = EventType.Repaint };
			GUI.BeginPass(-1);
			Call("OnGUI");
			Drawn = GUI.record;

			Input.keyThisFrame = KeyCode.None;
			Input.scrollThisFrame = 0;
			DestroyQueued();
			frameCount++;
			if (quitRequested && !ended) {
				Quit();
			}
		}

		static void DestroyQueued() {
			foreach (Object o in destroyQueue.ToArray()) {
				o.DestroyNow();
			}
			destroyQueue.Clear();
			components.RemoveAll(c => c.destroyed);
		}

		static void InputPass(string[] input) {
			int target = -1;
			Event e = new Event();
			if (input[0] == "key") {
				e.type = EventType.KeyDown;
				e.keyCode = Input.keyThisFrame;
			} else if (input[0] == "scroll") {
				e.type = EventType.ScrollWheel;
			} else {
				e.type = input[0] == "click" ? EventType.MouseUp : EventType.MouseDrag;
				clickText = input[1];
				target = input[0] == "click" ? Drawn.FindIndex(c => (c.kind == "button" || c.kind == "toggle") && c.text == input[1] || c.items != null && c.items.Contains(input[1])) : -1;
				if (target < 0) {
					target = Drawn.FindIndex(c => c.label == input[1] && (c.kind == "slider" || c.kind == "toggle"));
				}
				if (input[0] == "slide") {
					GUI.slideValue = float.Parse(input[2]);
				}
			}
			Event.current = e;
			GUI.BeginPass(target);
			Call("OnGUI");
			if (target >= 0 && !GUI.taken || target < 0 && (input[0] == "click" || input[0] == "slide")) {
				Debug.LogWarning("no control takes " + input[0] + " \"" + input[1] + "\"");
			}
		}

		/// <summary>Runs frames at about 60 a second until the condition holds or the time is up.</summary>
		public static bool RunUntil(Func<bool> condition, float seconds) {
			Stopwatch w = Stopwatch.StartNew();
			while (!condition()) {
				if (w.Elapsed.TotalSeconds > seconds || ended) {
					return condition();
				}
				double start = clock.Elapsed.TotalSeconds;
				Frame();
				int rest = (int)((1 / 60.0 - (clock.Elapsed.TotalSeconds - start)) * 1000);
				if (rest > 0) {
					Thread.Sleep(rest);
				}
			}
			return true;
		}

		public static void RunFor(float seconds) { RunUntil(() => false, seconds); }

		/// <summary>Ends as Application.Quit does: OnApplicationQuit on every live behaviour, then the prefs are saved.</summary>
		public static void Quit() {
			ended = true;
			foreach (Component c in components.ToArray()) {
				if (!c.destroyed) {
					Send(c, "OnApplicationQuit");
				}
			}
			DestroyQueued();
			PlayerPrefs.Save();
		}

		/// <summary>Empties the scene, the resources and the prefs, for a fresh start in the same process.</summary>
		public static void Reset() {
			foreach (GameObject g in GameObject.scene.ToArray()) {
				g.DestroyNow();
			}
			components.Clear();
			coroutines.Clear();
			waits.Clear();
			touching.Clear();
			destroyQueue.Clear();
			inputs.Clear();
			Input.axes.Clear();
			Resources.assets.Clear();
			PlayerPrefs.Unload();
			Drawn = new List<Control>();
			quitRequested = ended = false;
		}
	}
}

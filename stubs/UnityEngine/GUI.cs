// Stand-in for Unity's engine: immediate-mode GUI and input. Nothing is drawn; every control records
// what it would draw (kind, text, value) for the frame, and that record is the screen.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	/// <summary>
	/// Records each GUI call as a Host.Control and aims a queued click or slide at the control
	/// whose index Host picks; keys, axes and scroll come from values Host sets each frame.
	/// </summary>
	public enum EventType { MouseDown, MouseUp, MouseDrag, KeyDown, KeyUp, ScrollWheel, Repaint, Layout, Used }
	public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }
	public enum TextAnchor { UpperLeft, MiddleCenter }

	/// <summary>
	/// Keys are numbered from zero here, unlike Unity, where each KeyCode has a fixed value, such
	/// as 97 for A.
	/// </summary>
	public enum KeyCode {
		None, Backspace, Delete, Tab, Return, Escape, Space,
		A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
	}

	public class Event {
		public static Event current = new Event();
		public EventType type = EventType.Repaint;
		public KeyCode keyCode = KeyCode.None;
		public bool isKey { get { return type == EventType.KeyDown || type == EventType.KeyUp; } }
		public void Use() { type = EventType.Used; }
	}

	public static class Input {
		internal static Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static KeyCode keyThisFrame = KeyCode.None;
		internal static float scrollThisFrame;

		public static float GetAxis(string axisName) {
			if (axisName == "Mouse ScrollWheel") {
				return scrollThisFrame;
			}
			float v;
			return axes.TryGetValue(axisName, out v) ? v : 0;
		}

		public static bool GetButton(string buttonName) { return GetAxis(buttonName) != 0; }
		/// <summary>
		/// True in the frame the key is queued, unlike Unity, which reports it only in the frame
		/// the key is released.
		/// </summary>
		public static bool GetKeyUp(KeyCode key) { return key != KeyCode.None && keyThisFrame == key; }
		public static bool anyKeyDown { get { return keyThisFrame != KeyCode.None; } }
	}

	public class GUIContent {
		public string text;
		public GUIContent(string text) { this.text = text; }
	}

	public class GUIStyleState {
		public Color textColor;
		public Texture2D background;
	}

	public class GUIStyle {
		public string name = "";
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public int lineHeight = 20;

		/// <summary>About 10 pixels a character and one line high, with a small margin.</summary>
		public Vector2 CalcSize(GUIContent content) {
			return new Vector2(content.text.Length * 10 + 8, lineHeight + 4);
		}
	}

	public class Font : Object {
		public Material material = new Material((Shader)null);
	}

	public class GUISkin : Object {
		public Font font = new Font();
		public GUIStyle box = new GUIStyle { name = "box" };
		public GUIStyle label = new GUIStyle { name = "label" };
		public GUIStyle button = new GUIStyle { name = "button" };
		public GUIStyle[] customStyles = new GUIStyle[0];

		public GUIStyle GetStyle(string styleName) {
			foreach (GUIStyle s in customStyles) {
				if (s.name == styleName) {
					return s;
				}
			}
			Debug.LogWarning("Unable to find style '" + styleName + "' in skin '" + name + "'");
			return new GUIStyle();
		}
	}

	public static class GUI {
		public delegate void WindowFunction(int id);

		static readonly GUISkin builtinSkin = new GUISkin { name = "builtin" };
		static GUISkin currentSkin = builtinSkin;
		public static GUISkin skin {
			get { return currentSkin; }
			set { currentSkin = value ?? builtinSkin; }
		}
		public static bool changed;

		internal static List<Host.Control> record = new List<Host.Control>();
		internal static int target = -1;
		internal static float slideValue;
		internal static bool taken;
		static string lastBox = "";

		internal static void BeginPass(int targetIndex) {
			record = new List<Host.Control>();
			target = targetIndex;
			taken = false;
			lastBox = "";
		}

		internal static void BeginCall() {
			changed = false;
			skin = null;
		}

		/// <summary>Records a control; true when this pass's input event is aimed at it.</summary>
		static bool Next(string kind, string text, string value, string[] items = null, int selected = -1) {
			Host.Control c = new Host.Control { kind = kind, text = text ?? "", value = value, items = items, selected = selected, label = lastBox };
			record.Add(c);
			bool hit = record.Count - 1 == target && (Event.current.type == EventType.MouseUp || Event.current.type == EventType.MouseDrag);
			if (hit) {
				taken = true;
				changed = true;
				Event.current.Use();
			}
			return hit;
		}

		public static void Box(Rect position, string text) { Box(position, text, null); }
		public static void Box(Rect position, string text, GUIStyle style) {
			Next("box", text, null);
			lastBox = text;
		}

		public static void Label(Rect position, string text) { Next("label", text, null); }
		public static void Label(Rect position, GUIContent content) { Label(position, content.text); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, text); }

		public static bool Button(Rect position, string text) { return Next("button", text, null); }

		public static bool Toggle(Rect position, bool value, string text) {
			return Next("toggle", text, value ? "on" : "off", null) ? !value : value;
		}

		public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue) {
			bool hit = Next("slider", "", value.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture), null);
			return hit ? Mathf.Clamp(slideValue, Math.Min(leftValue, rightValue), Math.Max(leftValue, rightValue)) : value;
		}

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount) {
			return Next("grid", "", null, texts, selected) ? Array.IndexOf(texts, Host.clickText) : selected;
		}

		public static void DrawTexture(Rect position, Texture image) { DrawTexture(position, image, ScaleMode.StretchToFill); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) {
			Next("texture", image == null ? "none" : image.name, null);
		}

		public static void BeginGroup(Rect position) { Next("group", "", ((int)position.width).ToString(), null); }
		public static void EndGroup() { }

		/// <summary>
		/// The scroll position comes back unchanged, unlike Unity, which returns it moved by
		/// dragging or the wheel.
		/// </summary>
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect) {
			Next("scroll", "", ((int)scrollPosition.x) + "," + ((int)scrollPosition.y), null);
			return scrollPosition;
		}
		public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect, bool alwaysShowHorizontal, bool alwaysShowVertical) {
			return BeginScrollView(position, scrollPosition, viewRect);
		}
		public static void EndScrollView() { }

		/// <summary>The window's function runs in place, inside the caller's pass.</summary>
		public static Rect Window(int id, Rect clientRect, WindowFunction func, string text) {
			Next("window", text, null);
			func(id);
			return clientRect;
		}

		public static void FocusWindow(int windowID) { }
	}
}

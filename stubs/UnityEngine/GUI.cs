// Stand-in for UnityEngine's immediate-mode GUI and Input: the event passes, GUI.matrix, groups, and
// a record of what each Repaint pass drew (Unity is not on this machine).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, Repaint = 7, Layout = 8, Used = 12, keyDown = 4 }

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
	}

	public enum TextAnchor { MiddleLeft, MiddleCenter, LowerLeft, LowerCenter }

	public class Event
	{
		public static Event current;
		internal Vector2 screenPosition;
		public EventType type;
		public KeyCode keyCode;

		/// <summary>The pointer in the current GUI space: screen pixels under the inverse of GUI.matrix, less the open groups' offsets.</summary>
		public Vector2 mousePosition
		{
			get { return (Vector2)GUI.matrix.inverse.MultiplyPoint3x4(screenPosition) - GUI.GroupOffset; }
		}
		public void Use() { type = EventType.Used; }
	}

	[Serializable]
	public class GUIContent
	{
		public string text;
		public Texture image;
		public GUIContent() { }
		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, Texture image) { this.text = text; this.image = image; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public TextAnchor alignment;
		public bool wordWrap;
		public int fontSize;

		public GUIStyle() { }

		// Text is measured with a fixed character size: half the font size wide, the font size high.
		int Size { get { return fontSize > 0 ? fontSize : 16; } }
		public float lineHeight { get { return Size; } }
		public Vector2 CalcSize(GUIContent content)
		{
			var lines = (content.text ?? "").Split('\n');
			return new Vector2(lines.Max(l => l.Length) * Size * 0.5f, lines.Length * lineHeight);
		}
		public float CalcHeight(GUIContent content, float width)
		{
			if (!wordWrap) return CalcSize(content).y;
			int perLine = Mathf.Max(1, (int)(width / (Size * 0.5f)));
			return (content.text ?? "").Split('\n').Sum(l => Mathf.Max(1, (l.Length + perLine - 1) / perLine)) * lineHeight;
		}
	}

	public class GUISkin : ScriptableObject
	{
	}

	public static class GUI
	{
		static readonly Stack<Rect> groups = new Stack<Rect>();
		public static Color color = Color.white;
		/// <summary>
		/// Nothing in this stub reads depth, so setting it does not change the order of OnGUI calls
		/// or of drawing, as it does in Unity.
		/// </summary>
		public static int depth;
		public static GUISkin skin;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

		internal static Vector2 GroupOffset { get { return groups.Count > 0 ? groups.Peek().position : Vector2.zero; } }

		internal static void BeginPass()
		{
			matrix = Matrix4x4.identity; color = Color.white; depth = 0;
			groups.Clear();
		}

		/// <summary>Records a drawn texture or text during the Repaint pass, in screen pixels.</summary>
		internal static void RecordDraw(Rect rect, Texture texture, string text)
		{
			if (Event.current == null || Event.current.type != EventType.Repaint) return;
			if (texture == null && string.IsNullOrEmpty(text)) return;
			rect.position += GroupOffset;
			Vector2 a = matrix.MultiplyPoint3x4(new Vector3(rect.xMin, rect.yMin)), b = matrix.MultiplyPoint3x4(new Vector3(rect.xMax, rect.yMax));
			Engine.drawing.Add(new DrawnItem
			{
				Rect = Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y)),
				Text = string.IsNullOrEmpty(text) ? null : text,
				Texture = texture != null ? texture.name : null,
				Alpha = color.a,
			});
		}

		public static void BeginGroup(Rect position) { position.position += GroupOffset; groups.Push(position); }
		public static void EndGroup() { if (groups.Count > 0) groups.Pop(); }

		public static void DrawTexture(Rect position, Texture image) { RecordDraw(position, image, null); }
		/// <summary>
		/// texCoords is ignored: the record holds the whole rect and the texture name, not the
		/// sub-region Unity would draw.
		/// </summary>
		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords) { RecordDraw(position, image, null); }
		public static void Label(Rect position, string text, GUIStyle style) { Label(position, new GUIContent(text), style); }
		public static void Label(Rect position, GUIContent content, GUIStyle style)
		{
			if (style != null && style.normal.background != null) RecordDraw(position, style.normal.background, null);
			if (content.image != null) RecordDraw(position, content.image, null);
			RecordDraw(position, null, content.text);
		}
	}

	public static class GUILayout
	{
		public static void BeginArea(Rect screenRect) { GUI.BeginGroup(screenRect); }
		public static void EndArea() { GUI.EndGroup(); }
	}

	public static class GUIUtility
	{
		public static int hotControl;
		public static void ScaleAroundPivot(Vector2 scale, Vector2 pivotPoint)
		{
			GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.identity, new Vector3(scale.x, scale.y, 1f)) * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
		}
	}

	public static class Input
	{
		static IEnumerable<Event> Frame { get { return Engine.frameEvents; } }
		static bool Pressed(KeyCode key) { return Frame.Any(e => e.type == EventType.KeyDown && e.keyCode == key); }
		static KeyCode Button(string name)
		{
			if (name == "Jump") return KeyCode.Space;
			throw new ArgumentException("Input Button " + name + " is not setup.");
		}

		/// <summary>Pixels, origin at the bottom-left.</summary>
		public static Vector3 mousePosition { get { return new Vector3(Engine.mouse.x, Screen.height - Engine.mouse.y, 0f); } }
		/// <summary>
		/// Any button other than 0 always reads as not released here.
		/// </summary>
		public static bool GetMouseButtonUp(int button) { return button == 0 && Frame.Any(e => e.type == EventType.MouseUp); }
		public static bool GetKeyDown(KeyCode key) { return Pressed(key); }
		public static bool GetButtonDown(string buttonName) { return Pressed(Button(buttonName)); }
		/// <summary>
		/// Gives 1 only in the frame the mapped key went down, not for as long as it is held, as
		/// Unity's raw axis does.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return Pressed(Button(axisName)) ? 1f : 0f; }
	}
}

// Stand-in for UnityEngine's rendering, camera, animation, audio and particle types: they keep what the game reads back and draw or play nothing (Unity is not on this machine).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine {
	public class Shader : Object {
		/// <summary>
		/// Always returns a new shader with the given name, even for a name no shader has, where
		/// Unity returns null.
		/// </summary>
		public static Shader Find(string name) => new Shader { name = name };
		/// <summary>
		/// Global shader values are dropped here, not stored as in Unity.
		/// </summary>
		public static void SetGlobalColor(string name, Color c) {}
		public static void SetGlobalVector(string name, Vector4 v) {}
	}

	public class Material : Object {
		readonly Dictionary<string, object> props = new Dictionary<string, object>();
		internal object owner; // the renderer this material is an instance of
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source) {
			shader = source.shader; renderQueue = source.renderQueue; name = source.name;
			props = new Dictionary<string, object>(source.props);
		}
		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public int passCount => 1;
		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
		public void SetColor(string name, Color c) => props[name] = c;
		public Color GetColor(string name) => props.TryGetValue(name, out var v) && v is Color c ? c : Color.white;
		public void SetFloat(string name, float f) => props[name] = f;
		public void SetTexture(string name, Texture t) => props[name] = t;
		public Texture GetTexture(string name) => props.TryGetValue(name, out var v) ? v as Texture : null;
		public bool SetPass(int pass) => true;
	}

	public class Texture : Object {
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	// Blank: only its size and name.
	public class Texture2D : Texture {
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
	}

	public class Mesh : Object {
		Vector3[] verts = new Vector3[0], norms = new Vector3[0];
		Vector2[] uvs = new Vector2[0];
		Color[] cols = new Color[0];
		List<int[]> subs = new List<int[]> { new int[0] };
		internal object owner; // the MeshFilter this mesh is an instance of
		public Vector3[] vertices { get => verts; set => verts = value ?? new Vector3[0]; }
		public Vector3[] normals { get => norms; set => norms = value ?? new Vector3[0]; }
		public Vector2[] uv { get => uvs; set => uvs = value ?? new Vector2[0]; }
		public Color[] colors { get => cols; set => cols = value ?? new Color[0]; }
		public int vertexCount => verts.Length;
		public int subMeshCount {
			get => subs.Count;
			set { while (subs.Count < value) subs.Add(new int[0]); if (value >= 0 && value < subs.Count) subs.RemoveRange(value, subs.Count - value); }
		}
		public int[] triangles { get => subs.SelectMany(s => s).ToArray(); set => subs = new List<int[]> { value ?? new int[0] }; }
		public int[] GetTriangles(int submesh) => subs[submesh];
		public int[] GetIndices(int submesh) => subs[submesh];
		public void SetTriangles(int[] tris, int submesh) { if (submesh >= subMeshCount) subMeshCount = submesh + 1; subs[submesh] = tris ?? new int[0]; }
		public void Clear() {
			verts = norms = new Vector3[0]; uvs = new Vector2[0]; cols = new Color[0];
			for (int i = 0; i < subs.Count; i++) subs[i] = new int[0];
		}
		public void MarkDynamic() {}
		/// <summary>
		/// Both recalculations do nothing here, so normals keep whatever was assigned, while Unity
		/// recomputes them from the triangles.
		/// </summary>
		public void RecalculateBounds() {}
		public void RecalculateNormals() {}
		internal Mesh Instance(object owner) => new Mesh { name = name + " Instance", owner = owner, verts = (Vector3[])verts.Clone(), norms = (Vector3[])norms.Clone(),
			uvs = (Vector2[])uvs.Clone(), cols = (Color[])cols.Clone(), subs = subs.Select(s => (int[])s.Clone()).ToList() };
	}

	public class MeshFilter : Component {
		public Mesh sharedMesh { get; set; }
		// Like Unity: the first read gives this filter its own copy of the shared mesh (or a new one).
		public Mesh mesh {
			get {
				var m = sharedMesh;
				if (m == null) sharedMesh = m = new Mesh { owner = this };
				else if (!ReferenceEquals(m.owner, this)) sharedMesh = m = m.Instance(this);
				return m;
			}
			set { if (value != null) value.owner = this; sharedMesh = value; }
		}
	}

	public class Renderer : Component {
		Material[] mats = new Material[0];
		public bool enabled { get; set; } = true;
		Material Own(Material m) => m == null || ReferenceEquals(m.owner, this) ? m : new Material(m) { owner = this, name = m.name + " (Instance)" };
		public Material sharedMaterial {
			get => mats.Length > 0 ? mats[0] : null;
			set { var a = mats.Length > 0 ? (Material[])mats.Clone() : new Material[1]; a[0] = value; mats = a; }
		}
		public Material[] sharedMaterials { get => (Material[])mats.Clone(); set => mats = (Material[])(value ?? new Material[0]).Clone(); }
		// Like Unity: reading material(s) gives this renderer its own copies of the shared materials, once.
		public Material material {
			get { if (mats.Length == 0) return null; var m = Own(mats[0]); sharedMaterial = m; return m; }
			set { if (value != null) value.owner = this; sharedMaterial = value; }
		}
		public Material[] materials {
			get { mats = mats.Select(Own).ToArray(); return (Material[])mats.Clone(); }
			set { sharedMaterials = value; foreach (var m in mats) if (m != null) m.owner = this; }
		}
	}

	public class MeshRenderer : Renderer {}

	public class LineRenderer : Renderer {
		Vector3[] points = new Vector3[0];
		public void SetColors(Color start, Color end) {}
		public void SetWidth(float start, float end) {}
		public void SetVertexCount(int count) { var a = new Vector3[Math.Max(0, count)]; Array.Copy(points, a, Math.Min(a.Length, points.Length)); points = a; }
		public void SetPosition(int index, Vector3 position) => points[index] = position;
	}

	// Looks along its transform's forward (+z); viewport (0,0) is bottom-left; z of a projected point is the distance along the view direction.
	public class Camera : Behaviour {
		/// <summary>
		/// Takes the first enabled camera whatever its tag, whereas Unity's Camera.main considers
		/// only a camera tagged MainCamera.
		/// </summary>
		public static Camera main { get { foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled) return c; return null; } }
		public static Camera current => main;
		public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0);
		public float fieldOfView { get; set; } = 60;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5;
		public int pixelWidth => Screen.width;
		public int pixelHeight => Screen.height;
		public float aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1;
		// Half the view's width and height at distance z.
		Vector2 Half(float z) {
			float h = orthographic ? orthographicSize : MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2) * z;
			return new Vector2(h * aspect, h);
		}
		public Vector3 WorldToViewportPoint(Vector3 p) {
			var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
			var h = Half(v.z);
			return new Vector3(0.5f + v.x / h.x / 2, 0.5f + v.y / h.y / 2, v.z);
		}
		public Vector3 ViewportToWorldPoint(Vector3 p) {
			var h = Half(p.z);
			return transform.position + transform.rotation * new Vector3((p.x - 0.5f) * 2 * h.x, (p.y - 0.5f) * 2 * h.y, p.z);
		}
		public Vector3 WorldToScreenPoint(Vector3 p) { var v = WorldToViewportPoint(p); return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z); }
		public Vector3 ScreenToWorldPoint(Vector3 p) => ViewportToWorldPoint(new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z));
	}

	public static class Graphics {
		public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex = -1) {}
		public static void DrawTexture(Rect screenRect, Texture texture, Material mat = null) => GUI.RecordDraw(screenRect, texture, null);
	}

	public static class Gizmos {
		public static Color color { get; set; } = Color.white;
		public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
		public static void DrawLine(Vector3 from, Vector3 to) {}
	}

	// Remembers the last state played and its speed; per instance (a clone starts afresh, as in Unity).
	public class Animator : Behaviour {
		sealed class State {
			public string Current; public float Speed = 1;
		}
		static readonly ConditionalWeakTable<Animator, State> states = new ConditionalWeakTable<Animator, State>();
		State S => states.GetValue(this, _ => new State());
		public float speed { get => S.Speed; set => S.Speed = value; }
		public string CurrentState => S.Current;
		/// <summary>
		/// Play only records the state name, and the parameter setters below keep nothing, so
		/// nothing animates as in Unity.
		/// </summary>
		public void Play(string stateName) => S.Current = stateName;
		public void SetBool(string name, bool value) {}
		public void SetFloat(string name, float value) {}
		public void SetTrigger(string name) {}
		public void SetLayerWeight(int layer, float weight) {}
	}

	public class AnimationState {
		public float speed { get; set; } = 1;
	}

	// Clips are added by name (AddClip); each instance has its own AnimationStates.
	public class Animation : Behaviour, IEnumerable {
		string[] clips = new string[0];
		static readonly ConditionalWeakTable<Animation, List<AnimationState>> states = new ConditionalWeakTable<Animation, List<AnimationState>>();
		List<AnimationState> States => states.GetValue(this, a => a.clips.Select(c => new AnimationState()).ToList());
		public void AddClip(string name) {
			if (clips.Contains(name)) return;
			clips = clips.Append(name).ToArray();
			if (states.TryGetValue(this, out var l)) l.Add(new AnimationState());
		}
		/// <summary>
		/// Returns true for any name, even one never added with AddClip, where Unity returns false;
		/// nothing plays.
		/// </summary>
		public bool Play(string animation) => true;
		public IEnumerator GetEnumerator() => States.GetEnumerator();
	}

	public class AudioClip : Object {
		public AudioClip() {}
		public AudioClip(string name) { this.name = name; }
	}

	public class AudioSource : Behaviour {
		// Name of every clip played, in order (AudioSource.Play and PlayClipAtPoint).
		public static readonly List<string> Played = new List<string>();
		public AudioClip clip { get; set; }
		public float pitch { get; set; } = 1;
		public float volume { get; set; } = 1;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public void Play() { if (clip != null) Played.Add(clip.name); }
		public void Stop() {}
		public void Pause() {}
		public void UnPause() {}
		public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1) { if (clip != null) Played.Add(clip.name); }
	}

	public class AudioListener : Behaviour {
		public static float volume { get; set; } = 1;
	}

	public class ParticleSystem : Component {
		public float startLifetime { get; set; } = 5;
		public void Stop() {}
	}
}

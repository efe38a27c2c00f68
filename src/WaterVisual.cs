/*
 * Draws the water as one mesh made of five StripRenderer strips, each its own submesh and
 * material. Start configures the renderer with this scene's depth, width and colour rules and adds
 * the strips; UpdateDiffuse recolours and regenerates them from Water.Config. Each LateUpdate
 * snaps the object to the camera's x on a grid, and only when rippling or marked dirty reapplies
 * heights and rebuilds the mesh. SetGradient fades the Front material's _Alpha in or out.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

public class WaterVisual : MonoBehaviour {
	public StripRenderer.Strip Background;
	public StripRenderer.Strip Midground;
	public StripRenderer.Strip Foreground;
	public StripRenderer.Strip Stripe;
	public StripRenderer.Strip Front;

	StripRenderer stripRenderer;

	public Water Water;

	public Material BackgroundMaterial;
	public Material MidgroundMaterial;
	public Material ForegroundMaterial;
	public Material StripeMaterial;
	public Material FrontMaterial;

	public Water.WaterConfig Config {
		get {
			return Water.Config;
		}
	}

	public void Start() {
		if (Water == null)
			Water = FindObjectOfType<Water>();

		// IsPointPassed divides x by z + 20 because WidthAtDepth is (depth + 20) * 1.6, so
		// vertices on rows of different widths compare as fractions of their row, always between
		// -0.8 and 0.8.
		stripRenderer = new StripRenderer {
			DepthScaleX = 20f,
			DepthScaleZ = 1f,
			DepthPower = 0.1f,
			DepthOffsetX = 100,
			DepthOffsetZ = 100,

			ColorAtDepth = (depth, strip) => GetSurfaceColor(depth / 50),
			WidthAtDepth = (depth) => (depth + 20) * 1.6f,
			HeightAtPos = Water.GetRippleHeightOffset,
			IsPointPassed = (v1, v2) => (v1.x / (v1.z + 20)) > (v2.x / (v2.z + 20))
		};
		
		// All counts are explicit, so AddStrip derives none; Background's rows shrink from 8 to 2
		// columns, 40 vertices in total.
		Background = stripRenderer.AddStrip(new StripRenderer.Strip(3.5f, 50) { SubdivZ = 8, SubdivXStart = 8, SubdivXEnd = 2 });

		Midground = stripRenderer.AddStrip(new StripRenderer.Strip(-0.5f, 3.5f) { SubdivZ = 2, SubdivXStart = 20, SubdivXEnd = 8 });
		Foreground = stripRenderer.AddStrip(new StripRenderer.Strip(-2.0f, -0.5f) { HeightStart = -0.1f, SubdivZ = 2, SubdivXStart = 40, SubdivXEnd = 20 });
		// Stripe and Front start and end at the same depth, so their two rows coincide and only
		// the HeightStart..HeightEnd blend in UpdateVertices stands them up as vertical bands;
		// Front reaches from 5 below up to 0.
		Stripe = stripRenderer.AddStrip(new StripRenderer.Strip(-2.01f, -2.01f) { HeightStart = -0.08f, HeightEnd = 0.08f, SubdivZ = 2, SubdivXStart = 40, SubdivXEnd = 40 });
		Front = stripRenderer.AddStrip(new StripRenderer.Strip(-2f, -2f) { HeightStart = -5f, HeightEnd = 0f, SubdivZ = 2, SubdivXStart = 4, SubdivXEnd = 40 });
		
		// Front.ColorStart is set only in UpdateDiffuse, so the strips are regenerated here with
		// the face colour.
		UpdateDiffuse();

		water_needUpdate = true;
	}

	public void OnDisable() {
		// Leaves the material at the fully faded-in value, 1 * 0.5.
		FrontMaterial.SetFloat("_Alpha", 0.5f);
	}

	public void SetTheme(Water.WaterConfig config) {
		if (Config != config) {
			Water.Config = config;
			UpdateDiffuse();

			water_needUpdate = true;

			var renderer = GetComponent<MeshRenderer>();
			if (renderer == null) {
				renderer = gameObject.AddComponent<MeshRenderer>();
			}
			// This order must match the strip order in GenerateMesh, since submesh i draws with
			// material i.
			renderer.materials = new[] {
				BackgroundMaterial,
				MidgroundMaterial,
				ForegroundMaterial,
				FrontMaterial,
				StripeMaterial,
			};
		}
	}

	[ContextMenu("Update Visual")]
	public void UpdateVisual() {
		UpdateDiffuse();
		LateUpdate();
	}

	public void UpdateDiffuse() {
		Color faceColor = Config.FaceColor;

		// Colours are premultiplied by alpha; if FaceColor alpha is 0, Front falls back to the
		// surface gradient, because GenerateGeometry blends ColorStart..ColorEnd only when
		// ColorStart alpha is above 0.
		faceColor.r *= faceColor.a;
		faceColor.g *= faceColor.a;
		faceColor.b *= faceColor.a;

		if (Front != null) {
			Front.ColorStart = faceColor;
			Front.ColorEnd = faceColor * 0.8f;
		}

		FrontMaterial.SetColor("_Color", Config.FaceGradient);

		if (stripRenderer != null) {
			stripRenderer.GenerateStripGeometry(Background);
			stripRenderer.GenerateStripGeometry(Midground);
			stripRenderer.GenerateStripGeometry(Foreground);
			stripRenderer.GenerateStripGeometry(Front);
			stripRenderer.GenerateStripGeometry(Stripe);
		}

		water_needUpdate = true;
	}

	void GenerateMesh() {
		var filter = GetComponent<MeshFilter>();
		if (filter == null) {
			filter = gameObject.AddComponent<MeshFilter>();
		}
		Mesh mesh = filter.mesh;
		if (mesh == null) {
			mesh = filter.mesh = new Mesh();
			mesh.MarkDynamic();
		}

		var strips = new[] { Background, Midground, Foreground, Front, Stripe };

		int vcount = 0;

		for (int j = 0; j < strips.Length; j++) {
			var strip = strips[j];
			vcount += strip.Vertices.Length;
		}

		// Arrays are reallocated only when the total vertex count changes; otherwise the
		// same-sized arrays are refilled.
		if (mesh.vertexCount != vcount) {
			Debug.Log("Water vertices changed");
			mesh.vertices = new Vector3[vcount];
			mesh.colors = new Color[vcount];
			mesh.uv = new Vector2[vcount];
		}

		var v = mesh.vertices;
		var c = mesh.colors;
		var uv = mesh.uv;

		var indices = new List<int[]>();

		vcount = 0;

		for (var j = 0; j < strips.Length; j++) {
			var strip = strips[j];
			// ToArray runs immediately, so each strip's indices shift by the vertex count before
			// it: after Background's 40 and Midground's 28, Foreground starts at 68.
			indices.Add(strip.Indices.Select(i => i + vcount).ToArray());
			for (int i = 0; i < strip.Vertices.Length; i++) {
				v[vcount + i] = strip.Vertices[i].Position;
				c[vcount + i] = strip.Vertices[i].Color;
				uv[vcount + i] = strip.Vertices[i].TextureCoordinate;
			}
			vcount += strip.Vertices.Length;
		}

		mesh.vertices = v;
		mesh.colors = c;
		mesh.uv = uv;

		mesh.subMeshCount = indices.Count;

		for (var i = 0; i < indices.Count; i++) {
			mesh.SetTriangles(indices[i], i);
		}
	}

	/// <summary>
	/// ColorAtDepth passes depth / 50, so Background's far edge at depth 50 takes the gradient's
	/// end colour.
	/// </summary>
	private Color GetSurfaceColor(float lerp) {
		var surfaceColor = Config.SurfaceGradient.Evaluate(lerp);

		surfaceColor.r *= surfaceColor.a;
		surfaceColor.g *= surfaceColor.a;
		surfaceColor.b *= surfaceColor.a;

		return surfaceColor;
	}

	public void LateUpdate() {
		// The sign of waterFrontAlpha gives the fade direction: positive values climb to 1,
		// negative ones climb to 0 while their magnitude shrinks, and at exactly 0 or 1 it rests;
		// at 5 per second a full fade takes 0.2 s.
		if (waterFrontAlpha != 0 && waterFrontAlpha != 1) {
			var delta = Time.deltaTime * 5;
			if (waterFrontAlpha < 0)
				waterFrontAlpha = Mathf.Min(waterFrontAlpha + delta, 0);
			else
				waterFrontAlpha = Mathf.Min(waterFrontAlpha + delta, 1);

			FrontMaterial.SetFloat("_Alpha", Mathf.Abs(waterFrontAlpha) * 0.5f);
		}

		if (stripRenderer == null)
			Start();

		var camPos = Camera.main.transform.position;
		// The snap step is Foreground's far-row column spacing, (-0.5 + 20) * 1.6 / 19, about
		// 1.64, so the mesh moves by whole columns and each column lands on a world x where a
		// column already sat.
		var div = stripRenderer.WidthAtDepth(Foreground.DepthEnd) / (Foreground.SubdivXEnd - 1);
		var snappedX = Mathf.Round(Vector3.Dot(camPos, Vector3.right) / div) * div;

		Vector3 snappedPos = transform.position;
		snappedPos.x = snappedX;
		transform.position = snappedPos;

		if (Water.IsRippling || water_needUpdate) {
			// While rippling, the flag stays set; otherwise one rebuild clears it. Background is
			// not updated here, so it keeps the flat heights from GenerateGeometry.
			water_needUpdate = Water.IsRippling;

			stripRenderer.UpdateVertices(snappedPos, Midground);
			stripRenderer.UpdateVertices(snappedPos, Foreground);
			stripRenderer.UpdateVertices(snappedPos, Stripe);
			stripRenderer.UpdateVertices(snappedPos, Front);

			GenerateMesh();
		}
	}


	bool water_needUpdate;
	float waterFrontAlpha = 0.99f;
	/// <summary>
	/// Flips direction: enabling from 1 gives 0.001 and fades in from almost nothing, while
	/// disabling from 1 gives -1 and fades out.
	/// </summary>
	public void SetGradient(bool enabled) {
		if (enabled)
			waterFrontAlpha = Mathf.Max(-waterFrontAlpha, 0.001f);
		else
			waterFrontAlpha = Mathf.Min(-waterFrontAlpha, -0.001f);
	}
}

/*
 * Builds bands of triangles, each Strip covering a depth range. GenerateGeometry lays out rows of
 * vertices whose depth spacing and column counts come from the Subdiv/Depth mapping functions,
 * then stitches each pair of neighbouring rows into triangles, even when their column counts
 * differ. AddStrip fills in any unset counts, builds the geometry and keeps the strip in Strips.
 * UpdateVertices then rewrites heights and horizontal texture coordinates in place from
 * HeightAtPos and a given offset, so it must run after the strip's geometry exists.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class StripRenderer {
	public delegate float HeightAtCallback(float x, float y);

	/// <summary>
	/// TextureCoordinate.y holds the row's 0..1 position from start depth to end depth, which
	/// UpdateVertices reuses as its height blend factor.
	/// </summary>
	public struct VertexPositionColorTexture {
		public Vector3 Position;
		public Color Color;
		public Vector2 TextureCoordinate;

		public VertexPositionColorTexture(Vector3 pos, Color col, Vector2 tex) {
			Position = pos;
			Color = col;
			TextureCoordinate = tex;
		}
	}

	/// <summary>
	/// A Subdiv field left at -1 is derived by AddStrip; a ColorStart with zero alpha makes
	/// GenerateGeometry take colours from ColorAtDepth instead of blending ColorStart to ColorEnd.
	/// </summary>
	public class Strip {
		public readonly float DepthStart;
		public readonly float DepthEnd;
		public int SubdivZ = -1;

		public int SubdivXStart = -1;

		public int SubdivXEnd = -1;

		public float HeightStart;
		public float HeightEnd;

		public Color ColorStart = Color.clear;
		public Color ColorEnd = Color.clear;

		public VertexPositionColorTexture[] Vertices;
		public short[] Indices;

		public Strip(float depthStart, float depthEnd) {
			DepthStart = depthStart;
			DepthEnd = depthEnd;
		}
	}

	public HeightAtCallback HeightAtPos;

	public List<Strip> Strips = new List<Strip>();

	public float DepthOffsetX = 30;
	public float DepthOffsetZ = 15;
	public float DepthPower = 0.3f;
	public float DepthScaleX = 5;
	public float DepthScaleZ = 5;

	public Func<float, float> WidthAtDepth;
	public Func<float, Strip, Color> ColorAtDepth;

	public Vector3 Right = Vector3.right;
	public Vector3 Forward = Vector3.forward;

	/// <summary>
	/// Used while stitching rows to decide whether the current row's next vertex lies behind the
	/// previous row's; the default compares world x only.
	/// </summary>
	public Func<Vector3, Vector3, bool> IsPointPassed = DefaultPointPassed;
	static bool DefaultPointPassed(Vector3 v1, Vector3 v2) {
		return v1.x > v2.x;
	}

	private Color GetColorAtDepth(float depth, Strip strip) {
		return ColorAtDepth(depth, strip);
	}

	/// <summary>
	/// Column count falls with depth: with the defaults, 30 * 5 / (depth + 30) gives 5 at depth 0
	/// and 1 at depth 120.
	/// </summary>
	float SubdivXAtDepth(float depth) {
		return DepthOffsetX * DepthScaleX / (depth + DepthOffsetX);
	}

	/// <summary>
	/// Maps depth to a row coordinate that grows more slowly with distance, so rows placed at even
	/// steps of it sit close together near depth 0 and spread out further back; the defaults give
	/// 37.5 at depth 15.
	/// </summary>
	float SubdivZAtDepth(float depth) {
		return DepthOffsetZ * depth * DepthScaleZ / (depth + DepthOffsetZ);
	}


	/// <summary>
	/// Inverse of SubdivZAtDepth: solving s = O*d*S/(d+O) for d gives s/(S - s/O), so with O = 100
	/// and S = 1 the value 33.33 maps back to depth 50.
	/// </summary>
	float DepthAtSubdivZ(float subdiv) {
		return subdiv / (DepthScaleZ - subdiv / DepthOffsetZ);
	}

	/// <summary>
	/// Rounds the row-coordinate distance up; with the defaults, depths 0 and 15 give 0 and 37.5,
	/// so 38 rows.
	/// </summary>
	int SubdivisionsBetween(float depthStart, float depthEnd) {
		float subdivStart = SubdivZAtDepth(depthStart);
		float subdivEnd = SubdivZAtDepth(depthEnd);

		return Mathf.CeilToInt(subdivEnd - subdivStart);
	}

	/// <summary>
	/// Without a WidthAtDepth callback, the full width equals the depth itself.
	/// </summary>
	float GetWidthAt(float depth) {
		if (WidthAtDepth != null)
			return WidthAtDepth(depth);
		else return depth;
	}

	/// <summary>
	/// Any count left at -1 is derived from depth; the row and column counts are never less than 2,
	/// because GenerateGeometry divides by SubdivZ - 1 and by the column count - 1.
	/// </summary>
	public Strip AddStrip(Strip strip) {
		if (strip.SubdivZ == -1)
			strip.SubdivZ = Math.Max(SubdivisionsBetween(strip.DepthStart, strip.DepthEnd), 2);

		if (strip.SubdivXStart == -1)
			strip.SubdivXStart = Math.Max(Mathf.CeilToInt(SubdivXAtDepth(strip.DepthStart)), 2);

		if (strip.SubdivXEnd == -1)
			strip.SubdivXEnd = Math.Max(Mathf.CeilToInt(SubdivXAtDepth(strip.DepthEnd)), 2);

		GenerateStripGeometry(strip);
		Strips.Add(strip);
		return strip;
	}

	public void GenerateStripGeometry(Strip strip) {
		float widthStart = GetWidthAt(strip.DepthStart);
		float widthEnd = GetWidthAt(strip.DepthEnd);

		GenerateGeometry(strip, strip.ColorStart, strip.ColorEnd, widthStart, widthEnd, strip.SubdivXStart, strip.SubdivXEnd, strip.DepthStart, strip.DepthEnd, strip.SubdivZ, out strip.Vertices, out strip.Indices);
	}

	/// <summary>
	/// Scratch buffers shared by every GenerateGeometry call; they are cleared on entry and copied
	/// out with ToArray, so a strip never holds them.
	/// </summary>
	List<VertexPositionColorTexture> vlist = new List<VertexPositionColorTexture>();
	List<short> ilist = new List<short>();
	public void GenerateGeometry(Strip strip, Color colorStart, Color colorEnd, float widthStart, float widthEnd,
		int subdivXStart, int subdivXEnd, float depthStart, float depthEnd, int subdivZ,
		out VertexPositionColorTexture[] vertices, out short[] indices) {

		vlist.Clear();
		ilist.Clear();

		// Rows are spaced evenly in row-coordinate space between these two values, then mapped
		// back to depth by DepthAtSubdivZ.
		float subdivStart = SubdivZAtDepth(depthStart);
		float subdivEnd = SubdivZAtDepth(depthEnd);

		for (int z = 0; z < subdivZ; z++) {
			// For z > 0, the start lerp equals the previous pass's end lerp, so subdivX1 is the
			// column count of the row emitted just before.
			float vLerpStart = (z - 1) / (float) (subdivZ - 1);
			float vLerpEnd = z / (float) (subdivZ - 1);

			float depth1 = DepthAtSubdivZ(Mathf.Lerp(subdivStart, subdivEnd, vLerpStart));
			float depth2 = DepthAtSubdivZ(Mathf.Lerp(subdivStart, subdivEnd, vLerpEnd));

			int subdivX1 = Mathf.RoundToInt(Mathf.Lerp(subdivXStart, subdivXEnd, vLerpStart));
			int subdivX2 = Mathf.RoundToInt(Mathf.Lerp(subdivXStart, subdivXEnd, vLerpEnd));

			// Only p = 1 runs, so each pass over z adds a single row of subdivX2 vertices at
			// vLerpEnd.
			for (int p = 1; p < 2; p++) {
				float lerpBack = p == 0 ? vLerpStart : vLerpEnd;
				int subdivX = p == 0 ? subdivX1 : subdivX2;
				float depth = p == 0 ? depth1 : depth2;

				float backWidth = Mathf.Lerp(widthStart, widthEnd, lerpBack);

				Color color = colorStart.a > 0 ? Color.Lerp(colorStart, colorEnd, lerpBack) : GetColorAtDepth(depth, strip);

				for (int xi = 0; xi < subdivX; xi++) {
					float lerpX = xi / (float) (subdivX - 1);

					// Columns span -backWidth/2 to +backWidth/2; for a width of 31.2 and 20
					// columns, the spacing is 31.2 / 19, about 1.64.
					float x = Mathf.Lerp(-backWidth, backWidth, lerpX) * 0.5f;

					vlist.Add(new VertexPositionColorTexture(
						Right * x + Forward * depth,
						color,
						new Vector2(x, lerpBack)));
				}
			}

			if (z == 0)
				continue;

			// ivStart indexes the first vertex of the previous row, and ivEnd the first vertex of
			// the row just added.
			int ivStart = vlist.Count - subdivX2 - subdivX1;
			int ivEnd = vlist.Count - subdivX2;
			int ixStart = 0, ixEnd = 0;

			// Zips the two rows together, one triangle per step, advancing along whichever row
			// lags, so rows of subdivX1 and subdivX2 columns yield (subdivX1 - 1) + (subdivX2 - 1)
			// triangles; rows of 8 and 7 columns give 13.
			while (ixStart < subdivX1 - 1 || ixEnd < subdivX2 - 1) {
				bool shouldUseEnd = false;

				if (ixStart >= subdivX1 - 1)
					shouldUseEnd = true;
				else if (ixEnd >= subdivX2 - 1)
					shouldUseEnd = false;
				else {
					Vector3 v1 = vlist[ivStart + ixStart].Position;
					Vector3 v2 = vlist[ivStart + ixStart + 1].Position;

					Vector3 v3 = vlist[ivEnd + ixEnd].Position;
					Vector3 v4 = vlist[ivEnd + ixEnd + 1].Position;

					// If the previous row's next vertex has passed the current row's next vertex,
					// the current row is behind and advances first.
					if (IsPointPassed(v2, v4))
						shouldUseEnd = true;
				}

				// Each triangle takes one edge from the row being advanced and the current vertex
				// of the other row.
				if (shouldUseEnd) {
					ilist.Add((short) (ivEnd + ixEnd));
					ilist.Add((short) (ivEnd + ixEnd + 1));
					ilist.Add((short) (ivStart + ixStart));

					ixEnd++;
				} else {
					ilist.Add((short) (ivStart + ixStart + 1));
					ilist.Add((short) (ivStart + ixStart));
					ilist.Add((short) (ivEnd + ixEnd));

					ixStart++;
				}
			}
		}

		vertices = vlist.ToArray();
		indices = ilist.ToArray();
	}

	/// <summary>
	/// Height restarts from zero on every call, so repeated calls don't accumulate: the sample at
	/// offset plus local x and z, plus HeightStart..HeightEnd blended by TextureCoordinate.y. The
	/// horizontal texture coordinate is recomputed from world x, replacing the value
	/// GenerateGeometry set.
	/// </summary>
	public void UpdateVertices(Vector3 offset, Strip strip) {
		for (int i = 0; i < strip.Vertices.Length; i++) {
			VertexPositionColorTexture vertex = strip.Vertices[i];
			vertex.Position.y = 0;

			if (HeightAtPos != null)
				vertex.Position.y = HeightAtPos(offset.x + vertex.Position.x, offset.z + vertex.Position.z);

			float lerp = vertex.TextureCoordinate.y;

			vertex.Position.y += Mathf.Lerp(strip.HeightStart, strip.HeightEnd, lerp);

			vertex.TextureCoordinate.x = (offset.x + vertex.Position.x) * 0.07f;

			strip.Vertices[i] = vertex;
		}
	}
}

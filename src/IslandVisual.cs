/*
 * Keeps an island's mesh and materials in step with its Island component. Enabling subscribes to
 * the island's change event and forces a full refresh, and disabling unsubscribes. A shape change
 * rebuilds the shared mesh through GenerateMesh. GenerateMesh extrudes the 2D outline between z -1
 * and 1 into side quads and ear-clipped caps, and sorts each triangle into one of three
 * sub-meshes. A biome change only swaps the renderer's materials. GenerateMesh and its helpers are
 * static and work only on their arguments.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Builds the island's mesh from its outline and gives it the biome's materials: sub-mesh 0 is the
/// block, 1 the grass on top of the surface edges and 2 the grass edge hanging down the front.
/// </summary>
[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class IslandVisual : MonoBehaviour
{
	/// <summary>
	/// Full thickness along z. GenerateMesh centres it, so the front cap lies at z -1 and the back
	/// at z 1.
	/// </summary>
	public const float Depth = 2f;
	public const float GrassEdgeHeight = 0.3f;

	/// <summary>
	/// Kept so that OnDisable unsubscribes from the same Island that OnEnable subscribed to.
	/// </summary>
	private Island island;

	public void OnEnable()
	{
		island = GetComponent<Island>();
		if (island != null)
		{
			island.OnChanged += ForceRefresh;
			// Passing All builds the mesh and sets the materials at once, without waiting for the
			// first change.
			ForceRefresh(island, Island.ChangedFlags.All);
		}
	}

	public void OnDisable()
	{
		if (island != null)
		{
			island.OnChanged -= ForceRefresh;
		}
		island = null;
	}

	/// <summary>
	/// Uses its island parameter, not the field. Each flag is tested on its own: Shape rebuilds the
	/// mesh, Biome swaps the materials, and All does both.
	/// </summary>
	public void ForceRefresh(Island island, Island.ChangedFlags flags)
	{
		if (flags.HasFlag(Island.ChangedFlags.Shape))
		{
			MeshFilter filter = GetComponent<MeshFilter>();
			if (filter.sharedMesh == null) { filter.sharedMesh = new Mesh(); }

			// A null outline becomes an empty array, which gives an empty mesh. Only the front cap
			// is built.
			GenerateMesh(filter.sharedMesh, island.Points ?? new Vector2[0], island.Biome, true, false);
		}

		if (flags.HasFlag(Island.ChangedFlags.Biome) && island.Biome != null)
		{
			GetComponent<MeshRenderer>().sharedMaterials = island.Biome.Materials;
		}
	}

	/// <summary>
	/// The outline runs along the surface left to right and back along the underside, so edges
	/// going right are surface. Caps close the front (toward the camera) and the back.
	/// </summary>
	public static void GenerateMesh(Mesh mesh, Vector2[] outline, BiomeConfig biome, bool frontCap, bool backCap)
	{
		var vertices = new List<Vector3>();
		var uvs = new List<Vector2>();
		var block = new List<int>();
		var grass = new List<int>();
		var grassEdge = new List<int>();
		float front = -Depth / 2, back = Depth / 2;

		if (frontCap) { AddCap(outline, front, false, vertices, uvs, block); }
		if (backCap) { AddCap(outline, back, true, vertices, uvs, block); }

		for (int i = 0; i < outline.Length; i++)
		{
			Vector2 a = outline[i];
			Vector2 b = outline[(i + 1) % outline.Length];
			// Only strictly rightward edges are surface; vertical and leftward edges are block.
			// For the outline (0,0), (30,0), (30,-2), (0,-2), only the first edge is grass.
			bool surface = b.x > a.x;

			AddQuad(new Vector3(a.x, a.y, back), new Vector3(b.x, b.y, back), new Vector3(a.x, a.y, front), new Vector3(b.x, b.y, front), vertices, uvs, surface ? grass : block);

			if (surface)
			{
				Vector3 down = new Vector3(0f, -GrassEdgeHeight, 0f);
				AddQuad(new Vector3(a.x, a.y, front), new Vector3(b.x, b.y, front), new Vector3(a.x, a.y, front) + down, new Vector3(b.x, b.y, front) + down, vertices, uvs, grassEdge);
			}
		}

		// Clearing first drops the old triangles, which could otherwise index past a shorter new
		// vertex array.
		mesh.Clear();
		mesh.vertices = vertices.ToArray();
		mesh.uv = uvs.ToArray();
		// The count follows the biome's material list so that sub-meshes and materials pair up by
		// index. With no biome it is the three filled below.
		mesh.subMeshCount = biome != null ? biome.Materials.Length : 3;
		mesh.SetTriangles(block.ToArray(), 0);
		mesh.SetTriangles(grass.ToArray(), 1);
		mesh.SetTriangles(grassEdge.ToArray(), 2);
		mesh.RecalculateNormals();
		mesh.RecalculateBounds();
	}

	static void AddQuad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
	{
		int start = vertices.Count;
		vertices.Add(a); vertices.Add(b); vertices.Add(c); vertices.Add(d);
		// V is y plus z, so the texture runs on across the depth: corner (0,0,1) maps to (0,1) and
		// corner (0,0,-1) maps to (0,-1).
		uvs.Add(new Vector2(a.x, a.y + a.z)); uvs.Add(new Vector2(b.x, b.y + b.z)); uvs.Add(new Vector2(c.x, c.y + c.z)); uvs.Add(new Vector2(d.x, d.y + d.z));
		// The triangles a-b-c and c-b-d share the diagonal b-c, so a-b must be one edge of the
		// quad and c-d the opposite edge.
		triangles.AddRange(new[] { start, start + 1, start + 2, start + 2, start + 1, start + 3 });
	}

	/// <summary>
	/// Ear clipping; collinear points are dropped without a triangle.
	/// </summary>
	static void AddCap(Vector2[] outline, float z, bool flip, List<Vector3> vertices, List<Vector2> uvs, List<int> triangles)
	{
		// The cap vertex for outline index k lands at start + k, which the triangle indices below
		// rely on.
		int start = vertices.Count;
		var remaining = new List<int>();
		// Shoelace sum of twice the signed area. Only its sign is used, to tell the outline's
		// winding.
		float area = 0f;

		for (int i = 0; i < outline.Length; i++)
		{
			Vector2 p = outline[i], q = outline[(i + 1) % outline.Length];
			vertices.Add(new Vector3(p.x, p.y, z));
			uvs.Add(p);
			remaining.Add(i);
			area += p.x * q.y - q.x * p.y;
		}

		while (remaining.Count > 2)
		{
			bool clipped = false;

			for (int i = 0; i < remaining.Count && !clipped; i++)
			{
				int ia = remaining[(i + remaining.Count - 1) % remaining.Count], ib = remaining[i], ic = remaining[(i + 1) % remaining.Count];
				Vector2 a = outline[ia], b = outline[ib], c = outline[ic];
				// Positive for a convex corner in the outline's own winding, zero when collinear,
				// negative when reflex. Mathf.Sign returns 1 for zero area.
				float turn = Cross(b - a, c - b) * Mathf.Sign(area);

				if (turn < 0f) { continue; }

				bool empty = true;
				for (int j = 0; j < remaining.Count && empty && turn > 0f; j++)
				{
					int k = remaining[j];
					if (k != ia && k != ib && k != ic && Inside(outline[k], a, b, c)) { empty = false; }
				}
				if (!empty) { continue; }

				if (turn > 0f)
				{
					// The back cap reverses the order so that it faces away from the front cap.
					triangles.AddRange(flip ? new[] { start + ia, start + ic, start + ib } : new[] { start + ia, start + ib, start + ic });
				}
				remaining.RemoveAt(i);
				clipped = true;
			}

			// If a full pass finds no ear, the points that remain are left uncapped instead of
			// looping forever.
			if (!clipped) { break; }
		}
	}

	static float Cross(Vector2 a, Vector2 b)
	{
		return a.x * b.y - a.y * b.x;
	}

	static bool Inside(Vector2 p, Vector2 a, Vector2 b, Vector2 c)
	{
		// Each d gives p's side of one edge. p counts as inside only when all three share a strict
		// sign, so a point on an edge or corner is outside.
		float d1 = Cross(b - a, p - a), d2 = Cross(c - b, p - b), d3 = Cross(a - c, p - c);
		return (d1 > 0f && d2 > 0f && d3 > 0f) || (d1 < 0f && d2 < 0f && d3 < 0f);
	}
}

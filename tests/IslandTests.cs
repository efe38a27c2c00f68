/*
 * Covers island construction, surface queries, runners, air movement, the island collection,
 * decorations, ripples, mesh generation and batching. Most tests build one standard island with
 * Build and check values worked out from its world surface, which is (10,1), (12,1), (14,3),
 * (18,3) once the local vertices are shifted by the (10,1) position passed to Finish. Tests that
 * query collisions add the island to the scene's collection first, next to the start island the
 * scene already holds.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class IslandTests
{
	/// <summary>
	/// xUnit makes a new instance of the class for each test, so this initializer gives every test
	/// a freshly started scene.
	/// </summary>
	MainScene scene = Scene.Start();

	/// <summary>An island from x 10 to 18 at height 1: flat, a ramp up two units, flat.</summary>
	Island Build(params DecorationTable[] decorations)
	{
		var builder = new GameObject("Builder").AddComponent<IslandBuilder>();
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		builder.DecorationTables = decorations;
		// Decoration runs only when at least one table is passed, so Build() with no arguments
		// gives a bare island.
		builder.AutomaticallyDecorate = decorations.Length > 0;
		builder.AddSurfaceVertex(0, 0);
		builder.AddSurfaceVertex(2, 0);
		builder.AddSurfaceVertex(4, 2);
		builder.AddSurfaceVertex(8, 2);
		// Points stay in local coordinates while the given offset becomes the island's position,
		// so LeftX and RightX come out as 0+10 and 8+10.
		Island island = builder.Finish(new Vector2(10f, 1f)).Island;
		// Finish consumes the builder's surface list.
		Assert.Empty(builder.Surface);
		return island;
	}

	[Fact]
	public void FinishMakesAClosedOutlineAndALinkedPath()
	{
		Island island = Build();

		// The first four outline points are the surface vertices unchanged, and the rest close the
		// outline beneath them, from x 8 back to x 0 without rising above local y 0.
		Assert.Equal(new[] { new Vector2(0, 0), new Vector2(2, 0), new Vector2(4, 2), new Vector2(8, 2) }, island.Points.Take(4));
		Assert.Equal(8f, island.Points[4].x);
		Assert.Equal(0f, island.Points.Last().x);
		Assert.All(island.Points.Skip(4), p => Assert.True(p.y <= 0f));
		Assert.Equal(10f, island.LeftX);
		Assert.Equal(18f, island.RightX);

		// One pathing node per surface vertex, each linked to the next by a walk, with the last
		// one unlinked.
		Assert.Equal(4, island.Pathing.Length);
		for (int i = 0; i < 3; i++)
		{
			Assert.Same(island.Pathing[i + 1], island.Pathing[i].Next);
			Assert.Equal(PathingNode.Transitions.Walk, island.Pathing[i].Transition);
		}
		Assert.Null(island.Pathing[3].Next);
		// Node positions are in world space: vertex (4,2) plus the (10,1) offset.
		Assert.Equal(new Vector2(14f, 3f), island.Pathing[2].Position);
	}

	[Fact]
	public void RayCastAndNearestSurfaceFindTheSurface()
	{
		Island island = Build();
		scene.IslandCollection.Add(island);
		Island hit;
		Vector2 normal;

		// The surface under x 16 is the top at world y 3, so a circle of radius 0.5 touches it
		// when its centre is at 3.5. The returned fraction of the ray is then (13 - 3.5) / 20 =
		// 0.475.
		float t = scene.IslandCollection.RayCast(new Vector2(16f, 13f), new Vector2(0f, -20f), 0.5f, out hit, out normal);

		Assert.Same(island, hit);
		Assert.Equal((13f - 3.5f) / 20f, t, 3);
		Assert.Equal(Vector2.up, normal);
		Assert.Equal(new Vector2(6f, 2f), island.GetNearestSurfacePoint(new Vector2(6f, 5f)));
		// Nearest-point queries take local coordinates. From (2,2), the closest point on the ramp
		// from (2,0) to (4,2) is the projection (3,1).
		Assert.Equal(new Vector2(3f, 1f), island.GetNearestSurfacePoint(new Vector2(2f, 2f)));
	}

	[Fact]
	public void RunnerProgressesAcrossSegmentsAndReportsTheRest()
	{
		// The second argument is the gap kept between surface and position, which is 0.5 in the
		// later asserts.
		var runner = new IslandRunner(Build(), 0.5f);
		int segments = 0;
		runner.OnSegment += (r, gradient) => segments++;
		runner.SetPosition(new Vector2(11f, 1.5f));

		Assert.Equal(0, runner.PointId);
		// From x 11, the flat first segment ends at 12 after 1 of the 2 units, so 1 is returned
		// and the runner steps onto segment 1, firing OnSegment once.
		Assert.Equal(1f, runner.ProgressX(2f), 3);
		Assert.Equal(1, runner.PointId);
		// The ramp segment has room for a full unit, so nothing is left over and the runner stops
		// at x 13, where the ramp is at world y 2.
		Assert.Equal(0f, runner.ProgressX(1f), 3);
		Assert.Equal(new Vector2(13f, 2f), runner.SurfacePosition);
		Assert.Equal(new Vector2(13f, 2.5f), runner.Position);
		Assert.Equal(1, segments);
	}

	[Theory]
	[InlineData(16f, true)]
	[InlineData(30f, false)]
	public void AirMovementLandsOnAnIslandOrCrossesTheWaterLine(float x, bool overIsland)
	{
		Island island = Build();
		scene.IslandCollection.Add(island);
		Vector2 position = new Vector2(x, 6f);
		float timeLeft = 1f;
		Island hit;
		Vector2 normal;
		bool? water;

		// water is null after a landing on an island and true after crossing the water line. Over
		// x 16 the circle stops on the top at y 3 + 0.5, and at x 30 no island is below.
		Actor.DoAir(scene.IslandCollection, ref position, new Vector2(1f, -10f), ref timeLeft, 0.5f, out hit, out normal, out water);

		if (overIsland)
		{
			Assert.Same(island, hit);
			Assert.Null(water);
			Assert.Equal(3.5f, position.y, 2);
		}
		else
		{
			Assert.Null(hit);
			Assert.True(water);
			Assert.InRange(position.y, Water.WaterHeight - 0.1f, Water.WaterHeight);
		}
	}

	[Fact]
	public void AirMovementSpendsTheTimeUpToTheWaterLine()
	{
		Vector2 position = new Vector2(30f, 6f);
		float timeLeft = 0.5f;
		Island hit;
		Vector2 normal;
		bool? water;

		// Falling 20 a second, the water line 8 below is reached after 0.4 of the 0.5 seconds.
		Actor.DoAir(scene.IslandCollection, ref position, new Vector2(8f, -20f), ref timeLeft, 0.5f, out hit, out normal, out water);

		Assert.True(water);
		// 0.5 - 0.4 seconds remain unspent.
		Assert.Equal(0.1f, timeLeft, 2);
		// The sideways speed of 8 runs only for the 0.4 seconds spent: 30 + 8 * 0.4.
		Assert.Equal(33.2f, position.x, 1);
	}

	[Fact]
	public void CollectionFindsIslandsByRangeAndUnloadsThoseBehind()
	{
		Island island = Build();
		scene.IslandCollection.Add(island);

		// Only the new island overlaps 11 to 12, while x 10 falls on both it and the start island,
		// where the new island's left edge meets it.
		using (var bin = scene.IslandCollection.FindChunksInRange(11f, 12f)) Assert.Equal(new[] { island }, bin);
		using (var bin = scene.IslandCollection.FindChunksAt(10f)) Assert.Equal(2, bin.Count);

		scene.IslandCollection.UnloadFrontier = new GameObject("Frontier").transform;
		scene.IslandCollection.UnloadFrontier.position = new Vector3(70f, 0f, 0f);
		// With the frontier at x 70, one frame unloads islands lying wholly behind it, which
		// removes the new island (right edge 18) but keeps the start island.
		Engine.Step(Scene.FrameTime);

		Assert.Equal(new[] { scene.StartIsland }, scene.IslandCollection.Islands);
		// Unity's overloaded == reports a destroyed object as equal to null.
		Assert.True(island == null);
	}

	[Fact]
	public void DecorationsArePlacedOnTheSurfaceApartFromEachOther()
	{
		var rock = Engine.Prefab("Rock").AddComponent<Obstacle>();
		var table = new GameObject("Decorations").AddComponent<DecorationTable>();
		table.Entries = new[] { new DecorationTable.Entry { Prefab = rock } };
		table.Density = 2f;

		Island island = Build(table);

		var rocks = island.Obstacles.Select(o => o.transform.position).OrderBy(p => p.x).ToArray();
		Assert.InRange(rocks.Length, 2, 4);
		// Each sits on the lowest surface point under its footprint, x - 0.5 on this rising island.
		Assert.All(rocks, p => Assert.Equal(1f + Mathf.Clamp(p.x - 0.5f - 12f, 0f, 2f), p.y, 3));
		// Neighbouring rocks, sorted by x, are at least twice the obstacle's margin apart.
		for (int i = 1; i < rocks.Length; i++) Assert.True(rocks[i].x - rocks[i - 1].x >= 2f * rock.Margin);
	}

	[Fact]
	public void RipplesRingAnIslandWhoseEndsDipUnderTheWater()
	{
		var builder = new GameObject("Builder").AddComponent<IslandBuilder>();
		builder.EmptyIslandPrefab = scene.IslandPrefab;
		builder.AddSurfaceVertex(0, -3);
		builder.AddSurfaceVertex(2, -1);
		builder.AddSurfaceVertex(4, -1);
		builder.AddSurfaceVertex(6, -3);

		// The ends sit at world y -3 and the middle at -1, and the asserts expect ripple triangles
		// where such ends reach the water.
		Island island = builder.Finish(new Vector2(10f, 0f)).Island;

		Assert.NotEmpty(island.GetComponentInChildren<IslandRipples>().GetComponent<MeshFilter>().sharedMesh.triangles);
	}

	[Fact]
	public void TheMeshHasBlockGrassAndGrassEdgeParts()
	{
		var mesh = new Mesh();

		// A unit square whose top edge is at y 1.
		IslandVisual.GenerateMesh(mesh, new[] { new Vector2(0, 1), new Vector2(1, 1), new Vector2(1, 0), new Vector2(0, 0) }, scene.Biome, true, true);

		Assert.Equal(3, mesh.subMeshCount);
		// Submesh 0 is the block, submesh 1 the grass and submesh 2 the grass edge, with the grass
		// parts two triangles each.
		Assert.Equal(4 * 3 + 3 * 6, mesh.GetTriangles(0).Length);
		Assert.Equal(6, mesh.GetTriangles(1).Length);
		Assert.Equal(6, mesh.GetTriangles(2).Length);
		Assert.All(mesh.GetTriangles(1), i => Assert.Equal(1f, mesh.vertices[i].y));
		// A built island's renderer uses the biome's materials in submesh order.
		Assert.Equal(scene.Biome.Materials, Build().GetComponent<MeshRenderer>().sharedMaterials);
	}

	[Fact]
	public void BatchingMergesPartsOfOneMaterialIntoOneBatchWithIndicesPast32767()
	{
		var material = new Material(Shader.Find("Props"));
		var model = new GameObject("Model");
		for (int i = 0; i < 2; i++)
		{
			var part = new GameObject("Part");
			part.transform.parent = model.transform;
			// Each part has 20000 vertices and one triangle that uses the last vertex.
			part.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new Vector3[20000], uv = new Vector2[20000], triangles = new[] { 0, 1, 19999 } };
			part.AddComponent<MeshRenderer>().sharedMaterial = material;
		}
		var batches = new BatchGenerator();

		// The second part's indices are shifted by the first part's 20000 vertices, which takes
		// them past 32767, the top of a signed 16-bit index.
		batches.AppendModel(model.transform, null);

		BatchGenerator.Batch batch = Assert.Single(batches.Batches);
		Assert.Same(material, batch.Material);
		Assert.Equal(new[] { 0, 1, 19999, 20000, 20001, 39999 }, batch.Indices);
	}
}

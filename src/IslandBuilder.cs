/*
 * Builds one terrain island at a time from integer vertices: a surface line is added or randomly
 * generated, an underside is derived beneath it, obstacles and extras are placed along it, and
 * Finish turns all of it into an instantiated Island. Finish fills in a missing surface or
 * underside and runs decoration, then builds the outline and pathing. After that it returns every
 * pooled vertex, obstacle and extra to the static pools and clears the lists, so the same builder
 * can start the next island. SurfaceScanner walks the surface one X column at a time for the
 * underside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


public class IslandBuilder : MonoBehaviour {
	/// <summary>
	/// Integer grid point; Surface and Underside are expected to stay ordered by X for the scanner
	/// and GetSurfaceY.
	/// </summary>
	[Serializable]
	public class IslandVertex {
		public int X;
		public int Y;
	}

	[Serializable]
	public class PlacedObstacle {
		public Obstacle Prefab;
		public Vector2 Position;
	}

	[Serializable]
	public class PlacedExtra {
		public Transform Prefab;
		public Vector2 Position;
	}

	/// <summary>
	/// Cursor over Surface: X is the current column and SegmentIndex the vertex at or left of it,
	/// so GetVertex(0) and GetVertex(1) bracket X; as a struct, each copy advances independently.
	/// </summary>
	public struct SurfaceScanner {
		public IslandBuilder Builder;
		public int X;
		public int SegmentIndex;

		/// <summary>
		/// Steps SegmentIndex past every vertex at or before the new column, then moves X, clamped
		/// to the last surface X. Example: surface X 0, 2, 5, X 1, dx 2: the vertex at 2 is at most
		/// 3 so SegmentIndex becomes 1, the vertex at 5 stops it, X becomes 3. On an empty surface
		/// X stays put.
		/// </summary>
		public void Advance(int dx)
		{
			// Move segment pointer forward until it's valid
			for (var seg = GetVertex(1); seg != null && seg.X <= X + dx; seg = GetVertex(1)) {
				++SegmentIndex;
			}

			if (Builder.Surface.Count > 0) {
				X = Mathf.Min(X + dx, Builder.Surface[Builder.Surface.Count - 1].X);
			}
		}

		/// <summary>
		/// Returns null instead of throwing when the offset falls outside the surface, which GetY
		/// and GenerateUnderside use to handle both ends.
		/// </summary>
		public IslandVertex GetVertex(int offset)
		{
			if (SegmentIndex + offset < 0) return null;
			if (SegmentIndex + offset >= Builder.Surface.Count) return null;
			return Builder.Surface[SegmentIndex + offset];
		}

		/// <summary>
		/// Needs at least one surface vertex; since Advance clamps X to the last vertex, this turns
		/// true once the scanner reaches it.
		/// </summary>
		public bool IsAtEnd()
		{
			return X >= Builder.Surface[Builder.Surface.Count - 1].X;
		}

		/// <summary>
		/// Interpolates between the bracketing vertices; at either end it returns the one vertex
		/// present, and 0 on an empty surface.
		/// </summary>
		public float GetY()
		{
			var a = GetVertex(0);
			var b = GetVertex(1);

			if (a == null && b == null) return 0;
			if (a == null || b == null) return (a ?? b).Y;

			float t = (X - a.X) / (float)(b.X - a.X);
			return Mathf.Lerp(a.Y, b.Y, Mathf.Clamp01(t));
		}
	}

	public struct EndInfo {
		public int X;
		public int Y;
	}

	/// <summary>
	/// A free X interval between neighbouring obstacles' margins in which an obstacle can be
	/// centred.
	/// </summary>
	public struct PlacementRange {
		public float Start;
		public float End;
	}

	/// <summary>
	/// Length is the last surface X and EndY its Y, so a caller can continue the next island from
	/// there.
	/// </summary>
	public struct Result {
		public Island Island;
		public int Length;
		public int EndY;
	}

	/// <summary>
	/// Static, so these objects are shared by all builders; Finish releases into them.
	/// </summary>
	public static Pool<IslandVertex> IslandVertexPool = new Pool<IslandVertex>();
	public static Pool<PlacedObstacle> PlacedObstaclePool = new Pool<PlacedObstacle>();
	public static Pool<PlacedExtra> PlacedExtraPool = new Pool<PlacedExtra>();

	public Island EmptyIslandPrefab;
	/// <summary>
	/// Probability per step that the surface goes level; otherwise the slope changes by at most one
	/// from the previous step.
	/// </summary>
	public float FlatBias = .5f;
	public List<IslandVertex> Surface = new List<IslandVertex>();
	public List<IslandVertex> Underside = new List<IslandVertex>();
	public List<PlacedObstacle> Obstacles = new List<PlacedObstacle>();
	public List<PlacedExtra> Extras = new List<PlacedExtra>();

	public bool AutoSurface;

	public int AutoSurfaceYStart;
	public int AutoSurfaceYStartMin;
	public int AutoSurfaceYStartMax;
	public int AutoSurfaceLengthMin;
	public int AutoSurfaceLengthMax;
	public int AutoSurfaceYMin;
	public int AutoSurfaceYMax;

	public DecorationTable[] DecorationTables;
	public bool AutomaticallyDecorate;

	/// <summary>
	/// Per-builder counter used only to name instantiated islands.
	/// </summary>
	private int nextIslandIndex = 1;

	/// <summary>
	/// Always starts at X 0 and segment 0, then advances by x, so the scanner sits at column x
	/// clamped to the surface end.
	/// </summary>
	public SurfaceScanner CreateScanner(int x = 0)
	{
		var scanner = new SurfaceScanner {
			Builder = this,
			X = 0,
			SegmentIndex = 0
		};

		if (x != 0) {
			scanner.Advance(x);
		}

		return scanner;
	}

	/// <summary>
	/// Inserts before the first vertex with a greater X, keeping Surface sorted; a vertex with an
	/// equal X goes after existing ones.
	/// </summary>
	public void AddSurfaceVertex(int x, int y)
	{
		var p = IslandVertexPool.Obtain();
		p.X = x;
		p.Y = y;

		for (int i = 0; i < Surface.Count; i++) {
			var cp = Surface[i];

			if (cp.X > p.X) {
				Surface.Insert(i, p);
				return;
			}
		}
		Surface.Add(p);
	}

	/// <summary>
	/// Keeps Obstacles sorted by Position.x, which the gap search in AttemptPlacement relies on;
	/// ties go after existing entries.
	/// </summary>
	public void AddObstacle(PlacedObstacle placedObstacle)
	{
		for (int i = 0; i < Obstacles.Count; i++) {
			if (Obstacles[i].Position.x > placedObstacle.Position.x) {
				Obstacles.Insert(i, placedObstacle);
				return;
			}
		}
		Obstacles.Add(placedObstacle);
	}

	/// <summary>
	/// Random walk from (x0, y0) until X reaches x0 + length; steps are 1 or 2 wide, so the last X
	/// can overshoot by one. Returns the final vertex.
	/// </summary>
	public EndInfo GenerateSurface(int x0, int y0, int length, int yMin, int yMax)
	{
		// Add first point where new segment begins
		Surface.Add(new IslandVertex {
			X = x0,
			Y = y0
		});

		int cx = x0;
		int cy = y0;
		int tilt = 1;
		while (cx < x0 + length) {
			if (UnityEngine.Random.value < FlatBias) {
				tilt = 0;
			} else {
				// The new slope stays within one of the last and within -1..1; int Range excludes
				// its upper bound, hence the + 1.
				int above = Mathf.Min(tilt + 1, 1);
				int below = Mathf.Max(tilt - 1, -1);
				tilt = UnityEngine.Random.Range(below, above + 1);
			}

			int nx = cx + UnityEngine.Random.Range(1, 3);
			// Clamps into yMin..yMax and then to one unit from cy, so a start outside the band
			// moves back by at most one per step.
			int ny = Mathf.Clamp(Mathf.Clamp(cy + tilt, yMin, yMax), cy - 1, cy + 1);

			Surface.Add(new IslandVertex {
				X = nx,
				Y = ny
			});

			cx = nx;
			cy = ny;
		}

		return new EndInfo {
			X = cx,
			Y = cy
		};
	}


	/// <summary>
	/// Random walk aimed at (x1, y1): once the remaining width is too small for the remaining
	/// height, it switches to 45-degree steps toward y1.
	/// </summary>
	public void GenerateSurface(int x0, int y0, int x1, int y1)
	{
		Surface.Add(new IslandVertex {
			X = x0,
			Y = y0
		});
		int cx = x0;
		int cy = y0;
		int tilt = 1;
		while (cx < x1) {
			if (UnityEngine.Random.value < FlatBias) {
				tilt = 0;
			} else {
				int above = Mathf.Min(tilt + 1, 1);
				int below = Mathf.Max(tilt - 1, -1);
				tilt = UnityEngine.Random.Range(below, above + 1);
			}

			int nx = Mathf.Min(cx + UnityEngine.Random.Range(1, 3), x1);
			int ny = cy + tilt;

			// Example: cx 6, cy 0, target (10, 3), step gives nx 7, ny 0; 10 - 7 - 1 = 2 < 3, so s
			// = min(4, 3) = 3 and the vertex becomes (9, 3). Next nx is capped at 10, the test is
			// -1 < |3 - ny|, s is 0, and the vertex lands on (10, 3).
			if (x1 - nx - 1 < Mathf.Abs(y1 - ny)) {
				int s = Mathf.Min(x1 - cx, Mathf.Abs(y1 - cy));
				if (s > 0) {
					nx = cx + s;
					ny = cy + s * Math.Sign(y1 - cy);
				} else {
					nx = x1;
					ny = y1;
				}
			}
			

			Surface.Add(new IslandVertex {
				X = nx,
				Y = ny
			});

			cx = nx;
			cy = ny;
		}
	}

	/// <summary>
	/// Sets each column's underside 2 or 3 units below the lower of the two bracketing surface
	/// vertices. When that depth changes, a vertex at the old depth is added at the same X before
	/// the new one, so the underside is flat runs joined by vertical steps, ordered left to right.
	/// </summary>
	public void GenerateUnderside()
	{
		if (Underside.Count > 0) {
			throw new System.InvalidOperationException("Cannot add underside to Island which already has an underside.");
		}

		if (Surface.Count < 2) {
			throw new System.InvalidOperationException("Cannot add underside to Island which has less than 2 surface vertices.");
		}
		var scanner = CreateScanner(0);

		int? lastY = null;

		do {
			int minY = int.MaxValue;
			var a = scanner.GetVertex(0);
			if (a != null) minY = Mathf.Min(minY, a.Y);
			var b = scanner.GetVertex(1);
			if (b != null) minY = Mathf.Min(minY, b.Y);

			// Int Range(2, 4) yields 2 or 3.
			int nextY = minY - UnityEngine.Random.Range(2, 4);

			if (lastY != nextY || lastY == null) {
				if (lastY != null) {
					var step = IslandVertexPool.Obtain();
					step.X = scanner.X;
					step.Y = lastY.Value;
					Underside.Add(step);
				}
				var v = IslandVertexPool.Obtain();
				v.X = scanner.X;
				v.Y = nextY;
				Underside.Add(v);
			}

			lastY = nextY;
			scanner.Advance(1);
		} while (!scanner.IsAtEnd());
		// Closes the underside at the scanner's final column, the last surface X.
		var last = IslandVertexPool.Obtain();
		last.X = scanner.X;
		last.Y = lastY != null ? lastY.Value : 0;
		Underside.Add(last);
	}

	/// <summary>
	/// Each table adds its own content to this builder, in array order.
	/// </summary>
	public void GenerateDecorations()
	{
		for (int i = 0; i < DecorationTables.Length; ++i) {
			DecorationTables[i].GenerateDecorations(this);
		}
	}

	/// <summary>
	/// Collects gaps between placed obstacles on overlapping layers that are at least twice this
	/// obstacle's margin wide, picks one at random and a centre X at least a margin inside both
	/// ends; returns null if none fits. Example: margin 1, one placed obstacle at x 5 with margin
	/// 1, surface end 12: ranges [0, 4] and [6, 12].
	/// </summary>
	public PlacedObstacle AttemptPlacement(Obstacle obstacle)
	{
		float requiredMargin = obstacle.Margin * 2;
		var placementRanges = new List<PlacementRange>();

		float surfaceEnd = Surface[Surface.Count - 1].X;
		float current = 0;

		for (int i = 0; i < Obstacles.Count; ++i) {
			var placed = Obstacles[i];

			// Check if the layers are compatible
			if ((placed.Prefab.Layer & obstacle.Layer) == 0) continue;

			// Calculate the end of the current placement
			float end = placed.Position.x - placed.Prefab.Margin;
			if (end > surfaceEnd) end = surfaceEnd;

			// From the previous checkpoint to the end of this placement is available, add a placement range
			if (end - current >= requiredMargin) {
				placementRanges.Add(new PlacementRange {
					Start = current,
					End = end
				});
			}

			// Set the start of the next placement
			current = Mathf.Max(current, placed.Position.x + placed.Prefab.Margin);

			// No more placements are possible, break the loop
			if (current > surfaceEnd) break;
		}

		// If it's possible to fit between the last checkpoint and the end of the island, add that as a placement range as well
		if (surfaceEnd - current >= requiredMargin) {
			placementRanges.Add(new PlacementRange {
				Start = current,
				End = surfaceEnd
			});
		}

		// Cannot be placed
		if (placementRanges.Count == 0) return null;

		 // Select a random range and place within it
		var selection = placementRanges[UnityEngine.Random.Range(0, placementRanges.Count)];
		float xf = UnityEngine.Random.Range(selection.Start + obstacle.Margin, selection.End - obstacle.Margin);

		// Check the height, select the placement height (min or max depending on gravity direction)
		// and place
		int width = Mathf.Clamp(Mathf.RoundToInt(obstacle.PlacementWidth), 2, 5);
		float? lowest = null;
		float? highest = null;

		for (int i = 0; i < width; ++i) {
			// width is at least 2, so width - 1 is never zero and the samples include both edges.
			float t = i / (float)(width - 1);
			float x = Mathf.Lerp(xf - obstacle.PlacementWidth * .5f, xf + obstacle.PlacementWidth * .5f, t);

			// Check heights
			float sy = GetSurfaceY(x);

			if (lowest == null || sy < lowest.Value) {
				lowest = sy;
			}
			if (highest == null || sy > highest.Value) {
				highest = sy;
			}
		}

		float? f = obstacle.PlaceUpwards ? highest : lowest;
		float py = f != null ? f.Value : 0;

		// Add obstacle
		var oi = PlacedObstaclePool.Obtain();
		oi.Prefab = obstacle;
		oi.Position = new Vector2(xf, py);
		// The placement joins Obstacles, so later calls leave room around it.
		AddObstacle(oi);

		return oi;
	}

	/// <summary>
	/// Interpolates on the first segment whose right end lies past x; x before the first vertex
	/// gives the first Y, x at or past the last vertex gives the last Y.
	/// </summary>
	public float GetSurfaceY(float x)
	{
		if (Surface.Count < 2) {
			throw new System.InvalidOperationException("Cannot get Y of an island with less than 2 surface points.");
		}

		for (int i = 0; i < Surface.Count - 1; ++i) {
			var a = Surface[i];
			var b = Surface[i + 1];

			if (x < b.X) {
				float t = (x - a.X) / (float)(b.X - a.X);
				return Mathf.Lerp(a.Y, b.Y, Mathf.Clamp01(t));
			}
		}
		return Surface[Surface.Count - 1].Y;
	}

	/// <summary>
	/// Starts at X 0. The start Y gets a random offset from the inclusive min..max range, then a
	/// clamp into the Y band, only when min and max differ. The length range excludes
	/// AutoSurfaceLengthMax.
	/// </summary>
	public void AutoGenerateSurface()
	{
		if (Surface.Count > 0) {
			throw new System.InvalidOperationException("Cannot generate a surface on an island that already has a surface.");
		}

		int y0 = AutoSurfaceYStart;
		if (AutoSurfaceYStartMin != AutoSurfaceYStartMax) {
			y0 = Mathf.Clamp(y0 + UnityEngine.Random.Range(AutoSurfaceYStartMin, AutoSurfaceYStartMax + 1), AutoSurfaceYMin, AutoSurfaceYMax);
		}
		
		this.GenerateSurface(
			0,
			y0,
			UnityEngine.Random.Range(AutoSurfaceLengthMin, AutoSurfaceLengthMax),
			AutoSurfaceYMin,
			AutoSurfaceYMax
		);
	}

	/// <summary>
	/// Steps run in order: auto surface, underside, decorations, outline and pathing,
	/// instantiation, then obstacles and extras, which need the Island to exist.
	/// </summary>
	public Result Finish(Vector2 position)
	{
		if (Surface.Count == 0 && AutoSurface) {
			AutoGenerateSurface();
		}

		if (Surface.Count < 2) {
			throw new System.InvalidOperationException("Cannot finish an island with less than 2 surface points.");
		}

		if (Underside.Count == 0) {
			GenerateUnderside();
		}

		if (AutomaticallyDecorate) {
			GenerateDecorations();
		}

		// Create point list
		var points = new Vector2[Surface.Count + Underside.Count];
		for (int i = 0; i < Surface.Count; ++i) {
			points[i] = TransformForIsland(Surface[i]);
		}
		for (int i = 0; i < Underside.Count; ++i) {
			points[Surface.Count + i] = TransformForIsland(Underside[Underside.Count - 1 - i]);
		}

		// One node per surface vertex, each linked to the next with Walk; the last node keeps its
		// default Next and Transition.
		var nodes = new PathingNode[Surface.Count];
		for (int i = 0; i < Surface.Count; ++i) {
			var vertex = Surface[i];
			var node = new PathingNode {
				LocalPosition = new Vector2(vertex.X, vertex.Y),
				Position = position + new Vector2(vertex.X, vertex.Y)
			};
			nodes[i] = node;

			if (i > 0) {
				var prev = nodes[i - 1];
				prev.Transition = PathingNode.Transitions.Walk;
				prev.Next = node;
			}
		}

		// Generate island object
		Island island = Instantiate(EmptyIslandPrefab).GetComponent<Island>();
		island.Points = points;
		island.NotifyChanged(Island.ChangedFlags.All);
		island.Pathing = nodes;
		island.name = "Generated Island #" + nextIslandIndex++;
		island.gameObject.SetActive(true);

		// Place obstacles
		for (int i = 0; i < Obstacles.Count; ++i) {
			var oi = Obstacles[i];
			oi.Prefab.Place(island, oi.Position);
		}

		// Place extras
		for (int i = 0; i < Extras.Count; ++i) {
			var extra = Extras[i];
			var instance = Instantiate(extra.Prefab).GetComponent<Transform>();
			// Parented to the island so the stored island-local position applies.
			instance.transform.parent = island.transform;
			instance.transform.localPosition = extra.Position;
		}

		// Set after children are added; obstacle and extra positions are local, so they move with
		// the island.
		island.transform.position = position;
		// Read before the lists are cleared below.
		var result = new Result {
			Island = island,
			Length = Surface[Surface.Count - 1].X,
			EndY = Surface[Surface.Count - 1].Y
		};

		// Reclaim all vertices
		for (int i = 0; i < Surface.Count; ++i) {
			// Clearing every list leaves the builder empty for the next island.
			IslandVertexPool.Release(Surface[i]);
		}
		Surface.Clear();
		for (int i = 0; i < Underside.Count; ++i) {
			IslandVertexPool.Release(Underside[i]);
		}
		Underside.Clear();

		// Reclaim all placements
		for (int i = 0; i < Obstacles.Count; ++i) {
			PlacedObstaclePool.Release(Obstacles[i]);
		}
		Obstacles.Clear();

		// Reclaim all extras
		for (int i = 0; i < Extras.Count; ++i) {
			PlacedExtraPool.Release(Extras[i]);
		}
		Extras.Clear();
		return result;
	}

	/// <summary>
	/// Transforms a vertex for this island
	/// </summary>
	/// <param name="vertex">The vertex to transform</param>
	private Vector2 TransformForIsland(IslandVertex vertex)
	{
		return new Vector2 {
			x = vertex.X,
			y = vertex.Y,
		};
	}
}

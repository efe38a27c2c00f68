using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Runs in edit mode so OnEnable fills Bounds for edit-time queries and gizmos.
/// </summary>
[ExecuteInEditMode]
public class Island : MonoBehaviour
{
    public BiomeConfig Biome;
    public Vector2[] Points;
    public Action<Island, ChangedFlags> OnChanged;
    public PathingNode[] Pathing;
    public bool IsPermanent;

    [NonSerialized]
    private Obstacle[] obstacles;

    public BaseTutorial Tutorial;

    public Vector2 Position
    {
        get { return transform.position.XY(); }
        set { transform.position = new Vector3(value.x, value.y, 0); }
    }

    /// <summary>
    /// Local-space extents of Points, refreshed only in OnEnable and on a Shape change; LeftX and
    /// RightX add only the x position, no scale or rotation.
    /// </summary>
    public Rect Bounds { get; private set; }
    /// <summary>
    /// The min-X in global space.
    /// </summary>
    public float LeftX { get { return Position.x + Bounds.xMin; } }
    /// <summary>
    /// The max-X in global space.
    /// </summary>
    public float RightX { get { return Position.x + Bounds.xMax; } }

    /// <summary>
    /// Cached on first read, so obstacles added as children later are not picked up; the field is
    /// not serialized, so the cache is rebuilt after a reload.
    /// </summary>
    public Obstacle[] Obstacles {
        get
        {
            if (obstacles == null)
                obstacles = GetComponentsInChildren<Obstacle>();
            return obstacles;
        }
    }

    public void OnEnable()
    {
        UpdateBounds();
    }

    /// <summary>
    /// Recycles all obstacles belonging to this island in case it was procedurally generated.
    /// </summary>
    public void RecycleDecorations()
    {
        foreach (var ob in Obstacles)
        {
            // Unity objects already destroyed compare equal to null and are skipped.
            if (ob == null)
                continue;
            DORDETEC.ManagedPool.Destroy(ob.gameObject);
        }
    }

    public Vector2 GetWorldPosition(int id, float lerp)
    {
        return transform.TransformPoint(GetPosition(id, lerp));
    }

    public Vector2 GetWorldNormal(int id)
    {
        return transform.TransformDirection(GetNormal(id));
    }

    public Vector2 GetWorldGradient(int id)
    {
        return transform.TransformDirection(GetGradient(id));
    }

    /// <summary>
    /// Points is a closed loop: edge id runs from Points[id] to the next point, and the last edge
    /// wraps back to Points[0]; id must lie in 0..Length-1.
    /// </summary>
    public Vector2 GetPosition(int id, float lerp)
    {
        var a = Points[id];
        var b = Points[id + 1 == Points.Length ? 0 : id + 1];
        return Vector2.Lerp(a, b, lerp);
    }

    public Vector2 GetNormal(int id)
    {
        var a = Points[id];
        var b = Points[id + 1 == Points.Length ? 0 : id + 1];
        // The edge vector rotated a quarter turn counterclockwise, e.g. edge (1,0) gives normal
        // (0,1).
        return new Vector2(a.y - b.y, b.x - a.x).Normalized();
    }

    public Vector2 GetGradient(int id)
    {
        var a = Points[id];
        var b = Points[id + 1 == Points.Length ? 0 : id + 1];
        return b - a;
    }

    /// <summary>
    /// Wraps by one length only, so valid ids are -Length..2*Length-1; with 5 points, -1 maps to 4
    /// and 5 maps to 0.
    /// </summary>
    public Vector2 GetPoint(int id)
    {
        if (id < 0)
            id += Points.Length;
        if (id >= Points.Length)
            id -= Points.Length;

        return Points[id];
    }

    public Vector2 GetNearestSurfacePoint(Vector2 from)
    {
        int _;
        float __;
        return GetNearestSurfacePoint(from, out _, out __);
    }

    /// <summary>
    /// Vertices are tested first and report lerp 0 at their own index; an edge replaces them only
    /// when its interior projection is strictly closer.
    /// </summary>
    public Vector2 GetNearestSurfacePoint(Vector2 from, out int id, out float lerp)
    {
        id = -1;
        lerp = 0;

        var res = Points[0];
        var minDistSq = float.MaxValue;

        //iterate each point
        for (int i = 0; i < Points.Length; i++)
        {
            var distSq = (Points[i] - from).SqrMagnitude();
            if (distSq < minDistSq)
            {
                res = Points[i];
                minDistSq = distSq;
                id = i;
            }
        }

        //iterate each edge
        for (int i = 0; i < Points.Length; i++)
        {
            var a = Points[i];
            var b = Points[i + 1 == Points.Length ? 0 : i + 1];

            var g = b - a; //border vector
            var d = from - a; //"proj vector"
            // E.g. a=(0,0), b=(4,0), from=(1,3): t = 4/16 = 0.25, so the projection is (1,0).
            var t = Vector2.Dot(g, d) / g.LengthSquared(); //projection factor

            // Ends are excluded because the vertex pass already covers them.
            if (t <= 0 || t >= 1) //project outside segment?
                continue;

            //if inside, this is the projection point
            var proj = a + (b - a) * t;

            //compute distance squared
            var distSq = (proj - from).SqrMagnitude();

            //is currently a better result
            if (distSq < minDistSq)
            {
                res = proj;
                minDistSq = distSq;
                id = i;
                lerp = t;
            }
        }

        return res;
    }

    /// <summary>
    /// Measures only vertical distance, and only over edges whose x span contains from.x; if none
    /// does, id stays -1 and Points[0] is returned.
    /// </summary>
    public Vector2 GetNearestSurfacePointY(Vector2 from, out int id, out float lerp)
    {
        id = -1;
        lerp = 0;

        var res = Points[0];
        var minDist = float.MaxValue;
        
        //iterate each edge
        for (int i = 0; i < Points.Length; i++)
        {
            var a = Points[i];
            var b = Points[i + 1 == Points.Length ? 0 : i + 1];

            //check if from is outside this edge's x domain
            if ((a.x < from.x) == (b.x < from.x))
                continue;

            //compute lerp factor
            var t = (from.x - a.x) / (b.x - a.x);
            //compute the y value for this border closest to given x
            var bY = Mathf.Lerp(a.y, b.y, t);
            //this is how far the point is from this border,
            //using dy
            var dist = Mathf.Abs(from.y - bY);

            //is currently a better result
            if (dist < minDist)
            {
                res = Vector2.Lerp(a, b, t);
                minDist = dist;
                id = i;
                lerp = t;
            }
        }

        return res;
    }
    [ContextMenu("Notify Changed")]
    public void NotifyChanged(ChangedFlags flags = ChangedFlags.All)
    {
        // Bounds are refreshed before listeners run, so they read the new LeftX and RightX.
        if (flags.HasFlag(ChangedFlags.Shape))
        {
            UpdateBounds();
        }

        if(OnChanged != null)
            OnChanged(this, flags);
    }

    void UpdateBounds()
    {
        // With no points the rect stays inverted, from float.MaxValue to float.MinValue.
        var min = new Vector2(float.MaxValue, float.MaxValue);
        var max = new Vector2(float.MinValue, float.MinValue);
        for (int i = 0; i < Points.Length; i++)
        {
            var p = Points[i];

            min.x = Mathf.Min(p.x, min.x);
            max.x = Mathf.Max(p.x, max.x);

            min.y = Mathf.Min(p.y, min.y);
            max.y = Mathf.Max(p.y, max.y);
        }

        Bounds = Rect.MinMaxRect(min.x, min.y, max.x, max.y);
    }

    /// <summary>
    /// Returns the distance of the first edge-sphere hit of this shape, normalized to the interval [0, mag].
    /// </summary>
    /// <param name="relFrom">Pos of sphere startpoint in local space.</param>
    /// <param name="relDir">Direction and magnitude of the movement in local space.</param>
    /// <param name="radius">How much clearance around the given line to count as an intersection.</param>
    /// <param name="nrm">Normal at the point of intersection.</param>
    public float RayCast(Vector3 relFrom, Vector3 relDir, float radius, out Vector2 nrm)
    {
        return IntersectPolygon(relFrom, relDir, radius, out nrm, Points);
    }

    /// <summary>
    /// Sweeps a circle of the given radius along dir and returns the hit as a fraction of dir, so 1
    /// means no hit.
    /// </summary>
    private float IntersectPolygon(Vector2 from, Vector2 dir, float radius, out Vector2 hitNormal, params Vector2[] points)
    {
        float dirMag = dir.Length();
        float result = dirMag;

        dir = dir / dirMag;
        hitNormal = Vector2.zero;

        for (int i = 0; i < points.Length; ++i)
        {
            var a = points[i];
            var b = points[(i + 1) % points.Length];
            var al = b - a;

            if (al.LengthSquared() < float.Epsilon) //nullish edge, cuz of rounding shites
                continue;

            // Same orientation as GetNormal; edges facing along the movement are skipped below.
            var n = new Vector2(-al.y, al.x).normalized;

            var dot = Vector2.Dot(dir, n);
            if (dot >= 0) //inverted border? we are inside this block.
                continue;

            // Distance along dir at which the circle touches the edge's line; values down to
            // -radius count, so a start slightly inside the edge still hits.
            var res = IntersectPlane(from - a, n, radius, dir);

            if (res > -radius && res < result)
            {
                var hitPnt = from + dir * res;
                // Projects the circle centre at the hit onto the edge; lines hit beyond the
                // segment's ends are rejected here and left to the vertex test.
                var t = Vector2.Dot(hitPnt - a, al) / al.LengthSquared();
                
                if (t >= 0 && t <= 1)
                {
                    result = res;
                    hitNormal = n.Normalized();
                }
            }

            // Vertex circles catch corner hits the line test rejects; a NaN miss fails both
            // comparisons and is ignored.
            if (radius > 0) {
                var circleRes = IntersectCircle(a - from, radius, dir);
                if (circleRes > 0 && circleRes < result)
                {
                    result = circleRes;
                    // Centre minus vertex has length radius at contact, so dividing gives a unit
                    // normal.
                    hitNormal = (from + dir * circleRes - a) / radius;
                }
            }
        }

        // E.g. dir of length 4 hit after 2 units returns 0.5.
        return result / dirMag;
    }

    private float IntersectPlane(Vector2 pos, Vector2 nrm, float constant, Vector2 dir)
    {
        // Solves pos·n + t·(dir·n) = constant for t.
        return (constant - Vector2.Dot(pos, nrm)) / Vector2.Dot(dir, nrm);
    }

    private float IntersectCircle(Vector2 circlePos, float circleRadius, Vector2 dirN)
    {
        var proj = new Vector2(dirN.y, -dirN.x).normalized;
        // Signed sideways offset of the vertex from the line of movement.
        var distProj = Vector2.Dot(proj, circlePos);
        if (distProj > circleRadius)
            return float.NaN; // Didn't collide with the circle

        // E.g. a vertex 5 units straight ahead with radius 1: distProj 0, sin(acos 0) = 1, hit at
        // 4.
        return Vector2.Dot(circlePos, dirN) - circleRadius * (float)Math.Sin(Math.Acos(distProj / circleRadius));
    }

    protected void OnDrawGizmos()
    {
        if (Pathing != null)
        {
            var off = new Vector2(0, 0.5f);
            for (int i = 0; i < Pathing.Length; i++)
            {
                var node = Pathing[i];

                if (node.Next == null)
                    continue;

                Gizmos.color = node.Transition == PathingNode.Transitions.Walk ? Color.green : Color.red;
                // Identity matrix, so node positions are drawn as given rather than through this
                // transform.
                Gizmos.matrix = Matrix4x4.identity;
                Gizmos.DrawLine(node.Position + off, node.Next.Position + off);
            }
        }
    }

    /// <summary>
    /// Tested bitwise with HasFlag; All sets every low bit, so it includes Shape and Biome.
    /// </summary>
    public enum ChangedFlags
    {
        None = 0,
        Shape = 1,
        Biome = 2,

        All = 255,
    }
}

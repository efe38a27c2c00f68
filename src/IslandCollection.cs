using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

/// <summary>
/// Pooled result list; dispose it, e.g. via using, to return it, and keep no reference afterwards
/// because Recycle clears it.
/// </summary>
public class IslandBin : List<Island>, IDisposable
{
    public readonly IslandCollection Collection;

    public IslandBin(IslandCollection collection) { 
        this.Collection = collection;
    }

    public void Dispose()
    {
        Collection.Recycle(this);
    }
}
public class IslandCollection : MonoBehaviour
{
    public List<Island> Islands = new List<Island>();
    public Transform UnloadFrontier;
    public float UnloadDistance;

    private readonly List<IslandBin> binPool = new List<IslandBin>();

    public int Count { get { return Islands.Count; } }

    public Island this[int i] { get { return Islands[i]; } set { Islands[i] = value; } }

    protected void Awake()
    {
        //gather runtime added islands
        foreach (var c in GetComponentsInChildren<Island>().Except(Islands).ToArray())
            Islands.Add(c);
    }

    /// <summary>
    /// Arms the unloader: Any generated island that is unreachable from the player cannot reappear afterwards.
    /// </summary>
    public void BeginRound(Transform unloadFrontier)
    {
        UnloadFrontier = unloadFrontier;

        //unload all generated chunks
        for (int i = 0; i < Islands.Count; i++)
        {
            var island = Islands[i];
            if (island.IsPermanent)
                continue;

            island.RecycleDecorations();
            Destroy(island.gameObject);
            // Stepping i back keeps the loop on the element that moved into this slot.
            Islands.RemoveAt(i--);
        }
    }

    /// <summary>
    /// Disables the unloader.
    /// </summary>
    public void EndRound()
    {
        UnloadFrontier = null;
    }

    protected void Update()
    {
        if(UnloadFrontier != null)
        {
            // E.g. frontier at x=100 with UnloadDistance 30 drops non-permanent islands whose
            // right edge is left of 70.
            var unloadHorizon = UnloadFrontier.transform.position.x - UnloadDistance;
            for (int i = 0; i < Islands.Count; i++)
            {
                var island = Islands[i];
                if (island.IsPermanent)
                    continue;

                if(island.RightX < unloadHorizon)
                {
                    Islands.RemoveAt(i--);
                    island.RecycleDecorations();
                    Destroy(island.gameObject);
                }
            }
        }
    }

    public void Add(Island island)
    {
        Islands.Add(island);
        // Reparents under this collection; Remove neither unparents nor destroys.
        island.transform.parent = transform;
    }

    public void Remove(Island island)
    {
        Islands.Remove(island);
    }

    public IslandBin FindChunksAt(float x)
    {
        var res = CreateBin();

        for (int i = 0; i < Islands.Count; i++)
        {
            var island = Islands[i];
            // Inclusive at both ends, so an island touching x is returned.
            if (x >= island.LeftX && x <= island.RightX)
                res.Add(island);
        }

        return res;
    }

    public IslandBin FindChunksInRange(float xLower, float xUpper)
    {
        var res = CreateBin();

        for (int i = 0; i < Islands.Count; i++)
        {
            var island = Islands[i];
            // Strict overlap, so an island only touching the range edge is left out.
            if (island.LeftX < xUpper && island.RightX > xLower)
                res.Add(island);
        }

        return res;
    }

    private IslandBin CreateBin()
    {
        IslandBin res;
        if (binPool.Count > 0)
        {
            // Reuses the most recently returned bin first.
            res = binPool[binPool.Count - 1];
            binPool.RemoveAt(binPool.Count - 1);
        }
        else
            res = new IslandBin(this);

        return res;
    }

    public void Recycle(IslandBin result)
    {
        result.Clear();
        binPool.Add(result);
    }

    /// <summary>
    /// Returns the distance of the first island hit in the whole collection, not necessarily the closest in the path.
    /// </summary>
    /// <param name="from">World ray start pos.</param>
    /// <param name="delta">Ray delta.</param>
    /// <param name="radius">Clearering around the ray line.</param>
    /// <param name="hitChunk">Chunk of the segment colliding.</param>
    /// <param name="hitNormal">Rigidbody bottom normal of the hit.</param>
    /// <returns>Distance in the direction of the normal</returns>
    public float RayCast(Vector2 from, Vector2 delta, float radius, out Island hitChunk, out Vector2 hitNormal)
    {
        // Fraction of delta, 1 meaning no hit; an affine transform keeps the fraction, so the
        // local results compare directly.
        var result = 1f;
        hitChunk = null;
        hitNormal = Vector2.zero;

        //find out which chunks may be within range, before further testing begins.
        var xMin = Math.Min(from.x, from.x + delta.x) - radius;
        var xMax = Math.Max(from.x, from.x + delta.x) + radius;

        using (var bin = FindChunksInRange(xMin, xMax))
        for (int i = 0; i < bin.Count; i++)
        {
            var island = bin[i];
            Vector2 currNormal;
            var t = island.RayCast(
                island.transform.InverseTransformPoint(from),
                island.transform.InverseTransformDirection(delta),
                radius, out currNormal);

            // Keeps the smallest fraction; hitNormal stays in the hit island's local space.
            if (t < result)
            {
                hitChunk = island;
                result = t;
                hitNormal = currNormal;
            }
        }

        return result;
    }
}

/*
 * Builds a ripple ring mesh where an island's outline meets the water line. When enabled, it finds
 * the parent Island, listens for shape changes and rebuilds on each one. LateUpdate keeps the
 * object at the water height every frame. A rebuild finds where the outline crosses the water
 * level and pairs the crossing points into spans. It then wraps each span in a closed loop of
 * quads, three times with different texture offsets, using static scratch lists shared by all
 * instances that a completed rebuild clears before returning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class IslandRipples : MonoBehaviour
{
    /// <summary>
    /// Twelve points of a unit square with cut corners, walked in order around each loop. The sign
    /// of x picks which crossing a point attaches to, the sign of y picks the front or back edge,
    /// and the point itself is the outward direction.
    /// </summary>
    private static readonly Vector2[] Corners = new[]
    {
        new Vector2(-0.7f, -0.7f),
        new Vector2(-1.0f, -0.1f),
        new Vector2(-1.0f, 0.1f),
        new Vector2(-0.7f, 0.7f),
        new Vector2(-0.1f, 1.0f),
        new Vector2(0.1f, 1.0f),
        new Vector2(0.7f, 0.7f),
        new Vector2(1, 0.1f),
        new Vector2(1, -0.1f),
        new Vector2(0.7f, -0.7f),
        new Vector2(0.1f, -1.0f),
        new Vector2(-0.1f, -1.0f),
    };

    /// <summary>
    /// Two triangles per step: offsets 0 and 1 are the current inner and outer vertices, and 2 and
    /// 3 are the next pair.
    /// </summary>
    private static readonly int[] QuadIndices = new[]
    {
        0, 1, 3,
        0, 3, 2
    };

    /// <summary>
    /// Reused by every rebuild of every instance instead of allocating new lists.
    /// </summary>
    private static List<Vector3> _penetrations = new List<Vector3>();
    private static List<Vector3> _vertices = new List<Vector3>();
    private static List<Vector2> _texCoords = new List<Vector2>();
    private static List<Vector3> _normals = new List<Vector3>();
    private static List<int> _indices = new List<int>();

    private Island island;
    private MeshFilter filter;

    public void OnEnable()
    {
        island = this.GetComponentInParents<Island>();
        if (island != null)
        {
            island.OnChanged += Island_Changed;
            Invalidate();
        }
    }

    public void OnDisable()
    {
        if (island != null)
        {
            island.OnChanged -= Island_Changed;
        }
        island = null;
    }

    public void OnDestroy()
    {
        if (filter != null)
        {
            // Meshes are not freed together with their GameObject, so the mesh is destroyed here
            // explicitly.
            Destroy(filter.sharedMesh);
        }
    }

    private void Island_Changed(Island island, Island.ChangedFlags flags)
    {
        if (flags.HasFlag(Island.ChangedFlags.Shape))
        {
            Invalidate();
        }
    }

    public void LateUpdate()
    {
        Vector3 p = transform.position;
        // Island points are measured relative to island.Position.y and the mesh is built around y
        // 0, so moving this object places the ripples at the water surface.
        p.y = Water.WaterHeight;
        transform.position = p;
    }

    [ContextMenu("Update Visual")]
    void Invalidate()
    {
        if (filter == null)
        {
            filter = GetComponent<MeshFilter>();
        }
        if (filter.mesh == null)
        {
            filter.mesh = new Mesh();
        }
        Mesh mesh = filter.mesh;

        int start = 0;

        // Starts the walk at the first outline point above y 0. If none qualifies, start ends at
        // Points.Length and the modulo below wraps it back to 0.
        for (; start < island.Points.Length; start++)
        {
            if (island.Points[start].y > 0) break;
        }

        // Water level in island-local height, e.g. water at 2 and island at 0.5 gives 1.5.
        float height = Water.WaterHeight - island.Position.y;

        List<Vector3> penetrations = _penetrations;

        for (int i = 0; i < island.Points.Length; i++)
        {
            int index = (i + start) % island.Points.Length;

            Vector2 phere = island.Points[index];
            Vector2 pnext = island.Points[(index + 1) % island.Points.Length];

            // An edge crosses when exactly one endpoint is above the level; a point exactly at the
            // level counts as below.
            if (phere.y > height != pnext.y > height)
            {
                // Fraction along the edge, e.g. from y 3 to y 1 at level 2 gives t = (2-3)/(1-3) =
                // 0.5.
                float t = (height - phere.y) / (pnext.y - phere.y);

                if (t < 0 || t > 1)
                {
                    Debug.LogError("Lerp out of bounds " + t);
                }

                Vector3 ip = Vector3.Lerp(phere, pnext, t);

                penetrations.Add(ip);
            }
        }

        // Rotates the list until the first crossing's x is not less than the last one's, which
        // fixes how consecutive crossings pair into spans below.
        while (penetrations.Count > 0 && penetrations[0].x < penetrations[penetrations.Count - 1].x)
        {
            penetrations.Add(penetrations[0]);
            penetrations.RemoveAt(0);
        }

        // Each span needs two crossings, so an odd count leaves the mesh as it was.
        if (penetrations.Count%2 != 0)
        {
            Debug.LogError("Found an uneven number of penetrations! This is an error, tell Alex. Found: " + penetrations.Count);
            return;
        }

        List<Vector3> vertices = _vertices;
        List<Vector2> texCoords = _texCoords;
        List<Vector3> normals = _normals;
        List<int> indices = _indices;

        // The three rings share geometry and differ only in a 0.3 texture u offset and a normal y
        // of 0, 1/3 or 2/3.
        for (int ring = 0; ring < 3; ring++)
        {
            for (int i = 0; i < penetrations.Count; i += 2)
            {
                Vector3 min = penetrations[i];
                Vector3 max = penetrations[i + 1];

                int istart = vertices.Count;

                // Running signed length for texture u; it grows along corners with positive x and
                // shrinks along negative ones.
                float p = 0;

                for (int j = 0; j < Corners.Length; j++)
                {
                    Vector2 prev = Corners[(j + Corners.Length - 1) % Corners.Length];
                    Vector2 next = Corners[j];

                    Vector3 op = new Vector3(prev.x, 0, prev.y);
                    Vector3 pp = new Vector3(prev.x < 0 ? max.x : min.x, 0, prev.y < 0 ? -0.5f : 0.5f);
                    Vector3 on = new Vector3(next.x, 0, next.y);
                    Vector3 pn = new Vector3(next.x < 0 ? max.x : min.x, 0, next.y < 0 ? -0.5f : 0.5f);

                    float distance = Vector3.Distance(pp + op * 0.25f, pn + on * 0.25f);

                    // The distance is truncated before halving, so 5.3 gives 5/2 + 1 = 3 steps.
                    // Each step lands at fraction (k+1)/l, which includes this corner but not the
                    // previous one.
                    for (int k = 0, l = (int)distance / 2 + 1; k < l; k++)
                    {
                        Vector3 outp = Vector3.Lerp(pp, pn, (k + 1) / (float)l);
                        Vector3 outn = Vector3.Lerp(op, on, (k + 1) / (float)l);

                        p += Mathf.Sign(next.x) * distance / l;

                        // The inner vertex drops by a tenth of the direction's z, and the outer
                        // one rises by the same amount and is pushed 0.4 outward.
                        vertices.Add(outp + new Vector3(0, outn.z *-0.1f, 0));
                        vertices.Add(outp + new Vector3(0, outn.z * 0.1f, 0) + outn * 0.4f);
                        texCoords.Add(new Vector2(p * 0.2f + ring * 0.3f, 0));
                        texCoords.Add(new Vector2(p * 0.2f + ring * 0.3f, 1));

                        // The normal's y carries the ring index rather than a vertical component.
                        outn.y = ring / 3.0f;
                        normals.Add(outn);
                        normals.Add(outn);
                    }

                    pp = pn;
                    op = on;
                }

                // The modulo joins the last vertex pair back to the first, closing the loop.
                int icount = vertices.Count - istart;
                for (int j = 0; j < icount; j += 2)
                {
                    for (int k = 0; k < QuadIndices.Length; k++)
                    {
                        indices.Add(istart + (j + QuadIndices[k]) % icount);
                    }
                }
            }
        }

        // Clearing first keeps old triangles from indexing past the new vertex count.
        mesh.Clear();

        mesh.vertices = vertices.ToArray();
        mesh.normals = normals.ToArray();
        mesh.uv = texCoords.ToArray();
        mesh.triangles = indices.ToArray();
        
        _vertices.Clear();
        _texCoords.Clear();
        _normals.Clear();
        _indices.Clear();
        
        _penetrations.Clear();
    }
}

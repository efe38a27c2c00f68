/*
 * Merges meshes into one shared vertex and UV list, with one triangle index list per material, so
 * that the combined mesh draws with one submesh per distinct material. AppendModel accepts either
 * a Transform hierarchy or a previously built BatchedModel. The Transform overload bakes each
 * MeshRenderer's mesh into the space of a reference transform. The BatchedModel overload shifts
 * the model by an offset and can mirror it on X. Both overloads add indices before vertices,
 * because each index is offset by the vertex count at that moment. CreateMesh writes the gathered
 * data into a GameObject, and CreateBatchModel copies it into arrays for later use with the second
 * AppendModel.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BatchGenerator
{
    /// <summary>
    /// Shared by all batches; TexCoords has one entry per vertex at the same index.
    /// </summary>
    public List<Vector3> Vertices = new List<Vector3>();
    public List<Vector2> TexCoords = new List<Vector2>();
    /// <summary>
    /// The order of this list sets both the submesh order and the material slot order in
    /// CreateMesh.
    /// </summary>
    public List<Batch> Batches = new List<Batch>();
    
    /// <summary>
    /// Holds the triangle indices for one material, three per triangle, as positions in the shared
    /// Vertices list.
    /// </summary>
    public class Batch
    {
        public Material Material;
        public List<int> Indices = new List<int>();

        public Batch(Material material)
        {
            this.Material = material;
        }
    }

    /// <summary>
    /// Searches linearly by material reference. An unseen material adds a batch at the end, so
    /// batches stay in first-seen order. A null material gets a batch of its own that later nulls
    /// also match.
    /// </summary>
    Batch GetBatch(Material material)
    {
        var result = Batches.FirstOrDefault(b => b.Material == material);

        if (result == null)
        {
            Batches.Add(result = new Batch(material));
        }

        return result;
    }

    public void AppendModel(Transform mdl, Transform relativeTo)
    {
        if (mdl == null)
        {
            return;
        }
        // With no reference transform, geometry ends up in mdl's own local space.
        if (relativeTo == null)
        {
            relativeTo = mdl;
        }
        // The true argument includes inactive children.
        foreach (var renderer in mdl.GetComponentsInChildren<MeshRenderer>(true))
        {
            var filter = renderer.GetComponent<MeshFilter>();
            if (filter == null)
            {
                continue;
            }
            var mesh = filter.sharedMesh;
            if (mesh == null)
            {
                continue;
            }

            // Maps mesh-local points into relativeTo's local space: first into world space, then
            // from world space into relativeTo.
            var transform = relativeTo.worldToLocalMatrix * renderer.transform.localToWorldMatrix;
            // (right × up)·forward under the matrix has the sign of its determinant. A negative
            // value means an odd number of axis flips, for example scale (-1,1,1), which would
            // turn the triangle winding inside out.
            bool reverseIndices = Vector3.Dot(Vector3.Cross(transform.MultiplyVector(Vector3.right), transform.MultiplyVector(Vector3.up)), transform.MultiplyVector(Vector3.forward)) < 0;

            // Submesh i is paired with material slot i of the renderer.
            for (int i = 0; i < mesh.subMeshCount; ++i)
            {
                // Uses renderer.sharedMaterials, so renderers that share a material share a batch.
                var batch = GetBatch(renderer.sharedMaterials[i]);
                var triangles = mesh.GetTriangles(i);
                for (int j = 0; j < triangles.Length; ++j)
                {
                    // Reading the list back to front reverses the winding: with 6 entries, j=0
                    // reads entry 5, so (a,b,c),(d,e,f) becomes (f,e,d),(c,b,a).
                    int ix = reverseIndices ? triangles.Length - j - 1 : j;
                    // Indices are offset by vertices appended so far, so this must run before this
                    // mesh's vertices are added.
                    batch.Indices.Add(triangles[ix] + Vertices.Count);
                }
            }

            // Each vertex takes the UV at its own index, so TexCoords stays aligned with Vertices.
            // MultiplyPoint3x4 applies the combined matrix including translation.
            for (int i = 0; i < mesh.vertices.Length; ++i)
            {
                Vertices.Add(transform.MultiplyPoint3x4(mesh.vertices[i]));
                TexCoords.Add(mesh.uv[i]);
            }
        }
    }

    public void AppendModel(BatchedModel mdl, Vector3 offset, bool mirror)
    {
        if (mdl == null)
        {
            return;
        }

        // A batch merges into any existing batch with the same material, so appended models share
        // submeshes.
        foreach (var batch in mdl.Batches)
        {
            var target = GetBatch(batch.Material);

            for (int j = 0; j < batch.Indices.Length; ++j)
            {
                // Mirroring on X flips the winding, so the index order is reversed as in the
                // Transform overload.
                int ix = mirror ? batch.Indices.Length - j - 1 : j;
                target.Indices.Add(batch.Indices[ix] + Vertices.Count);
            }
        }

        for (int i = 0; i < mdl.Vertices.Length; ++i)
        {
            var vertex = mdl.Vertices[i];
            if (mirror)
            {
                // Mirroring happens before the offset: x=2 with offset (5,0,0) ends up at 3, not
                // -7.
                vertex.x *= -1;
            }
            vertex += offset;
            Vertices.Add(vertex);
            TexCoords.Add(mdl.TexCoords[i]);
        }
    }

    /// <summary>
    /// Reuses any MeshFilter, MeshRenderer and mesh already present and adds only the ones that are
    /// missing.
    /// </summary>
    public void CreateMesh(GameObject gameObject)
    {
        var filter = gameObject.GetComponent<MeshFilter>();
        if (filter == null) filter = gameObject.AddComponent<MeshFilter>();
        var renderer = gameObject.GetComponent<MeshRenderer>();
        if (renderer == null) renderer = gameObject.AddComponent<MeshRenderer>();
        var mesh = filter.mesh;
        if (mesh == null) mesh = filter.mesh = new Mesh();

        // Triangles and UVs are cleared first so the old data cannot refer past, or mismatch, the
        // new vertex count while it is being assigned.
        mesh.triangles = null;
        mesh.uv = null;

        mesh.vertices = Vertices.ToArray();
        mesh.uv = TexCoords.ToArray();
        // One submesh per batch; submesh i matches material i, which is assigned at the end.
        mesh.subMeshCount = Batches.Count;

        for (int i = 0; i < Batches.Count; ++i)
        {
            var batch = Batches[i];
            mesh.SetTriangles(batch.Indices.ToArray(), i);
        }

        renderer.materials = Batches.Select(b => b.Material).ToArray();
    }

    /// <summary>
    /// ToArray copies the lists, so later appends to this generator do not change the returned
    /// model.
    /// </summary>
    public BatchedModel CreateBatchModel()
    {
        return new BatchedModel
        {
            Vertices = Vertices.ToArray(),
            TexCoords = TexCoords.ToArray(),
            Batches = Batches.Select(b => new BatchedModel.Batch(b.Material, b.Indices.ToArray())).ToArray()
        };
    }
}

/// <summary>
/// Array form of a generator's output, consumed by AppendModel(BatchedModel, ...). CreateBatchModel
/// leaves Name unset.
/// </summary>
public class BatchedModel
{
    public string Name;
    public Vector3[] Vertices;
    public Vector2[] TexCoords;
    public Batch[] Batches;

    public class Batch
    {
        public Material Material;
        public int[] Indices;

        public Batch(Material material, int[] indices)
        {
            this.Material = material;
            this.Indices = indices;
        }
    }
}

/*
 * Merges the meshes of every child and nested child into this object's own mesh, with one submesh
 * per distinct material. Each child's vertex positions are moved into this object's local space,
 * and its triangle indices are shifted to point into the shared vertex list. Only vertex
 * positions, the first UV set and the triangles are written to the merged mesh. The child
 * renderers are then switched off, and this object's renderer gets the material list that matches
 * the submesh order.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Combine meshes of all children (also nested) into one single mesh.
/// </summary>
[AddComponentMenu("Mesh/Combine Children")]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class CombineChildren : MonoBehaviour
{
    /// <summary>
    /// Holds one material and every triangle index drawn with it, across all children.
    /// </summary>
    private class Batch
    {
        public Material Material;
        /// <summary>
        /// Indices here are already offset into the merged vertex list.
        /// </summary>
        public List<int> Indices = new List<int>();

        public Batch(Material material)
        {
            Material = material;
        }
    }

    /// <summary>
    /// Can be run from the component's context menu in the inspector.
    /// </summary>
    [ContextMenu("Combine Meshes")]
    public void Combine()
    {
        MeshFilter meshFilter = GetComponent<MeshFilter>();
        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();
        List<Vector3> vertices = new List<Vector3>();
        List<Vector2> texCoords = new List<Vector2>();
        List<Batch> batches = new List<Batch>();
        MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
        foreach (MeshFilter filter in filters)
        {
            // GetComponentsInChildren also returns this object's own filter, so it is skipped;
            // otherwise the previous merged result would be merged into itself.
            if (filter == meshFilter) continue;
            Mesh mesh = filter.sharedMesh;
            MeshRenderer renderer = filter.GetComponent<MeshRenderer>();
            for (int i = 0; i < mesh.subMeshCount; i++)
            {
                Material material = renderer.sharedMaterials[i];
                // Submeshes from different children that use the same material end up in the same
                // batch.
                Batch batch = batches.FirstOrDefault(b => b.Material == material);
                if (batch == null) batches.Add(batch = new Batch(material));
                int[] subIndices = mesh.GetIndices(i);
                // The offset is vertices.Count taken before this child's vertices are appended
                // below. If the first child added 4 vertices, the second child's index 0 becomes
                // 4.
                batch.Indices.AddRange(subIndices.Select(j => j + vertices.Count));
            }
            // Maps the child's local space to this object's local space, so the merged mesh
            // appears where the children were.
            Matrix4x4 childToLocal = transform.worldToLocalMatrix * filter.transform.localToWorldMatrix;
            vertices.AddRange(mesh.vertices.Select(v => childToLocal.MultiplyPoint3x4(v)).ToArray());
            texCoords.AddRange(mesh.uv);
            // Stops the child geometry from drawing twice.
            renderer.enabled = false;
        }
        // Reuses an existing mesh if there is one, and clears it first so each run starts empty.
        if (meshFilter.sharedMesh == null) meshFilter.sharedMesh = new Mesh();
        Mesh combinedMesh = meshFilter.sharedMesh;
        combinedMesh.Clear();
        combinedMesh.vertices = vertices.ToArray();
        combinedMesh.uv = texCoords.ToArray();
        // Submesh i pairs with material i in the array assigned below.
        combinedMesh.subMeshCount = batches.Count;
        for (int i = 0; i < batches.Count; i++) combinedMesh.SetTriangles(batches[i].Indices.ToArray(), i);
        GetComponent<Renderer>().sharedMaterials = batches.Select(b => b.Material).ToArray();
    }
}

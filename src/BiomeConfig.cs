/*
 * Groups a biome's block, grass and grass-edge materials; Materials builds a fresh array in that
 * order on every read.
 */
using UnityEngine;

public class BiomeConfig : MonoBehaviour
{
    public Material BlockMaterial;
    public Material GrassMaterial;
    public Material GrassEdgeMaterial;

    public Material[] Materials { get { return new[] { BlockMaterial, GrassMaterial, GrassEdgeMaterial }; } }
}

/*
 * Holds one theme's settings as a component; ThemeManager reads these fields and pushes them into
 * water, backdrop, biomes, materials and weather.
 */
using UnityEngine;

public class ThemeConfig : MonoBehaviour {
	public BiomeConfig[] Biomes;

	public Color BackgroundColor = new Color(44 / 255f, 124 / 255f, 216 / 255f);

	public Water.WaterConfig Water;
	public BackdropManager.BackdropConfig Backdrop;

	[System.Serializable]
	public class TextureChanges {
		public Texture2D Props;

		public Texture2D Bramble;
		public Texture2D Seaweed;
		public Texture2D Dust;
		public Texture2D WindowFrame;
	}

	public TextureChanges Textures;

	public GameObject WeatherParticles;
	
	public Transform ChefCampPropPrefab;

	/// <summary>
	/// The GameObject name serves as the theme's identity, stored and matched by ThemeManager when
	/// recalling the saved theme.
	/// </summary>
	public string Name {
		get {
			return name;
		}
	}
}

/*
 * Applies one of the ThemeConfig children of this object to the scene. SetTheme hides the old
 * weather, forwards the new settings to water, backdrop, camera or quality, composer biomes,
 * shared materials, islands and window style, then shows the new weather. Start restores the theme
 * whose name was saved in SyncedPlayerPrefs, and the background colour is re-applied whenever the
 * application regains focus.
 */
using System.Linq;
using UnityEngine;

public class ThemeManager : MonoBehaviour {
	const string CurrentThemePrefName = "ThemeManager.CurrentTheme";

	public QualityManager QualityManager;

	public ThemeConfig CurrentTheme;

	public BackdropManager Backdrop;
	public WaterVisual Water;
	public Composer Composer;

	public Camera Camera;

	public Island[] IslandsToChange;

	public Material[] PropsMaterials;
	public Material BrambleMaterial;
	public Material SeaweedMaterial;
	public Material DustMaterial;

	public UIStyle WindowFrameStyle;

	public ThemeProp ThemeProp;

	public void Start() {
		SetTheme(null, true);
	}

	/// <summary>
	/// Needs at least one ThemeConfig child: with no saved name, or a name matching no child,
	/// themes[0] is returned, and an empty array makes that index throw.
	/// </summary>
	public ThemeConfig RecallCurrentTheme() {
		var savedThemeName = SyncedPlayerPrefs.GetString(CurrentThemePrefName, string.Empty);
		var themes = GetComponentsInChildren<ThemeConfig>();

		if (!string.IsNullOrEmpty(savedThemeName)) {
			foreach (var theme in themes) {
				if (theme.Name == savedThemeName)
					return theme;
			}
		}

		return themes[0];
	}

	/// <summary>
	/// A null theme means restore the remembered one, and saving is switched off so the recalled
	/// name isn't written back.
	/// </summary>
	public void SetTheme(ThemeConfig theme = null, bool save = true) {
		if (theme == null) {
			theme = RecallCurrentTheme();
			save = false;
		}
		if (QualityManager == null) {
			QualityManager = FindObjectOfType<QualityManager>();
		}

		if (CurrentTheme != null && CurrentTheme.WeatherParticles != null)
			CurrentTheme.WeatherParticles.SetActive(false);

		CurrentTheme = theme;

		if (CurrentTheme != null) {
			if (save) {
				SyncedPlayerPrefs.SetString(CurrentThemePrefName, CurrentTheme.Name);
				SyncedPlayerPrefs.Save();
			}

			if (Water != null)
				Water.SetTheme(CurrentTheme.Water);

			if (Backdrop != null)
				Backdrop.SetTheme(CurrentTheme.Backdrop);

			UpdateVulnerableResources();

			if (Composer != null)
				Composer.Biomes = CurrentTheme.Biomes;

			// These texture swaps act on material assets, so every renderer sharing them changes
			// at once.
			if (PropsMaterials != null) {
				foreach (var mat in PropsMaterials)
					mat.mainTexture = CurrentTheme.Textures.Props;
			}

			if (BrambleMaterial != null)
				BrambleMaterial.mainTexture = CurrentTheme.Textures.Bramble;

			if (SeaweedMaterial != null)
				SeaweedMaterial.mainTexture = CurrentTheme.Textures.Seaweed;

			if (DustMaterial != null)
				DustMaterial.mainTexture = CurrentTheme.Textures.Dust;

			if (ThemeProp != null)
				ThemeProp.Change(theme.ChefCampPropPrefab);

			foreach (var i in IslandsToChange) {
				i.Biome = theme.Biomes[0];
				i.NotifyChanged(Island.ChangedFlags.Biome);
			}

			if (WindowFrameStyle != null)
				WindowFrameStyle.Style.normal.background = CurrentTheme.Textures.WindowFrame;


			if (theme.WeatherParticles != null)
				theme.WeatherParticles.SetActive(true);
		}
	}

	[ContextMenu("Next Theme")]
	public void NextTheme() {
		var currentTheme = CurrentTheme;
		var themes = GetComponentsInChildren<ThemeConfig>();
		// Takes the theme after the current one; if the current theme is last or not among the
		// children, the query yields null and wraps to the first, so with A, B, C and C current it
		// picks A.
		var nextTheme = themes.SkipWhile(t => t != currentTheme).Skip(1).FirstOrDefault();

		if (nextTheme == null)
			nextTheme = themes.FirstOrDefault();

		SetTheme(nextTheme, false);
		
		foreach (var visual in FindObjectsOfType<IslandVisual>()) {
			var island = visual.GetComponent<Island>();

			if (island == null)
				continue;

			island.Biome = CurrentTheme.Biomes[0];
			visual.ForceRefresh(island, Island.ChangedFlags.Biome);
		}
		// Calling LateUpdate directly rebuilds the water mesh now rather than on the next frame.
		var waterVisual = FindObjectOfType<WaterVisual>();
		waterVisual.LateUpdate();
	}

	/// <summary>
	/// Does nothing without a Camera; with a QualityManager the theme is handed over, otherwise the
	/// clear colour and the global _ClearColor value are set here.
	/// </summary>
	public void UpdateVulnerableResources() {
		if (Camera != null) {
			if (QualityManager != null) {
				QualityManager.NotifyTheme(CurrentTheme);
			} else {
				Camera.backgroundColor = CurrentTheme.BackgroundColor;
				Shader.SetGlobalColor("_ClearColor", Camera.backgroundColor);
			}
		}
	}

	public void OnApplicationFocus(bool focus) {
		if (focus) {
			UpdateVulnerableResources();
		}
	}
}

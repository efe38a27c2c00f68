using System;
using UnityEngine;

/// <summary>
/// The scenery behind the islands: tiles spawned across the camera's view, swapped per theme.
/// </summary>
public class BackdropManager : SpawnHorizontal
{
	[Serializable]
	public class BackdropConfig
	{
		public Tile[] Tiles;
	}

	public void SetTheme(BackdropConfig config)
	{
		Clear();
		Prefabs = config.Tiles;
		enabled = Prefabs != null && Prefabs.Length > 0;
	}
}

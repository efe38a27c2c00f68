/*
 * Draws a stack of GUI layers from Unity's OnGUI in list order. Each layer restores GUI.depth
 * after it draws. The scaled variant also applies its own skin and a uniform scale, then puts back
 * the previous skin and matrix.
 */
using System.Collections.Generic;
using UnityEngine;
using DORDETEC;

namespace DORDETEC
{
[AddComponentMenu("")]
public class GUIShim : MonoBehaviour
{
	public abstract class GUIShimLayer : ScriptableObject {
		public float Depth;
		
		public virtual void Render() { int guiDepth = GUI.depth; try { OnRender(); } finally { GUI.depth = guiDepth; }}
		public abstract void OnRender();
	}
	
	public abstract class EasyGUIShimLayer : GUIShimLayer {
		public float LongSideTargetSize;
		public GUISkin Skin;

		/// <summary>
		/// The scale maps the longer screen side to LongSideTargetSize units. For example, a
		/// 1920x1080 screen with a target of 960 gives a scale of 2 and a layout area of 960x540.
		/// </summary>
		public override void Render() {
			var prevSkin = GUI.skin;
			var prevMatrix = GUI.matrix;
			try {
				float scale;
				if(Screen.width > Screen.height) scale = Screen.width/LongSideTargetSize;
				else scale = Screen.height/LongSideTargetSize;
				GUI.skin = Skin;
				GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(scale, scale, 1.0f));
				GUILayout.BeginArea(new Rect(0, 0, Screen.width/scale, Screen.height/scale));
				base.Render();
				GUILayout.EndArea();
			} finally {
				GUI.skin = prevSkin;
				GUI.matrix = prevMatrix;
			}
		}
	}
	
	public List<GUIShimLayer> Layers = new List<GUIShimLayer>();

	/// <summary>
	/// Returns the first layer in list order that is of type Ty, or null if none is.
	/// </summary>
	public Ty GetLayerOfType<Ty>() where Ty : GUIShimLayer { foreach(var layer in Layers) if(layer is Ty) return (Ty)layer; return null; }

	protected void OnGUI()
	{
		foreach(var layer in Layers) layer.Render();
	}
}
}

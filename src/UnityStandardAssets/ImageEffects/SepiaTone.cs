using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	/// <summary>
	/// Also runs outside Play mode, so the tint shows in the editor views.
	/// </summary>
	[ExecuteInEditMode]
    [AddComponentMenu("Image Effects/Color Adjustments/Sepia Tone")]
    public class SepiaTone : ImageEffectBase {
		// Called by camera to apply image effect
		void OnRenderImage (RenderTexture source, RenderTexture destination) {
			Graphics.Blit (source, destination, material);	// Apply the Sepia Tone material
		}
	}
}

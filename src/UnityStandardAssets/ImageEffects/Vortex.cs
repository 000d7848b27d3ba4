/*
 * Distorts the camera image around center within radius by angle through
 * ImageEffects.RenderDistortion; unlike Twirl, its default radius is 0.4 and angle has no
 * inspector range.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[AddComponentMenu("Image Effects/Displacement/Vortex")]
	public class Vortex : ImageEffectBase {
		public Vector2 radius = new Vector2(0.4F, 0.4F);
		public float angle = 50F;	
		public Vector2 center = new Vector2(0.5F, 0.5F);
		void OnRenderImage (RenderTexture source, RenderTexture destination) {
			ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
		}
	}
}

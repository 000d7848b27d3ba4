/*
 * Swirls the camera image around center within radius by angle degrees, handing these and the base
 * class's material to ImageEffects.RenderDistortion.
 */
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	[ExecuteInEditMode]
	[AddComponentMenu("Image Effects/Displacement/Twirl")]
	public class Twirl : ImageEffectBase 
	{
		public Vector2 radius = new Vector2(0.3F, 0.3F);
		/// <summary>
		/// The inspector limits angle to 0–360.
		/// </summary>
		[Range(0.0F, 360.0F)]
		public float angle = 50F;	
		public Vector2 center = new Vector2(0.5F, 0.5F);
		
		// Called by camera to apply image effect
		void OnRenderImage (RenderTexture source, RenderTexture destination)
		{
			ImageEffects.RenderDistortion (material, source, destination, angle, center, radius);
		}
	}
}

// Stand-in for the Standard Assets image-effect base: the effect's material is made from its
// shader, and an effect without a shader disables itself.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
    public class ImageEffectBase : MonoBehaviour
    {
        public Shader shader;
        Material _material;

        protected virtual void Start()
        {
            if (!shader) enabled = false;
        }

        protected Material material
        {
            get
            {
                if (_material == null) _material = new Material(shader);
                return _material;
            }
        }
    }

    public static class ImageEffects
    {
        public static void RenderDistortion(Material material, RenderTexture source, RenderTexture destination, float angle, Vector2 center, Vector2 radius)
        {
            material.SetFloat("_Angle", angle);
            material.SetVector("_Center", center);
            material.SetVector("_Radius", radius);
            Graphics.Blit(source, destination, material);
        }
    }
}

/*
 * Switches a material between opaque and alpha-blended transparent rendering. It sets the _Surface
 * property, the _SURFACE_TYPE_TRANSPARENT keyword, the render queue, depth writing and the blend
 * factors together, so the shader state stays consistent. Values of SurfaceType other than the two
 * listed leave the material unchanged.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public static class MaterialSurfaceType
    {
        public static void SetSurfaceType(Material mat, SurfaceType surfaceType)
        {
            if (surfaceType == SurfaceType.Opaque)
            {
                mat.SetFloat("_Surface", 0.0f);
                mat.DisableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Geometry;
                // Opaque surfaces write depth, so nearer geometry hides what lies behind it.
                mat.SetInt("_ZWrite", 1);
                mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.One);
                mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.Zero);
            }
            else if (surfaceType == SurfaceType.Transparent)
            {
                mat.SetFloat("_Surface", 1.0f);
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)UnityEngine.Rendering.RenderQueue.Transparent;
                // Transparent surfaces skip depth writes, so geometry drawn after them can still
                // appear behind them.
                mat.SetInt("_ZWrite", 0);
                // Standard alpha blending gives src*a + dst*(1-a); for example, with a = 0.25 the
                // result is a quarter of the new colour plus three quarters of the existing one.
                mat.SetFloat("_SrcBlend", (float)UnityEngine.Rendering.BlendMode.SrcAlpha);
                mat.SetFloat("_DstBlend", (float)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
            }
        }
        
        public enum SurfaceType
        {
            Opaque = 0,
            Transparent = 1
        }
    }
}

/*
 * Declares what an effect must expose beyond XNA's IEffectLights and IEffectMatrices: Texture and
 * NormTexture, specular and rim switches and values, material colours, alpha, tint, a light
 * matrix, light-map settings and the current technique.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
  public interface IEffectNormal : IEffectLights, IEffectMatrices
  {
    Texture2D Texture { get; set; }

    Texture2D NormTexture { get; set; }

    bool UseSpec { get; set; }

    bool UseRim { get; set; }

    Vector3 RimColor { get; set; }

    float RimIntensity { get; set; }

    bool PreferPerPixelLighting { get; set; }

    float Alpha { get; set; }
    float SpecularPower { get; set; }

    Vector3 SpecularColor { get; set; }

    Vector3 DiffuseColor { get; set; }

    Vector3 EmissiveColor { get; set; }

    Vector3 Tint { get; set; }
    Matrix LightMatrix { get; set; }

    bool LightMapEnabled { get; set; }

    Texture2D LightMapTexture { get; set; }

    EffectTechnique CurrentTechnique { get; set; }
  }
}

using System;

namespace TowerVersus
{
  // Flags for which effect parameters need to be recomputed.
  [Flags]
  enum EffectDirtyFlags
  {
    WorldViewProj = 1 << 0,
    World = 1 << 1,
    EyePosition = 1 << 2,
    MaterialColor = 1 << 3,
    Fog = 1 << 4,
    FogEnable = 1 << 5,
    TexEnable = 1 << 6,
    AlphaTest = 1 << 7,
    ShaderIndex = 1 << 8,
    LightMatrix = 1 << 9,
    /// <summary>
    /// -1 sets every bit, including unnamed ones, so any flag added later is covered.
    /// </summary>
    All = -1,
  }
}

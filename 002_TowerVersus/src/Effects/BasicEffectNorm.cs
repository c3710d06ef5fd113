using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    /// <summary>
    /// The effect unanimated models are drawn with, made from the BasicEffect a model was loaded with.
    /// On the Xbox it ran the game's own shader (CustomEffect360.BasicEffectNorm360), which can't be
    /// compiled here, so it draws through BasicEffect: Tint colours the diffuse and emissive light
    /// (zero means no tint), UseSpec switches the specular light. The normal map, rim light and light
    /// map need that shader; they are kept for it but draw nothing.
    /// </summary>
    public class BasicEffectNorm : BasicEffect, IEffectNormal
    {
        #region Fields

        private Vector3 diffuseColor;
        private Vector3 emissiveColor;
        private Vector3 specularColor;

        #endregion

        #region Properties

        public new Texture2D Texture
        {
            get { return base.Texture; }
            set
            {
                base.Texture = value;
                TextureEnabled = (value != null);
            }
        }

        public new Vector3 DiffuseColor
        {
            get { return diffuseColor; }
            set { diffuseColor = value; }
        }

        public new Vector3 EmissiveColor
        {
            get { return emissiveColor; }
            set { emissiveColor = value; }
        }

        public new Vector3 SpecularColor
        {
            get { return specularColor; }
            set { specularColor = value; }
        }

        public Texture2D NormTexture { get; set; }
        public bool UseSpec { get; set; }
        public bool UseRim { get; set; }
        public Vector3 RimColor { get; set; }
        public float RimIntensity { get; set; }
        public Vector3 Tint { get; set; }
        public Matrix LightMatrix { get; set; }
        public bool LightMapEnabled { get; set; }
        public Texture2D LightMapTexture { get; set; }

        #endregion

        public BasicEffectNorm(GraphicsDevice device, BasicEffect source, bool copyTex)
            : base(device)
        {
            DiffuseColor = source.DiffuseColor;
            EmissiveColor = source.EmissiveColor;
            SpecularColor = source.SpecularColor;
            SpecularPower = source.SpecularPower;
            Alpha = source.Alpha;
            VertexColorEnabled = source.VertexColorEnabled;
            if (copyTex)
            {
                Texture = source.Texture;
            }
        }

        /// <summary>
        /// Hands BasicEffect the colours this effect's settings make of the material.
        /// </summary>
        protected override void OnApply()
        {
            Vector3 tint = (Tint == Vector3.Zero) ? Vector3.One : Tint;
            base.DiffuseColor = diffuseColor * tint;
            base.EmissiveColor = emissiveColor * tint;
            base.SpecularColor = UseSpec ? specularColor : Vector3.Zero;
            base.OnApply();
        }
    }
}

/*
 * Sets up a particle system for fire bursts. The SpriteBatch overload of AutoInitialize is
 * redirected to a base overload with a zero position and no sprite batch, and LoadLook gives the
 * texture, the capacity and the ranges that new particles take their values from.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TowerVersus.Particles
{
    public class ExplosionParticleSystem : MovingParticleSystem
    {
        public ExplosionParticleSystem(Game cGame)
            : base(cGame)
        { }
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero);
        }

        //A creep blowing up: a quick burst of fire that flies out, swells and burns away
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            // Holds up to 1000 particles drawn with the fire texture.
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 1000, "Particles/Fire");
            // Additive blending makes overlapping particles brighter instead of covering each
            // other.
            BlendState = BlendState.Additive;
            InitialProperties.LifetimeMin = 0.3f;
            InitialProperties.LifetimeMax = 0.5f;
            // Minimum Y velocity is positive, so every particle rises while X and Z spread both
            // ways.
            InitialProperties.VelocityMin = new Vector3(-0.15f, 0.05f, -0.15f);
            InitialProperties.VelocityMax = new Vector3(0.15f, 0.25f, 0.15f);
            InitialProperties.StartSizeMin = 0.02f;
            InitialProperties.StartSizeMax = 0.035f;
            // End sizes exceed start sizes, so particles grow as they age.
            InitialProperties.EndSizeMin = 0.05f;
            InitialProperties.EndSizeMax = 0.07f;
            InitialProperties.StartColorMin = new Color(255, 160, 40, 255);
            InitialProperties.StartColorMax = new Color(255, 230, 130, 255);
            // End colours have alpha 0, so particles fade out completely.
            InitialProperties.EndColorMin = new Color(160, 30, 0, 0);
            InitialProperties.EndColorMax = new Color(220, 60, 0, 0);
        }
    }
}

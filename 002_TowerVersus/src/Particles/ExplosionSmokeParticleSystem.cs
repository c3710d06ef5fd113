/*
 * Sets up a particle system for smoke. It passes its SpriteBatch and a zero position to the base
 * AutoInitialize, and LoadLook sets the texture, the capacity and the ranges that new particles
 * take their values from.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;


namespace TowerVersus.Particles
{
    public class ExplosionSmokeParticleSystem : MovingParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game cGame)
            : base(cGame)
        { }
        
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            AutoInitialize(cGraphicsDevice, cContentManager, cSpriteBatch, Vector3.Zero);
        }

        //The smoke of an explosion (and of a creep's jetpack): grey puffs that spread, rise and thin out
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            // Holds up to 3000 particles with the smoke texture; BlendState is not changed here,
            // unlike the additive fire system.
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 3000, "Particles/Smoke");
            InitialProperties.LifetimeMin = 0.6f;
            InitialProperties.LifetimeMax = 1.0f;
            // Positive minimum Y velocity makes every puff rise, and its slower spread than fire
            // keeps the smoke close together.
            InitialProperties.VelocityMin = new Vector3(-0.05f, 0.05f, -0.05f);
            InitialProperties.VelocityMax = new Vector3(0.05f, 0.12f, 0.05f);
            InitialProperties.StartSizeMin = 0.02f;
            InitialProperties.StartSizeMax = 0.03f;
            // End sizes exceed start sizes, so puffs grow as they age.
            InitialProperties.EndSizeMin = 0.05f;
            InitialProperties.EndSizeMax = 0.07f;
            // Puffs start partly transparent and grey and end lighter with alpha 0, so they thin
            // out completely.
            InitialProperties.StartColorMin = new Color(60, 60, 60, 180);
            InitialProperties.StartColorMax = new Color(100, 100, 100, 210);
            InitialProperties.EndColorMin = new Color(110, 110, 110, 0);
            InitialProperties.EndColorMax = new Color(140, 140, 140, 0);
        }
    }
}

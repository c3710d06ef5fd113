/*
 * Loads the launch flame's look: room for 200 additively blended fire particles that move down,
 * grow and fade out. Additive blending makes overlapping particles add their colours, so the core
 * of the jet glows brighter.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TowerVersus.Particles
{
    //the rocket's launch flame: a jet of fire blasting down from the engines
    public class LaunchFlameParticleSystem : MovingParticleSystem
    {
        public LaunchFlameParticleSystem(Game cGame)
            : base(cGame)
        {
        }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            SpriteBatch cSpriteBatch)
        {
            // The emitter starts at the origin; particles are placed later, wherever they are
            // added.
            AutoInitialize(cGraphicsDevice, cContentManager, cSpriteBatch, Vector3.Zero);
        }

        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 200, "Particles/Fire");
            BlendState = BlendState.Additive;
            InitialProperties.LifetimeMin = 0.3f;
            InitialProperties.LifetimeMax = 0.5f;
            // Every Y speed is negative (-0.15 to -0.05), so all particles move down, while
            // sideways speeds stay within 0.02 either way.
            InitialProperties.VelocityMin = new Vector3(-0.02f, -0.15f, -0.02f);
            InitialProperties.VelocityMax = new Vector3(0.02f, -0.05f, 0.02f);
            InitialProperties.StartSizeMin = 0.06f;
            InitialProperties.StartSizeMax = 0.08f;
            InitialProperties.EndSizeMin = 0.1f;
            InitialProperties.EndSizeMax = 0.12f;
            InitialProperties.StartColorMin = new Color(255, 170, 60, 255);
            InitialProperties.StartColorMax = new Color(255, 240, 180, 255);
            // With an end alpha of 0, each particle shifts from yellow-white to red and fades out
            // completely over its 0.3 to 0.5 second life.
            InitialProperties.EndColorMin = new Color(200, 40, 0, 0);
            InitialProperties.EndColorMax = new Color(255, 80, 0, 0);
        }
    }
}

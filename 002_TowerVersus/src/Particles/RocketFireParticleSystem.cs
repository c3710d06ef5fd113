/*
 * Rocket exhaust flame: up to 3000 short-lived additive fire quads that shrink and shift from
 * yellow to red while fading. Particles take lifetime, velocity and size from the
 * InitialProperties ranges in LoadLook. Their colors come from one random fraction shared by start
 * and end, so a paler start ends in a lighter red.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using DPSF;
using TowerVersus;

namespace TowerVersus.Particles
{
    //a particle system that uses a texture for each particle.
    public class RocketFireParticleSystem : MovingParticleSystem
    {
        public RocketFireParticleSystem(Game cGame)
            : base(cGame)
        {
        }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            SpriteBatch cSpriteBatch)
        {
            // Uses the overload without a sprite batch, placing the system at the origin.
            AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero);
        }

        public override void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            // Sends particle setup through the rocket initializer so the shared color fraction is
            // applied.
            ParticleInitializationFunction = InitializeParticleUsingRocketProperties;
        }

        public void InitializeParticleUsingRocketProperties(DefaultTexturedQuadParticle particle)
        {
            InitializeParticleUsingInitialProperties(particle);

            float randomColor = (float)Trunk.Inst.RandomGen.NextDouble();
            // For example, fraction 0 gives start (255, 180, 60, 255) and end (200, 40, 0, 0).
            particle.StartColor = particle.Color = Color.Lerp(InitialProperties.StartColorMin, InitialProperties.StartColorMax, randomColor);
            particle.EndColor = Color.Lerp(InitialProperties.EndColorMin, InitialProperties.EndColorMax, randomColor);
        }

        //A rocket's exhaust flame: short-lived hot sparks that shrink from yellow to red
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 3000, "Particles/Fire");
            // Additive blending makes overlapping sparks add up to a brighter core.
            BlendState = BlendState.Additive;
            // Lives of 0.05 to 0.12 s keep the flame short behind a moving rocket.
            InitialProperties.LifetimeMin = 0.05f;
            InitialProperties.LifetimeMax = 0.12f;
            InitialProperties.VelocityMin = new Vector3(-0.01f, -0.01f, -0.01f);
            InitialProperties.VelocityMax = new Vector3(0.01f, 0.01f, 0.01f);
            // End sizes are smaller than start sizes, so each spark shrinks.
            InitialProperties.StartSizeMin = 0.01f;
            InitialProperties.StartSizeMax = 0.014f;
            InitialProperties.EndSizeMin = 0.003f;
            InitialProperties.EndSizeMax = 0.005f;
            InitialProperties.StartColorMin = new Color(255, 180, 60, 255);
            InitialProperties.StartColorMax = new Color(255, 245, 160, 255);
            InitialProperties.EndColorMin = new Color(200, 40, 0, 0);
            InitialProperties.EndColorMax = new Color(255, 80, 0, 0);
        }
    }
}

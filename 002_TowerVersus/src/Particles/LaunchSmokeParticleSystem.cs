/*
 * Launch smoke: up to 1000 textured smoke quads that drift outward, rise slowly, grow and fade
 * out. Each particle takes its lifetime, velocity, acceleration and size from the
 * InitialProperties ranges set in LoadLook. It then takes its colors from one random fraction
 * shared by start and end, so a light start also ends light.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using DPSF;
using TowerVersus;

namespace TowerVersus.Particles
{
    //a particle system that uses a texture for each particle.
    public class LaunchSmokeParticleSystem : MovingParticleSystem
    {
        public LaunchSmokeParticleSystem(Game cGame)
            : base(cGame)
        {
        }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            SpriteBatch cSpriteBatch)
        {
            // Forwards to the overload that takes a position, with the origin.
            AutoInitialize(cGraphicsDevice, cContentManager, cSpriteBatch, Vector3.Zero);
        }

        public override void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            // Sends particle setup through the launch-smoke initializer so the shared color
            // fraction is applied.
            ParticleInitializationFunction = InitializeParticleUsingLaunchSmokeProperties;
        }

        public void InitializeParticleUsingLaunchSmokeProperties(DefaultTexturedQuadParticle particle)
        {
            InitializeParticleUsingInitialProperties(particle);

            float randomColor = (float)Trunk.Inst.RandomGen.NextDouble();
            // For example, fraction 0.5 gives start (210, 210, 210, 230) and end (210, 210, 210,
            // 0).
            particle.StartColor = particle.Color = Color.Lerp(InitialProperties.StartColorMin, InitialProperties.StartColorMax, randomColor);
            particle.EndColor = Color.Lerp(InitialProperties.EndColorMin, InitialProperties.EndColorMax, randomColor);
        }

        //The rocket's launch: great billows of white smoke rolling out over the ground and slowly rising
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 1000, "Particles/Smoke");
            InitialProperties.LifetimeMin = 2f;
            InitialProperties.LifetimeMax = 3.5f;
            InitialProperties.VelocityMin = new Vector3(-0.25f, 0f, -0.25f);
            InitialProperties.VelocityMax = new Vector3(0.25f, 0.1f, 0.25f);
            // A small upward acceleration of 0.01 to 0.03 makes the smoke climb slowly over its 2
            // to 3.5 s life.
            InitialProperties.AccelerationMin = new Vector3(0f, 0.01f, 0f);
            InitialProperties.AccelerationMax = new Vector3(0f, 0.03f, 0f);
            InitialProperties.StartSizeMin = 0.05f;
            InitialProperties.StartSizeMax = 0.08f;
            InitialProperties.EndSizeMin = 0.18f;
            InitialProperties.EndSizeMax = 0.25f;
            InitialProperties.StartColorMin = new Color(180, 180, 180, 220);
            InitialProperties.StartColorMax = new Color(240, 240, 240, 240);
            // An end alpha of 0 fades each particle out as it grows.
            InitialProperties.EndColorMin = new Color(190, 190, 190, 0);
            InitialProperties.EndColorMax = new Color(230, 230, 230, 0);
        }
    }
}

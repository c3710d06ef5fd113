using DPSF;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus.Particles
{
    //Snow over the field: small white flakes that drift down until they land
    public partial class SnowParticleSystem : MovingParticleSystem
    {
        //The snow falls from the box between positionStart and positionEnd; the emitter sits in its middle
        public void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager,
            Vector3 positionStart, Vector3 positionEnd)
        {
            // The emitter sits at the midpoint of the two corners; for example, corners (0, 2, 0)
            // and (1, 2, 1) put it at (0.5, 2, 0.5).
            AutoInitialize(cGraphicsDevice, cContentManager, (positionStart + positionEnd) / 2f);
        }

        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 3000, "Particles/Snowflake");
            InitialProperties.VelocityMin = new Vector3(-0.04f, -0.5f, -0.02f);
            InitialProperties.VelocityMax = new Vector3(0.04f, -0.3f, 0.02f);
            // Start and end sizes share the same ranges, so a flake keeps roughly the same size
            // for its whole life.
            InitialProperties.StartSizeMin = InitialProperties.EndSizeMin = 0.006f;
            InitialProperties.StartSizeMax = InitialProperties.EndSizeMax = 0.012f;
            InitialProperties.StartColorMin = new Color(235, 240, 255, 200);
            InitialProperties.StartColorMax = new Color(255, 255, 255, 240);
            InitialProperties.EndColorMin = new Color(235, 240, 255, 120);
            InitialProperties.EndColorMax = new Color(255, 255, 255, 160);
        }

        public override void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            // Swaps the default initializer for InitializeSnowflake so that every flake gets a
            // ground-based lifetime.
            ParticleInitializationFunction = InitializeSnowflake;
        }

        //A flake lives until it reaches the ground
        public void InitializeSnowflake(DefaultTexturedQuadParticle particle)
        {
            InitializeParticleUsingInitialProperties(particle);
            // Lifetime is the time to fall from height Y to zero at constant speed. Y speed is
            // always between -0.5 and -0.3, so the divisor is never zero; a flake at Y = 0.6
            // falling at 0.3 lives 2 seconds.
            particle.Lifetime = particle.Position.Y / -particle.Velocity.Y;
        }
    }
}

#region File Description
//-----------------------------------------------------------------------------
// RocketSmokeParticleSystem.cs
//
//-----------------------------------------------------------------------------
#endregion


using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using DPSF;

namespace TowerVersus.Particles
{
    /// <summary>
    /// Smoke particle system whose particles each get one shared random shade for their start and
    /// end colours.
    /// </summary>
    public class RocketSmokeParticleSystem : MovingParticleSystem
    {
        public RocketSmokeParticleSystem(Game cGame)
            : base(cGame)
        {
        }


        /// <summary>
        /// Does not pass the sprite batch on; it calls the three-argument overload with
        /// Vector3.Zero instead.
        /// </summary>
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero);
        }

        public override void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            // Makes every new particle go through InitializeParticleUsingRocketProperties instead
            // of the base initializer.
            base.ParticleInitializationFunction = InitializeParticleUsingRocketProperties;
        }

        public void InitializeParticleUsingRocketProperties(DefaultTexturedQuadParticle particle)
        {
            // Applies the usual random initial properties first, such as lifetime, velocity and
            // size, and then overwrites the colours below.
            this.InitializeParticleUsingInitialProperties(particle);

            // One random factor is shared by both colours, so a particle that starts dark also
            // ends dark. For example, 0.5 gives a start of (180,180,180,205) and an end of
            // (210,210,210,0).
            float cScale = (float)Trunk.Inst.RandomGen.NextDouble();

            // Color is set along with StartColor, so the first frame drawn already uses the start
            // colour.
            particle.StartColor = particle.Color = Color.Lerp(InitialProperties.StartColorMin, InitialProperties.StartColorMax, cScale);
            particle.EndColor = Color.Lerp(InitialProperties.EndColorMin, InitialProperties.EndColorMax, cScale);
        }

        //A rocket's trail: thin pale smoke left behind the rocket that widens and fades
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 3000, "Particles/Smoke");
            InitialProperties.LifetimeMin = 0.5f;
            InitialProperties.LifetimeMax = 0.8f;
            // Y velocity is always positive, so the smoke rises slowly with only a small sideways
            // drift.
            InitialProperties.VelocityMin = new Vector3(-0.01f, 0.01f, -0.01f);
            InitialProperties.VelocityMax = new Vector3(0.01f, 0.03f, 0.01f);
            InitialProperties.StartSizeMin = 0.008f;
            InitialProperties.StartSizeMax = 0.012f;
            // End size is roughly three times the start size, and the end alpha of 0 below makes
            // each puff widen as it fades out.
            InitialProperties.EndSizeMin = 0.025f;
            InitialProperties.EndSizeMax = 0.035f;
            InitialProperties.StartColorMin = new Color(150, 150, 150, 190);
            InitialProperties.StartColorMax = new Color(210, 210, 210, 220);
            InitialProperties.EndColorMin = new Color(190, 190, 190, 0);
            InitialProperties.EndColorMax = new Color(230, 230, 230, 0);
        }
    }
}

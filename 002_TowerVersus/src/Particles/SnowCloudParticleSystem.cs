//=============================================================================
// Using Statements
//=============================================================================
#region Used Alias'
using Vector2S = Microsoft.Xna.Framework.Vector2;
using Vector3S = Microsoft.Xna.Framework.Vector3;
using Vector4S = Microsoft.Xna.Framework.Vector4;
#endregion
using System;
using TowerCore;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;
using DPSF;


namespace TowerVersus.Particles
{
    /// <summary>
    /// Snow-puff emitter that replaces the standard particle initialization so that every
    /// particle's speed and direction come from separate random draws.
    /// </summary>
    public class SnowCloudParticleSystem : MovingParticleSystem
    {
        #region Constructor
        //=========================================================================
        // Constructor
        //=========================================================================
        public SnowCloudParticleSystem(Game cGame)
            : base(cGame)
        {
            //Do NOT use UpdatesPerSecond.  It slows down particle movement by making time seem to move backwards half the time
        }
        #endregion


        #region AutoInitialize Properties
        //=========================================================================
        // AutoInitialize Properties
        //=========================================================================
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice,
                                            ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {

            // Forwards to the three-argument overload, dropping the SpriteBatch and passing
            // Vector3.Zero.
            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3S.Zero);
        }
        #endregion

        /// <summary>
        /// Swaps in the cloud initializer, so each new particle goes through
        /// InitializeParticleUsingCloudPropertiesFunction instead of the plain initial-properties
        /// one.
        /// </summary>
        public override void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            ParticleInitializationFunction = this.InitializeParticleUsingCloudPropertiesFunction;
        }

        public void InitializeParticleUsingCloudPropertiesFunction(DefaultTexturedQuadParticle particle)
        {
            // The base call sets lifetime, size and the rest first, and the velocity and colours
            // it set are then overwritten below.
            this.InitializeParticleUsingInitialProperties(particle);//sets initial properties for most

            // The Y the base call chose is kept as the puff's speed.
            float Y = particle.Velocity.Y;

            // Draws a fresh vector from the velocity box, normalizes it and scales it by the
            // speed. For example, (1, 0.25, 0) normalizes to about (0.970, 0.243, 0), and with a
            // speed of 0.1 this gives (0.097, 0.024, 0). The box's Y is at least 0.05, so the
            // vector is never zero-length.
            particle.Velocity = Vector3S.Normalize(new Vector3S(
                MathHelper.Lerp(this.InitialProperties.VelocityMin.X,
                                this.InitialProperties.VelocityMax.X,
                                (float)Trunk.Inst.RandomGen.NextDouble()),
                MathHelper.Lerp(this.InitialProperties.VelocityMin.Y,
                                this.InitialProperties.VelocityMax.Y,
                                (float)Trunk.Inst.RandomGen.NextDouble()),
                MathHelper.Lerp(this.InitialProperties.VelocityMin.Z,
                                this.InitialProperties.VelocityMax.Z,
                                (float)Trunk.Inst.RandomGen.NextDouble()))) * Y;

            // One random factor is shared by the start and end colours, so each puff ends on the
            // colour at the same point in its range as where it started.
            float r = (float)Trunk.Inst.RandomGen.NextDouble();

            // Each puff starts a quarter of its velocity away from the emitter, so the cloud does
            // not begin as a single point.
            particle.Position += particle.Velocity*.25f;

            // Color is set together with StartColor, so the puff's first drawn colour matches its
            // start colour.
            particle.Color = particle.StartColor = Color.Lerp(this.InitialProperties.StartColorMin,
                                    this.InitialProperties.StartColorMax, r);
            particle.EndColor = Color.Lerp(this.InitialProperties.EndColorMin,
                                    this.InitialProperties.EndColorMax, r);
        }

        //A cloud of snow thrown up around a point: white puffs that burst outward and thin away. The Y
        //of the velocity range is the puffs' speed, the range itself their spread of directions.
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 2000, "Particles/Smoke");
            // Puffs last 0.6 to 1 second, far longer than the muzzle sparks.
            InitialProperties.LifetimeMin = 0.6f;
            InitialProperties.LifetimeMax = 1.0f;
            // The X and Z bounds of -1 to 1 spread directions all around, and the Y bounds of 0.05
            // to 0.25 give a low upward tilt and set the speed.
            InitialProperties.VelocityMin = new Vector3(-1f, 0.05f, -1f);
            InitialProperties.VelocityMax = new Vector3(1f, 0.25f, 1f);
            // The end sizes are roughly double the start sizes, so the puffs swell as they thin.
            InitialProperties.StartSizeMin = 0.02f;
            InitialProperties.StartSizeMax = 0.03f;
            InitialProperties.EndSizeMin = 0.04f;
            InitialProperties.EndSizeMax = 0.06f;
            // Puffs start near-white with alpha 200 to 230 and fade to alpha 0 in the same hues.
            InitialProperties.StartColorMin = new Color(225, 230, 245, 200);
            InitialProperties.StartColorMax = new Color(255, 255, 255, 230);
            InitialProperties.EndColorMin = new Color(225, 230, 245, 0);
            InitialProperties.EndColorMax = new Color(255, 255, 255, 0);
        }
    }
}

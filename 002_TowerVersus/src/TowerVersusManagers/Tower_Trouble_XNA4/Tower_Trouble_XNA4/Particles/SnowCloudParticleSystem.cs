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

            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3S.Zero);
        }
        #endregion

        public void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            ParticleInitializationFunction = this.InitializeParticleUsingCloudPropertiesFunction;
        }

        public void InitializeParticleUsingCloudPropertiesFunction(DefaultTexturedQuadParticle particle)
        {
            this.InitializeParticleUsingInitialProperties(particle);//sets initial properties for most

            float Y = particle.Velocity.Y;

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

            float r = (float)Trunk.Inst.RandomGen.NextDouble();

            particle.Position += particle.Velocity*.25f;

            particle.Color = particle.StartColor = Color.Lerp(this.InitialProperties.StartColorMin,
                                    this.InitialProperties.StartColorMax, r);
            particle.EndColor = Color.Lerp(this.InitialProperties.EndColorMin,
                                    this.InitialProperties.EndColorMax, r);
        }
    }
}

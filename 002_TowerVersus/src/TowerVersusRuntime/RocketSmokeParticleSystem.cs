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
    public class RocketSmokeParticleSystem : MovingParticleSystem
    {
        public RocketSmokeParticleSystem(Game cGame)
            : base(cGame)
        {
        }


        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero);
        }

        public void UseInitializeParticleUsingInitialPropertiesFunction()
        {
            base.ParticleInitializationFunction = InitializeParticleUsingRocketProperties;
        }

        public void InitializeParticleUsingRocketProperties(DefaultTexturedQuadParticle particle)
        {
            this.InitializeParticleUsingInitialProperties(particle);

            float cScale = (float)Trunk.Inst.RandomGen.NextDouble();

            particle.StartColor = particle.Color = Color.Lerp(InitialProperties.StartColorMin, InitialProperties.StartColorMax, cScale);
            particle.EndColor = Color.Lerp(InitialProperties.EndColorMin, InitialProperties.EndColorMax, cScale);
        }
    }
}

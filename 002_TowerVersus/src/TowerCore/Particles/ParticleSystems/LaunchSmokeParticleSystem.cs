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
            AutoInitialize(cGraphicsDevice, cContentManager, cSpriteBatch, Vector3.Zero);
        }

        public void InitializeParticleUsingLaunchSmokeProperties(DefaultTexturedQuadParticle particle)
        {
            InitializeParticleUsingInitialProperties(particle);

            float randomColor = (float)Trunk.Inst.RandomGen.NextDouble();
            particle.StartColor = particle.Color = Color.Lerp(InitialProperties.StartColorMin, InitialProperties.StartColorMax, randomColor);
            particle.EndColor = Color.Lerp(InitialProperties.EndColorMin, InitialProperties.EndColorMax, randomColor);
        }
    }
}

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

    }
}

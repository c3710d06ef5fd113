/*
 * Smoke particle system derived from MovingParticleSystem; the game object is handed straight to
 * the base constructor.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using TowerVersus.DrawThread;

namespace TowerVersus.Particles
{
    public partial class SmokeParticleSystem : MovingParticleSystem
    {
        public SmokeParticleSystem(Game cGame)
            : base(cGame)
        {
        }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            // The sprite batch is not used here; initialization goes to the overload taking a
            // Vector3, given the zero vector.
            AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero);
        }
    }
}

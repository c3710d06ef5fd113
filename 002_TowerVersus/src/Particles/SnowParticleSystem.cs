/*
 * A moving particle system whose initialization passes zero vectors.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TowerVersus.Particles
{
    public partial class SnowParticleSystem : MovingParticleSystem
    {
        public SnowParticleSystem(Game cGame)
            : base(cGame) {
        }

        /// <summary>
        /// Drops the sprite batch and calls the overload that takes two vectors, passing zero for
        /// both.
        /// </summary>
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch) {
            AutoInitialize(cGraphicsDevice, cContentManager, Vector3.Zero, Vector3.Zero);
        }
    }
}

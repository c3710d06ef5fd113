/*
 * Loads the look of a tower's explosion: room for 1000 additively blended fire particles that
 * burst outward and up, grow, and cool from yellow to a transparent red over 0.5 to 0.9 seconds.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace TowerVersus.Particles
{
    //A tower going down: bigger, longer and higher fireballs than a creep's explosion
    public class TowerExplosionParticleSystem : MovingParticleSystem
    {
        public TowerExplosionParticleSystem(Game cGame)
            : base(cGame)
        { }

        public override void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            // The emitter starts at the origin; each burst is placed wherever its particles are
            // added.
            AutoInitialize(cGraphicsDevice, cContentManager, cSpriteBatch, Vector3.Zero);
        }

        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 1000, "Particles/Fire");
            BlendState = BlendState.Additive;
            InitialProperties.LifetimeMin = 0.5f;
            InitialProperties.LifetimeMax = 0.9f;
            // Y speed is always upward (0.1 to 0.4), while X and Z range from -0.3 to 0.3, so the
            // fireballs spread out on every side as they rise.
            InitialProperties.VelocityMin = new Vector3(-0.3f, 0.1f, -0.3f);
            InitialProperties.VelocityMax = new Vector3(0.3f, 0.4f, 0.3f);
            InitialProperties.StartSizeMin = 0.04f;
            InitialProperties.StartSizeMax = 0.06f;
            InitialProperties.EndSizeMin = 0.1f;
            InitialProperties.EndSizeMax = 0.15f;
            InitialProperties.StartColorMin = new Color(255, 150, 30, 255);
            InitialProperties.StartColorMax = new Color(255, 240, 160, 255);
            // An end alpha of 0 fades each fireball out completely as it reaches its dark red end
            // colour.
            InitialProperties.EndColorMin = new Color(140, 20, 0, 0);
            InitialProperties.EndColorMax = new Color(200, 50, 0, 0);
        }
    }
}

using DPSF;
using DPSF.ParticleSystems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus.Particles
{
    //A textured quad particle system whose particles are born wherever the game's emitters ask
    //(BasicParticleEmitter), so one system serves every tower, bullet and creep. Each system loads
    //its own look: texture, lifetime, speeds, sizes and colours.
    public abstract class MovingParticleSystem : DefaultTexturedQuadParticleSystem
    {
        public MovingParticleSystem(Game cGame)
            : base(cGame)
        {
        }

        //Texture, room for particles (InitializeTexturedQuadParticleSystem) and InitialProperties
        protected abstract void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager);

        public abstract void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch);

        public void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, Vector3 position)
        {
            LoadLook(cGraphicsDevice, cContentManager);
            UseInitializeParticleUsingInitialPropertiesFunction();
            Emitter.Position = position;
        }

        //No sprite batch is needed: particles are drawn as quads in the 3D view
        public void AutoInitialize(GraphicsDevice cGraphicsDevice, ContentManager cContentManager, SpriteBatch cSpriteBatch, Vector3 position)
        {
            AutoInitialize(cGraphicsDevice, cContentManager, position);
        }

        public void AddParticleAtPosition(Vector3 position)
        {
            lock (ParticleLock)
            {
                Emitter.Position = position;
                AddParticle();
            }
        }

        //The particle also carries the emitter's drift (a rocket's trail falls behind it)
        public void AddParticleAtPosVel(Vector3 position, Vector3 velocity)
        {
            lock (ParticleLock)
            {
                Emitter.Position = position;
                DefaultTexturedQuadParticle particle = AddParticle();
                if (particle != null)
                {
                    particle.Velocity += velocity;
                }
            }
        }
    }
}

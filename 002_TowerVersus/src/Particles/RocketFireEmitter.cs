/*
 * An emitter for rocket fire that passes its arguments to BasicParticleEmitter with a fixed 100,
 * and is enabled as soon as it is made.
 */
using Microsoft.Xna.Framework;

namespace TowerVersus.Particles
{
    public class RocketFireEmitter : BasicParticleEmitter
    {
        public RocketFireEmitter(MovingParticleSystem fireParticleSystem, Vector3 pos, Vector3 vel, Vector3 partVel)
            : base(fireParticleSystem, pos, vel, partVel, 100)
        {
            Enabled = true;
        }
    }
}

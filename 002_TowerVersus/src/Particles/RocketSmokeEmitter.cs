/*
 * Smoke emitter enabled at creation; it passes the particle system, position, velocities and a
 * fixed 35 to BasicParticleEmitter.
 */
using TowerCore;
using Microsoft.Xna.Framework;
using DPSF;

namespace TowerVersus.Particles
{
    public class RocketSmokeEmitter:BasicParticleEmitter
    {
        public RocketSmokeEmitter(MovingParticleSystem smokeParticleSystem, Vector3 pos, Vector3 vel, Vector3 partVel)
            : base(smokeParticleSystem, pos, vel, partVel, 35)
        {
            Enabled = true;
        }
    }
}

// Stand-in for DPSF's particle emitter (Dynamic Particle System Framework, not served by any
// registry): where a particle system's particles are born and how many are due each second.
using Microsoft.Xna.Framework;

namespace DPSF
{
    public class ParticleEmitter
    {
        //the part of a particle owed from earlier updates
        private float particlesOwed;

        public Vector3 Position { get; set; }
        public float ParticlesPerSecond { get; set; }
        public bool Enabled { get; set; }

        public ParticleEmitter()
        {
            Enabled = true;
        }

        public ParticleEmitter(ParticleEmitter copyFrom)
        {
            Position = copyFrom.Position;
            ParticlesPerSecond = copyFrom.ParticlesPerSecond;
            Enabled = copyFrom.Enabled;
        }

        //How many whole particles are due after this much time; the fraction left over is kept for
        //the next call. A disabled emitter, or time that didn't move forward, emits nothing.
        public int UpdateAndGetNumberOfParticlesToEmit(float elapsedSeconds)
        {
            if (!Enabled || elapsedSeconds <= 0f || ParticlesPerSecond <= 0f)
            {
                return 0;
            }
            particlesOwed += elapsedSeconds * ParticlesPerSecond;
            int count = (int)particlesOwed;
            particlesOwed -= count;
            return count;
        }
    }
}

/*
 * Spawns particles into a shared MovingParticleSystem from one point that can drift at a fixed
 * velocity. Reset sets the rate, position and velocities and decides whether the emitter moves.
 * Update advances the position, then CoreUpdate asks the DPSF emitter how many particles this step
 * needs and adds each one at the current position. Position and Enabled each have their own lock
 * so they can be read and written from different threads.
 */
using DPSF;
using DPSF.ParticleSystems;
using Microsoft.Xna.Framework;

namespace TowerVersus.Particles
{
    public class BasicParticleEmitter
    {
        protected ParticleEmitter _emitter;
        protected MovingParticleSystem _particleSystem;
        Vector3 position;
        protected Vector3 velocity, partVelocity;
        protected bool moving;
        bool _enabled;

        public Vector3 Position
        {
            get
            {
                lock (positionLock)
                {
                    return position;
                }
            }
            set
            {
                lock (positionLock)
                {
                    position = value;
                }
            }
        }

        public float PartPerSecond
        {
            get
            {
                return _emitter.ParticlesPerSecond;
            }
        }

        public bool Enabled
        {
            get
            {
                lock (enableLock)
                {
                    return _enabled;
                }
            }
            set
            {
                lock (enableLock)
                {
                    _enabled = value;
                    // Keeps the local flag and the DPSF emitter's own flag in step under the lock.
                    _emitter.Enabled = value;
                }
            }
        }

        public BasicParticleEmitter(MovingParticleSystem p_particleSystem, Vector3 pos, int numParticles) : this(p_particleSystem, pos, Vector3.Zero, Vector3.Zero, numParticles) { }
        /// <summary>
        /// Field initializers run before any constructor body, so these locks exist when the
        /// constructor's Reset sets Position.
        /// </summary>
        protected object positionLock = new object();
        protected object enableLock = new object();

        public BasicParticleEmitter(MovingParticleSystem p_particleSystem, Vector3 pos, Vector3 vel, Vector3 partVel, int numParticles)
        {
            _emitter = new ParticleEmitter(p_particleSystem.Emitter);
            _particleSystem = p_particleSystem;
            Reset(pos, vel, partVel, numParticles);
        }

        public void Reset(Vector3 pos, Vector3 vel, Vector3 partVel, int numParticles)
        {
            _emitter.ParticlesPerSecond = numParticles;
            Position = pos;
            velocity = vel;
            partVelocity = partVel;
            // A zero velocity marks the emitter as stationary, which also makes CoreUpdate ignore
            // partVel.
            if (velocity.Equals(Vector3.Zero))
            {
                moving = false;
            }
            else
            {
                moving = true;
            }
        }

        public virtual void Update(float timePassedInSeconds)
        {
            if (moving)
            {
                Position += velocity * timePassedInSeconds;
            }
            CoreUpdate(timePassedInSeconds);
        }

        public void CoreUpdate(float timePassedInSeconds)
        {
            if (Enabled)
            {
                // Number of particles due from ParticlesPerSecond over the elapsed time; nothing
                // is emitted while the emitter is disabled.
                int numParticles = _emitter.UpdateAndGetNumberOfParticlesToEmit(timePassedInSeconds);
                for (int i = 0; i < numParticles; i++)
                {
                    // Moving emitters give each particle partVelocity; stationary ones only place
                    // particles at the position.
                    if (moving)
                    {
                        _particleSystem.AddParticleAtPosVel(Position, partVelocity);
                    }
                    else
                    {
                        _particleSystem.AddParticleAtPosition(Position);
                    }
                }
            }
        }
    }
}

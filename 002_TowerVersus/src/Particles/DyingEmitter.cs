/*
 * A particle emitter that lives for a fixed time. A one-shot timer sets how much time each update
 * emits for. When the timer expires, the emitter disables itself and queues its removal from the
 * game's emitter list.
 */
using Microsoft.Xna.Framework;

namespace TowerVersus.Particles
{
    public class DyingEmitter : BasicParticleEmitter
    {
        public float timePassed;
        public Timer t;

        /// <summary>
        /// Defaults are a 0.25 s life, 30 particles per second and a timer started at once.
        /// </summary>
        public DyingEmitter(MovingParticleSystem smokeParticleSystem, Vector3 position) : this(smokeParticleSystem, position, 0.25f, 30, true) {

        }

        public DyingEmitter(MovingParticleSystem smokeParticleSystem, Vector3 position, float lifeTime, int partPerSecond) : this(smokeParticleSystem, position, lifeTime, partPerSecond, true) {

        }

        public DyingEmitter(MovingParticleSystem smokeParticleSystem, Vector3 position, float lifeTime, int partPerSecond, bool startTimer)
            : base(smokeParticleSystem, position, partPerSecond) {
            t = new Timer();
            t.Loop = false;
            t.ExpiredEvent += new TimerExpiredHandler(t_ExpiredEvent);
            RawReset(lifeTime, startTimer);
        }
        private void RawReset(float lifeTime, bool startTimer) {
            Enabled = true;
            t.SecondsUntilExpire = lifeTime;
            t.Reset();
            // timePassed is zeroed together with the timer reset, so the first delta after a
            // restart is measured from the restart.
            timePassed = 0;
            if (startTimer) {
                t.Start();
            }
        }
        /// <summary>
        /// Reuses an emitter: resets the base state at the new position, then re-enables the
        /// emitter and restarts its timer.
        /// </summary>
        public void FullResetAndStart(Vector3 position, float lifeTime, int partPerSecond) {
            Reset(position, Vector3.Zero, Vector3.Zero, partPerSecond);
            RawReset(lifeTime, true);
        }

        public void t_ExpiredEvent(Timer timer) {
            Enabled = false;
            Trunk.Inst.MGC.emitterList.QueueRemove(this);
        }

        public override void Update(float seconds) {
            // Ignores seconds and emits for the timer time that has passed since the last update,
            // so emission follows the timer rather than the frame time.
            float smokeTime = t.TimeExpired - timePassed;
            CoreUpdate(smokeTime);
            
            timePassed = t.TimeExpired;
        }
    }
}

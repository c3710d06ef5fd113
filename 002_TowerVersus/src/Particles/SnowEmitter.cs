/*
 * Spawns snow particles at random points inside the axis-aligned box between the start and end
 * corners. The count per update comes from the base emitter's rate and the elapsed seconds.
 */
using Microsoft.Xna.Framework;

namespace TowerVersus.Particles
{
    public class SnowEmitter : BasicParticleEmitter
    {
        private readonly Vector3 Start, End;

        public SnowEmitter(MovingParticleSystem snowParticleSystem, Vector3 positionStart, Vector3 positionEnd)
            : base(snowParticleSystem, positionStart, 300)
        {
            Start = positionStart;
            End = positionEnd;
            this.Enabled = true;
        }

        public override void Update(float seconds)
        {
            if (Enabled)
            {
                Vector3 sp;
                int count = _emitter.UpdateAndGetNumberOfParticlesToEmit(seconds);
                for (int i = 0; i < count; i++)
                {
                    // Each axis gets its own random factor, so points scatter through the whole
                    // box instead of along the line between the two corners.
                    sp = new Vector3(MathHelper.Lerp(Start.X, End.X, (float)Trunk.Inst.GetNextRandom()),
                                     MathHelper.Lerp(Start.Y, End.Y, (float)Trunk.Inst.GetNextRandom()),
                                     MathHelper.Lerp(Start.Z, End.Z, (float)Trunk.Inst.GetNextRandom()));
                    this._particleSystem.AddParticleAtPosition(sp);
                }
            }
        }
    }
}

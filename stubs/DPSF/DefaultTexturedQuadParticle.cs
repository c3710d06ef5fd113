// Stand-in for DPSF's textured-quad particle and its particle system's initial properties (Dynamic
// Particle System Framework, not served by any registry). A particle lives Lifetime seconds; its
// colour and size go from their start to their end values as it ages.
using Microsoft.Xna.Framework;

namespace DPSF
{
    public class DefaultTexturedQuadParticle
    {
        public Vector3 Position { get; set; }
        public Vector3 Velocity { get; set; }
        public Vector3 Acceleration { get; set; }

        //seconds
        public float Lifetime { get; set; }
        public float ElapsedTime { get; set; }

        public Color Color { get; set; }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }

        //width and height of the quad, in world units
        public float Size { get; set; }
        public float StartSize { get; set; }
        public float EndSize { get; set; }
    }

    //The ranges a new particle's values are picked from
    public class ParticleInitialProperties
    {
        public float LifetimeMin { get; set; }
        public float LifetimeMax { get; set; }
        public Vector3 VelocityMin { get; set; }
        public Vector3 VelocityMax { get; set; }
        public Vector3 AccelerationMin { get; set; }
        public Vector3 AccelerationMax { get; set; }
        public float StartSizeMin { get; set; }
        public float StartSizeMax { get; set; }
        public float EndSizeMin { get; set; }
        public float EndSizeMax { get; set; }
        public Color StartColorMin { get; set; }
        public Color StartColorMax { get; set; }
        public Color EndColorMin { get; set; }
        public Color EndColorMax { get; set; }

        public ParticleInitialProperties()
        {
            LifetimeMin = LifetimeMax = 1f;
            StartSizeMin = StartSizeMax = EndSizeMin = EndSizeMax = 1f;
            StartColorMin = StartColorMax = EndColorMin = EndColorMax = Color.White;
        }
    }
}

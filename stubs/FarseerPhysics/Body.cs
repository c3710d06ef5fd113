// Stand-in for Farseer Physics 3 (see World.cs): the Body. Static bodies never move, kinematic ones
// move by their velocity only, dynamic ones also by forces and contacts. A body that is disabled or
// removed from its world takes no part in steps and ray casts.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public class Body
    {
        private BodyType bodyType;
        private Vector2 linearVelocity;

        // Forces applied since the last step.
        internal Vector2 Force;
        internal World World;

        internal Body(World world)
        {
            FixtureList = new List<Fixture>(1);
            Enabled = true;
            World = world;
            world.AddBody(this);
        }

        public List<Fixture> FixtureList { get; private set; }

        public object UserData { get; set; }

        public Vector2 Position { get; set; }

        /// <summary>
        /// Turns the fixtures about Position, in radians.
        /// </summary>
        public float Rotation { get; set; }

        public bool Enabled { get; set; }

        // Kept as the game sets them: no body here spins, and a step moves a bullet by far less than
        // the size of anything it can hit, so neither asks for more work.
        public bool FixedRotation { get; set; }
        public bool IsBullet { get; set; }

        public BodyType BodyType
        {
            get { return bodyType; }
            set
            {
                bodyType = value;
                if (bodyType == BodyType.Static)
                {
                    ResetDynamics();
                }
            }
        }

        public Vector2 LinearVelocity
        {
            get { return linearVelocity; }
            set
            {
                if (bodyType != BodyType.Static)
                {
                    linearVelocity = value;
                }
            }
        }

        /// <summary>
        /// Pushes the body during the next step (only dynamic bodies answer forces).
        /// </summary>
        public void ApplyForce(Vector2 force)
        {
            Force += force;
        }

        public void ResetDynamics()
        {
            linearVelocity = Vector2.Zero;
            Force = Vector2.Zero;
        }

        internal bool Active
        {
            get { return World != null && Enabled; }
        }

        /// <summary>
        /// One over the fixtures' mass for dynamic bodies; 0 for the others, which nothing pushes.
        /// </summary>
        internal float InverseMass
        {
            get
            {
                if (bodyType != BodyType.Dynamic)
                {
                    return 0f;
                }
                float mass = 0f;
                foreach (Fixture fixture in FixtureList)
                {
                    mass += fixture.Mass;
                }
                return mass > 0f ? 1f / mass : 1f;
            }
        }
    }
}

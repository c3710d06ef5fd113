// Stand-in for Farseer Physics 3 (see World.cs): the Fixture, its collision categories and its
// OnCollision event.
using System;
using System.Threading;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Collision category bits; the ones the game names, and the defaults of a new fixture.
    /// </summary>
    [Flags]
    public enum Category
    {
        Cat1 = 1 << 0,
        Cat2 = 1 << 1,
        Cat4 = 1 << 3,
        Cat15 = 1 << 14,
        Cat16 = 1 << 15,
        Cat17 = 1 << 16,
        Cat18 = 1 << 17,
        Cat19 = 1 << 18,
        Cat20 = 1 << 19,
        Cat30 = 1 << 29,
        Cat31 = 1 << 30,
        All = int.MaxValue
    }

    /// <summary>
    /// Raised on both fixtures when they start touching; fixtureA is the one subscribed to. Answering
    /// false cancels the contact.
    /// </summary>
    public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);

    public class Fixture
    {
        private static int lastId;

        internal readonly int Id;
        internal readonly float Mass;

        internal Fixture(Body body, Shape shape, float density)
        {
            Id = Interlocked.Increment(ref lastId);
            Body = body;
            Shape = shape;
            Mass = density * shape.Area;
            CollisionCategories = Category.Cat1;
            CollidesWith = Category.All;
        }

        public Body Body { get; private set; }

        public Shape Shape { get; private set; }

        public Category CollisionCategories { get; set; }

        public Category CollidesWith { get; set; }

        public short CollisionGroup { get; set; }

        /// <summary>
        /// How much of its approach speed a body keeps, reversed, after a contact (0 stops it).
        /// </summary>
        public float Restitution { get; set; }

        public event OnCollisionEventHandler OnCollision;

        /// <summary>
        /// True if the fixture is in any of the given categories.
        /// </summary>
        public bool IsInCollisionCategory(Category category)
        {
            return (CollisionCategories & category) != 0;
        }

        /// <summary>
        /// Calls every handler; false if any of them cancels the contact.
        /// </summary>
        internal bool RaiseOnCollision(Fixture other, Contact contact)
        {
            bool keep = true;
            OnCollisionEventHandler handlers = OnCollision;
            if (handlers != null)
            {
                foreach (OnCollisionEventHandler handler in handlers.GetInvocationList())
                {
                    keep &= handler(this, other, contact);
                }
            }
            return keep;
        }
    }
}

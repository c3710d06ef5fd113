using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;

namespace TowerVersus
{
    /// <summary>
    /// A probe the size of a tower that the AI tower player puts where it thinks of building. Each
    /// setPosition puts a new fixture into the physics world; once the world has stepped, collided
    /// tells whether it touches a tower.
    /// </summary>
    class TestTowerBody
    {
        /// <summary>
        /// Placement probe for the AI tower player. It is rebuilt on each move so its radius
        /// follows the current build type.
        /// </summary>
        private readonly AITowerPlayer player;
        private Body probe;

        public bool collided;

        public TestTowerBody(AITowerPlayer _player)
        {
            player = _player;
            setPosition(new Vector2(2f, 2f));
        }

        public void setPosition(Vector2 position)
        {
            // Drop the old circle first so only one probe stays in the world. A leftover circle
            // would keep reporting contacts at the old spot.
            if (probe != null)
            {
                Trunk.Inst.PhysWorld.RemoveBody(probe);
            }
            probe = BodyFactory.CreateCircle(Trunk.Inst.PhysWorld, Tower.basicSize * player.CurBuildType.Radius, 1f, position);
            probe.BodyType = BodyType.Dynamic;
            probe.UserData = this;
            probe.FixtureList[0].CollisionCategories = Category.Cat31;
            // Same category and mask as the TowerPlayer cursor body, so the probe reports only
            // Cat15 and Cat16 fixtures.
            probe.FixtureList[0].CollidesWith = Category.Cat15 | Category.Cat16;
            probe.FixtureList[0].OnCollision += OnCollide;
        }

        private bool OnCollide(Fixture from, Fixture to, Contact contact)
        {
            collided = true;
            // Returning false cancels the contact. The probe records the touch but never pushes or
            // gets pushed.
            return false;
        }

        /// <summary>
        /// True when the probe touches no tower and stands on melted ground.
        /// </summary>
        public bool canPlace()
        {
            return !collided && player.CanPlace(probe.Position);
        }
    }
}

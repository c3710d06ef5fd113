// Stand-in for Farseer Physics 3 (see World.cs): BodyFactory. Each body it makes starts static, with
// one fixture, in the given world.
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateCircle(World world, float radius, float density)
        {
            return CreateCircle(world, radius, density, Vector2.Zero);
        }

        public static Body CreateCircle(World world, float radius, float density, Vector2 position)
        {
            return Create(world, new CircleShape(radius), density, position);
        }

        public static Body CreateRectangle(World world, float width, float height, float density)
        {
            return CreateRectangle(world, width, height, density, Vector2.Zero);
        }

        public static Body CreateRectangle(World world, float width, float height, float density, Vector2 position)
        {
            // Farseer gives a rectangle's fixture a PolygonShape; this stub gives it a BoxShape
            // instead.
            return Create(world, new BoxShape(width, height), density, position);
        }

        private static Body Create(World world, Shape shape, float density, Vector2 position)
        {
            Body body = new Body(world);
            body.Position = position;
            body.FixtureList.Add(new Fixture(body, shape, density));
            return body;
        }
    }
}

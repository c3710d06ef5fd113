// Stand-in for Farseer Physics 3 (see World.cs): the Contact handed to OnCollision handlers. It holds
// how deep two overlapping fixtures (circles or turned boxes) sink into each other, and along which
// normal, and pushes their bodies apart.
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        private readonly Fixture fixtureA;
        private readonly Fixture fixtureB;

        // Points from fixture A towards fixture B.
        private readonly Vector2 normal;
        private readonly float depth;

        private Contact(Fixture fixtureA, Fixture fixtureB, Vector2 normal, float depth)
        {
            this.fixtureA = fixtureA;
            this.fixtureB = fixtureB;
            this.normal = normal;
            this.depth = depth;
        }

        /// <summary>
        /// The contact of two fixtures, or null if they don't overlap.
        /// </summary>
        internal static Contact Collide(Fixture fixtureA, Fixture fixtureB)
        {
            Body a = fixtureA.Body, b = fixtureB.Body;
            float reach = fixtureA.Shape.BoundingRadius + fixtureB.Shape.BoundingRadius;
            if (Vector2.DistanceSquared(a.Position, b.Position) >= reach * reach)
            {
                return null;
            }

            CircleShape circleA = fixtureA.Shape as CircleShape, circleB = fixtureB.Shape as CircleShape;
            Vector2 normal;
            float depth;
            bool overlap;
            if (circleA != null && circleB != null)
            {
                overlap = CircleCircle(a.Position, circleA.Radius, b.Position, circleB.Radius, out normal, out depth);
            }
            else if (circleB != null)
            {
                overlap = BoxCircle(a, (BoxShape)fixtureA.Shape, b.Position, circleB.Radius, out normal, out depth);
            }
            else if (circleA != null)
            {
                overlap = BoxCircle(b, (BoxShape)fixtureB.Shape, a.Position, circleA.Radius, out normal, out depth);
                normal = -normal;
            }
            else
            {
                overlap = BoxBox(a, (BoxShape)fixtureA.Shape, b, (BoxShape)fixtureB.Shape, out normal, out depth);
            }
            return overlap ? new Contact(fixtureA, fixtureB, normal, depth) : null;
        }

        /// <summary>
        /// Moves the dynamic bodies out of each other, shared by their masses, and takes away the speed
        /// at which they close (giving back the larger restitution of the two).
        /// </summary>
        internal void Separate()
        {
            Body a = fixtureA.Body, b = fixtureB.Body;
            float inverseA = a.InverseMass, inverseB = b.InverseMass;
            float inverseSum = inverseA + inverseB;
            if (inverseSum == 0f)
            {
                return;
            }
            a.Position -= normal * depth * inverseA / inverseSum;
            b.Position += normal * depth * inverseB / inverseSum;

            float closing = Vector2.Dot(b.LinearVelocity - a.LinearVelocity, normal);
            if (closing < 0f)
            {
                float restitution = Math.Max(fixtureA.Restitution, fixtureB.Restitution);
                float impulse = -(1f + restitution) * closing / inverseSum;
                a.LinearVelocity -= impulse * inverseA * normal;
                b.LinearVelocity += impulse * inverseB * normal;
            }
        }

        private static bool CircleCircle(Vector2 centreA, float radiusA, Vector2 centreB, float radiusB, out Vector2 normal, out float depth)
        {
            Vector2 d = centreB - centreA;
            float distance = d.Length();
            normal = distance > 0f ? d / distance : Vector2.UnitX;
            depth = radiusA + radiusB - distance;
            return depth > 0f;
        }

        // The normal points from the box to the circle.
        private static bool BoxCircle(Body boxBody, BoxShape box, Vector2 centre, float radius, out Vector2 normal, out float depth)
        {
            Vector2 axisX = BoxShape.AxisX(boxBody), axisY = BoxShape.AxisY(boxBody);
            Vector2 local = new Vector2(Vector2.Dot(centre - boxBody.Position, axisX), Vector2.Dot(centre - boxBody.Position, axisY));
            Vector2 closest = Vector2.Clamp(local, -box.HalfSize, box.HalfSize);
            Vector2 localNormal;
            if (closest != local)
            {
                // Centre outside the box: from the nearest point of the box.
                Vector2 d = local - closest;
                float distance = d.Length();
                localNormal = d / distance;
                depth = radius - distance;
            }
            else
            {
                // Centre inside: out through the nearest side.
                float toSideX = box.HalfSize.X - Math.Abs(local.X), toSideY = box.HalfSize.Y - Math.Abs(local.Y);
                if (toSideX < toSideY)
                {
                    localNormal = new Vector2(local.X < 0f ? -1f : 1f, 0f);
                    depth = radius + toSideX;
                }
                else
                {
                    localNormal = new Vector2(0f, local.Y < 0f ? -1f : 1f);
                    depth = radius + toSideY;
                }
            }
            normal = localNormal.X * axisX + localNormal.Y * axisY;
            return depth > 0f;
        }

        // Separating axes: the boxes overlap unless their shadows part on one of their four side normals.
        private static bool BoxBox(Body bodyA, BoxShape boxA, Body bodyB, BoxShape boxB, out Vector2 normal, out float depth)
        {
            Vector2[] axes = { BoxShape.AxisX(bodyA), BoxShape.AxisY(bodyA), BoxShape.AxisX(bodyB), BoxShape.AxisY(bodyB) };
            Vector2 between = bodyB.Position - bodyA.Position;
            normal = Vector2.UnitX;
            depth = float.MaxValue;
            foreach (Vector2 axis in axes)
            {
                float overlap = Shadow(axes[0], axes[1], boxA.HalfSize, axis) + Shadow(axes[2], axes[3], boxB.HalfSize, axis)
                    - Math.Abs(Vector2.Dot(between, axis));
                if (overlap <= 0f)
                {
                    return false;
                }
                if (overlap < depth)
                {
                    depth = overlap;
                    normal = Vector2.Dot(between, axis) < 0f ? -axis : axis;
                }
            }
            return true;
        }

        // Half the length of a box's shadow on an axis.
        private static float Shadow(Vector2 axisX, Vector2 axisY, Vector2 halfSize, Vector2 axis)
        {
            return halfSize.X * Math.Abs(Vector2.Dot(axisX, axis)) + halfSize.Y * Math.Abs(Vector2.Dot(axisY, axis));
        }
    }
}

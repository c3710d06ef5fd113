// Stand-in for Farseer Physics 3 (not served by any registry), written from the game's calls: the World.
// Each Step moves the bodies by their forces and velocities, lets the controllers cap them, then tests
// every pair of fixtures (a plain pair loop; a match has a few hundred bodies). Pairs filter as ShouldCollide
// filters them, and a contact needs at least one dynamic body. A new touch raises OnCollision on both
// fixtures; if a handler answers false there is no contact: the bodies pass through each other and the
// handlers hear of it again next step while they overlap. Otherwise the dynamic bodies are pushed apart.
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Controllers;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics
{
    /// <summary>
    /// Called for each fixture a ray crosses, nearest first. Answers -1 to skip this fixture, 0 to stop,
    /// the fraction to clip the ray there, or 1 to go on.
    /// </summary>
    public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

    public class World
    {
        private struct RayHit
        {
            public Fixture Fixture;
            public float Fraction;
            public Vector2 Normal;
        }

        private readonly Vector2 gravity;
        private readonly List<Body> bodyList = new List<Body>();
        private readonly List<Controller> controllers = new List<Controller>();

        // Fixture pairs (by id) that touched at the end of the last step.
        private HashSet<long> touching = new HashSet<long>();

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
        }

        public List<Body> BodyList
        {
            get { return bodyList; }
        }

        internal void AddBody(Body body)
        {
            lock (bodyList)
            {
                bodyList.Add(body);
            }
        }

        /// <summary>
        /// Takes the body out of the world; safe from inside a collision handler.
        /// </summary>
        public void RemoveBody(Body body)
        {
            lock (bodyList)
            {
                if (bodyList.Remove(body))
                {
                    body.World = null;
                }
            }
        }

        public void AddController(Controller controller)
        {
            controllers.Add(controller);
        }

        public void Step(float dt)
        {
            List<Body> bodies = ActiveBodies();

            foreach (Body body in bodies)
            {
                if (body.BodyType == BodyType.Dynamic)
                {
                    body.LinearVelocity += dt * (gravity + body.InverseMass * body.Force);
                }
                body.Force = Vector2.Zero;
            }

            foreach (Controller controller in controllers)
            {
                controller.Update(bodies, dt);
            }

            foreach (Body body in bodies)
            {
                if (body.BodyType != BodyType.Static)
                {
                    body.Position += dt * body.LinearVelocity;
                }
            }

            HashSet<long> nowTouching = new HashSet<long>();
            for (int i = 0; i < bodies.Count; i++)
            {
                for (int j = i + 1; j < bodies.Count; j++)
                {
                    if (bodies[i].BodyType != BodyType.Dynamic && bodies[j].BodyType != BodyType.Dynamic)
                    {
                        continue;
                    }
                    foreach (Fixture fixtureA in bodies[i].FixtureList)
                    {
                        foreach (Fixture fixtureB in bodies[j].FixtureList)
                        {
                            Touch(fixtureA, fixtureB, nowTouching);
                        }
                    }
                }
            }
            touching = nowTouching;
        }

        private void Touch(Fixture fixtureA, Fixture fixtureB, HashSet<long> nowTouching)
        {
            // A handler earlier in this step may have removed or disabled either body.
            if (!fixtureA.Body.Active || !fixtureB.Body.Active || !ShouldCollide(fixtureA, fixtureB))
            {
                return;
            }
            Contact contact = Contact.Collide(fixtureA, fixtureB);
            if (contact == null)
            {
                return;
            }

            long key = fixtureA.Id < fixtureB.Id
                ? ((long)fixtureA.Id << 32) | (uint)fixtureB.Id
                : ((long)fixtureB.Id << 32) | (uint)fixtureA.Id;
            if (!touching.Contains(key))
            {
                bool keep = fixtureA.RaiseOnCollision(fixtureB, contact);
                keep &= fixtureB.RaiseOnCollision(fixtureA, contact);
                if (!keep)
                {
                    return;
                }
            }
            nowTouching.Add(key);

            if (fixtureA.Body.Active && fixtureB.Body.Active)
            {
                contact.Separate();
            }
        }

        /// <summary>
        /// Fixtures of the same non-zero group never collide (the game puts towers, fences, lasers and
        /// tower bullets in group 1, creeps and their bullets in group 2, the cursors in group 3, and
        /// starts bullets overlapping their shooter); otherwise each fixture's categories must meet
        /// what the other collides with.
        /// </summary>
        private static bool ShouldCollide(Fixture a, Fixture b)
        {
            if (a.CollisionGroup != 0 && a.CollisionGroup == b.CollisionGroup)
            {
                return false;
            }
            return (a.CollisionCategories & b.CollidesWith) != 0 && (b.CollisionCategories & a.CollidesWith) != 0;
        }

        public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2)
        {
            List<RayHit> hits = new List<RayHit>();
            foreach (Body body in ActiveBodies())
            {
                foreach (Fixture fixture in body.FixtureList)
                {
                    RayHit hit;
                    hit.Fixture = fixture;
                    if (fixture.Shape.RayCast(body, point1, point2, out hit.Fraction, out hit.Normal))
                    {
                        hits.Add(hit);
                    }
                }
            }
            hits.Sort((a, b) => a.Fraction.CompareTo(b.Fraction));

            float maxFraction = 1f;
            foreach (RayHit hit in hits)
            {
                if (hit.Fraction > maxFraction)
                {
                    break;
                }
                float answer = callback(hit.Fixture, point1 + hit.Fraction * (point2 - point1), hit.Normal, hit.Fraction);
                if (answer == 0f)
                {
                    break;
                }
                if (answer > 0f && answer < maxFraction)
                {
                    maxFraction = answer;
                }
            }
        }

        private List<Body> ActiveBodies()
        {
            lock (bodyList)
            {
                return bodyList.FindAll(body => body.Enabled);
            }
        }
    }
}

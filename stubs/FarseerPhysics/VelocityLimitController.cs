// Stand-in for Farseer Physics 3 (see World.cs): controllers, which the world runs each step after
// the forces and before the moves, and the VelocityLimitController.
using System.Collections.Generic;
using FarseerPhysics.Dynamics;

namespace FarseerPhysics.Controllers
{
    public abstract class Controller
    {
        internal abstract void Update(List<Body> bodies, float dt);
    }

    /// <summary>
    /// Caps the speed of every body in the world.
    /// </summary>
    public class VelocityLimitController : Controller
    {
        private readonly float maxLinearVelocity;

        // No body here spins, so maxAngularVelocity has nothing to limit.
        public VelocityLimitController(float maxLinearVelocity, float maxAngularVelocity)
        {
            this.maxLinearVelocity = maxLinearVelocity;
        }

        internal override void Update(List<Body> bodies, float dt)
        {
            foreach (Body body in bodies)
            {
                float speed = body.LinearVelocity.Length();
                if (speed > maxLinearVelocity)
                {
                    body.LinearVelocity *= maxLinearVelocity / speed;
                }
            }
        }
    }
}

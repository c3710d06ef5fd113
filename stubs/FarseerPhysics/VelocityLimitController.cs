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
    /// Caps the speed of the bodies put under it. The game puts none under it: its creeps keep their own
    /// speed below their template's, and its bullets' range is their speed times their lifetime, so
    /// nothing here is capped.
    /// </summary>
    public class VelocityLimitController : Controller
    {
        public VelocityLimitController(float maxLinearVelocity, float maxAngularVelocity)
        {
        }

        internal override void Update(List<Body> bodies, float dt)
        {
        }
    }
}

#region File Description
//-----------------------------------------------------------------------------
// SmokeEmitter.cs.cs
//
//-----------------------------------------------------------------------------
#endregion
#region Using Statements
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
#endregion
namespace TowerVersus.Particles
{
    /// <summary>
    /// Emitter that feeds a moving smoke particle system from a given starting position.
    /// </summary>
    public class SmokeEmitter : BasicParticleEmitter
    {
        /// <summary>
        /// Passes 6 on to BasicParticleEmitter together with the system and the position; what that
        /// value controls is decided there.
        /// </summary>
        public SmokeEmitter(MovingParticleSystem smokeParticleSystem, Vector3 pos)
            : base(smokeParticleSystem, pos, 6)
        {
        }
    }
} //End Namespace

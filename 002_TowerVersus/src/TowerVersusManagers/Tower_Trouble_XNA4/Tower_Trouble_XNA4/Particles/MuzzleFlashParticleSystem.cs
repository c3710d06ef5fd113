//=============================================================================
// Using Statements
//=============================================================================
#region Used Alias'
using Vector2S = Microsoft.Xna.Framework.Vector2;
using Vector3S = Microsoft.Xna.Framework.Vector3;
using Vector4S = Microsoft.Xna.Framework.Vector4;
#endregion
using TowerCore;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using FarseerPhysics.Dynamics;

namespace TowerVersus.Particles
{
    public class MuzzleFlashParticleSystem : MovingParticleSystem
    {
        #region Constructor
        //=========================================================================
        // Constructor
        //=========================================================================
        public MuzzleFlashParticleSystem(Game cGame)
            : base(cGame)
        {
            //Do NOT use UpdatesPerSecond.  It slows down particle movement by making time seem to move backwards half the time
        }
        #endregion


        #region AutoInitialize Properties
        //=========================================================================
        // AutoInitialize Properties
        //=========================================================================
        public override void AutoInitialize(GraphicsDevice cGraphicsDevice,
                                            ContentManager cContentManager, SpriteBatch cSpriteBatch)
        {
            
            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3S.Zero);
        }
        #endregion
    }
}

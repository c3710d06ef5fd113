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
    /// <summary>
    /// Muzzle-flash emitter that relies on MovingParticleSystem for everything except its
    /// initialization overload and LoadLook.
    /// </summary>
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
            
            // Forwards to the three-argument overload, dropping the SpriteBatch and passing
            // Vector3.Zero.
            this.AutoInitialize(cGraphicsDevice, cContentManager, Vector3S.Zero);
        }
        #endregion

        //A gun's muzzle flash: a few bright sparks that live only a blink
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            // Loads the Particles/Fire texture with the count argument 2000.
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 2000, "Particles/Fire");
            // With additive blending, overlapping sparks add their light and brighten toward
            // white.
            BlendState = BlendState.Additive;
            // Lifetimes between 0.05 and 0.1 make each spark vanish almost as soon as it appears.
            InitialProperties.LifetimeMin = 0.05f;
            InitialProperties.LifetimeMax = 0.1f;
            // The Y bounds are 0 and 0.03, so sparks drift level or upward and never downward,
            // while X and Z spread them slightly sideways.
            InitialProperties.VelocityMin = new Vector3(-0.02f, 0f, -0.02f);
            InitialProperties.VelocityMax = new Vector3(0.02f, 0.03f, 0.02f);
            // The end sizes are above the start sizes, so each spark swells as it fades.
            InitialProperties.StartSizeMin = 0.015f;
            InitialProperties.StartSizeMax = 0.02f;
            InitialProperties.EndSizeMin = 0.025f;
            InitialProperties.EndSizeMax = 0.035f;
            // Sparks start pale yellow-white at full alpha and end orange.
            InitialProperties.StartColorMin = new Color(255, 230, 150, 255);
            InitialProperties.StartColorMax = new Color(255, 255, 220, 255);
            // The end alpha is 0 for both bounds, so every spark fades to fully transparent.
            InitialProperties.EndColorMin = new Color(255, 120, 20, 0);
            InitialProperties.EndColorMax = new Color(255, 170, 60, 0);
        }
    }
}

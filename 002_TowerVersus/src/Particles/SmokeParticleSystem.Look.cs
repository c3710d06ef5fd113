/*
 * Sets the smoke system's look, which MovingParticleSystem.AutoInitialize loads before particles
 * are set up from InitialProperties.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus.Particles
{
    //A damaged tower's smoke: dark puffs that rise slowly, drift with the wind, swell and fade
    public partial class SmokeParticleSystem : MovingParticleSystem
    {
        protected override void LoadLook(GraphicsDevice cGraphicsDevice, ContentManager cContentManager)
        {
            InitializeTexturedQuadParticleSystem(cGraphicsDevice, cContentManager, 1000, "Particles/Smoke");
            InitialProperties.LifetimeMin = 1.5f;
            InitialProperties.LifetimeMax = 2.5f;
            // Upward speeds of 0.04 to 0.07, with at most 0.01 sideways, make the puffs rise
            // slowly.
            InitialProperties.VelocityMin = new Vector3(-0.01f, 0.04f, -0.01f);
            InitialProperties.VelocityMax = new Vector3(0.01f, 0.07f, 0.01f);
            // Acceleration is always positive in X (0.005 to 0.015), which gives the steady
            // one-way drift; Y adds at most 0.01 of extra lift.
            InitialProperties.AccelerationMin = new Vector3(0.005f, 0f, 0f);
            InitialProperties.AccelerationMax = new Vector3(0.015f, 0.01f, 0f);
            InitialProperties.StartSizeMin = 0.02f;
            InitialProperties.StartSizeMax = 0.03f;
            InitialProperties.EndSizeMin = 0.06f;
            InitialProperties.EndSizeMax = 0.09f;
            // Puffs start dark and mostly opaque and end lighter grey at alpha 0, so they fade
            // while growing from 0.02–0.03 to 0.06–0.09.
            InitialProperties.StartColorMin = new Color(40, 40, 40, 200);
            InitialProperties.StartColorMax = new Color(80, 80, 80, 230);
            InitialProperties.EndColorMin = new Color(110, 110, 110, 0);
            InitialProperties.EndColorMax = new Color(140, 140, 140, 0);
        }
    }
}

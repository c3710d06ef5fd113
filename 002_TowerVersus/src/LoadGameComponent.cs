using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using System.Threading;
using TowerVersus.DrawThread;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    /// <summary>
    /// This is a class represents the start page before entering the MainGame Component and
    /// Main Menu Component. Lead us to MainMenuGameComponet.
    /// </summary>
    public class LoadGameComponent : DrawableGameComponent
    {
        private Rectangle fullScreen;

        /// <summary>
        /// Initalize by doing an delay effects for entering the MainMenuGameComponent.
        /// </summary>
        /// <param name="game">The instance of the main game</param>
        public LoadGameComponent(Game game)
            : base(game)
        {
            // One-shot timer that starts counting at construction, not at LoadContent, and fires
            // once 2600 ms later.
            Timer t = new Timer
            {
                Loop = false,
                MillisecondsUntilExpire = 2200 + 200 + 200    //two extra 200 ms steps match the startup delay in main
            };

            t.ExpiredEvent += new TimerExpiredHandler(t_ExpiredEvent);
            t.Start();
        }

        /// <summary>
        /// Load the Components.
        /// </summary>
        protected override void LoadContent()
        {
            // Built from Trunk's sizes so the logo stretches over the whole screen.
            fullScreen = new Rectangle(0, 0, Trunk.Inst.Width, Trunk.Inst.Height);
            base.LoadContent();
        }

        /// <summary>
        /// After t_ExpiredEvent end, it will go to MainMenuGameComponent.
        /// </summary>
        /// <param name="timer"></param>
        public void t_ExpiredEvent(Timer timer)
        {
            // The transition gets both this component and a fresh main menu. This handler only
            // adds it and does not remove the splash itself.
            this.Game.Components.Add(new ComponentTransition(this.Game, this, new MainMenuGameComponent(this.Game), 0.4f, 0.4f));
        }

        /// <summary>
        /// Start to enter the entry graphic user interface.
        /// </summary>
        /// <param name="gameTime"></param>
        public override void Draw(GameTime gameTime)
        {
            Trunk.Inst.SpriteBatch.Begin();
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.logo, fullScreen, Color.White);
            Trunk.Inst.SpriteBatch.End();
            base.Draw(gameTime);
        }
    }
}

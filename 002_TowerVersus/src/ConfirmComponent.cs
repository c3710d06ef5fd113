using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TowerVersus
{
    /// <summary>
    /// Component that asks to confirm the given action
    /// </summary>
    public class ConfirmComponent : DrawableGameComponent
    {
        /// <summary>
        /// Sets what action to confirm
        /// </summary>
        private int action;

        /// <summary>
        /// Item selector
        /// </summary>
        private Menu confirmMenu;

        /// <summary>
        /// Information about pausing
        /// </summary>
        private PauseComponent parent;
        /// <summary>
        /// Only this player's input drives the dialog.
        /// </summary>
        private PlayerIndex pausedPlayer;

        /// <summary>
        /// ConfirmComponent constructor
        /// </summary>
        /// <param name="g">Game to add to</param>
        /// <param name="toConfirm">Action desired to confirm</param>
        /// <param name="_par">Paused component that called the request to confirm</param>
        public ConfirmComponent(Game g, int toConfirm, PauseComponent _par, PlayerIndex activePlayer)
            : base(g)
        {
            // action 1 leads to team select and 2 to the main menu. Any other value shows the main
            // menu title, but YES does nothing.
            action = toConfirm;
            parent = _par;
            pausedPlayer = activePlayer;
        }

        /// <summary>
        /// Initializes the component
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            confirmMenu = new Menu(3, Trunk.Inst.G.sfKremlin, 
                Trunk.Inst.G.WindowTex, Trunk.Inst.G.DirtyFilter, Trunk.Inst.G.SelectorTex,
                GraphicsDevice, new Vector2(0.16f, 0.3f), new Vector2(0.68f, 0.4f));

            {
                // Item 0 is the question. Only items 1 and 2 are handled in DetermineAction, so
                // confirming item 0 does nothing.
                confirmMenu.SetMenuItem(0, 0.01f, 1, (action == 1) ? "Exit to Team Select?" : "Exit to Main Menu?");
                confirmMenu.SetMenuItem(1, 0.09f, 0.8f, "YES");
                confirmMenu.SetMenuItem(2, 0.15f, 0.8f, "NO");
            }
        }

        /// <summary>
        /// Runs through the Update state
        /// </summary>
        /// <param name="gameTime">Time passed since last call</param>
        public override void Update(GameTime gameTime)
        {
            // Start closes both dialogs and resumes play directly. The rest of this Update still
            // runs for the frame.
            if (InputState.Instance.Players[pausedPlayer].PressedStartPause())
            {
                this.Enabled = false;
                this.Game.Components.Remove(this);
                parent.UnPauseAndContinue(gameTime);
            }

            // Cancel returns to the pause menu by re-enabling parent.
            if (InputState.Instance.Players[pausedPlayer].PressedCancel())
            {
                this.Enabled = false;
                parent.Enabled = true;
                this.Game.Components.Remove(this);
            }

            if (InputState.Instance.Players[pausedPlayer].PressedConfirm())
            {
                DetermineAction(confirmMenu.selectedItem, gameTime);
            }

            if (InputState.Instance.Players[pausedPlayer].PressedUp())
            {
                confirmMenu.MoveMenuUp();
            }

            if (InputState.Instance.Players[pausedPlayer].PressedDown())
            {
                confirmMenu.MoveMenuDown();
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Determines which option to go to
        /// </summary>
        /// <param name="selectedItem">Index corresponding with which item in list was selected</param>
        private void DetermineAction(int selectedItem, GameTime gametime)
        {
            switch (selectedItem)
            {
                case 1: //YES
                    // parent is re-enabled before its unpause handler runs.
                    parent.Enabled = true;
                    if (action == 1)
                    {
                        parent.UnPauseAndTeamSelect(gametime);
                    }
                    else if (action == 2)
                    {
                        parent.UnPauseAndQuit(gametime);
                    }

                    // Disable before removing so that nothing further runs on this component.
                    this.Enabled = false;
                    this.Game.Components.Remove(this);
                    break;

                case 2: //NO
                    this.Enabled = false;
                    parent.Enabled = true;
                    this.Game.Components.Remove(this);
                    break;
            }
        }

        /// <summary>
        /// Runs through the Draw state
        /// </summary>
        /// <param name="gameTime">Time passed since last call</param>
        public override void Draw(GameTime gameTime)
        {
            confirmMenu.Draw(gameTime);
            

            base.Draw(gameTime);
        }
    }
}

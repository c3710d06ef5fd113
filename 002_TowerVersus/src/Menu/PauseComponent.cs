/*
 * Runs the in-game pause menu for one controlling player and hands control back to the main game
 * component when the pause ends. When opened as an interruption, it first waits for a menu press
 * from any player and gives control to that player. After that, only the paused player's input is
 * read: Start or Cancel resumes, Up and Down move the selection, and Confirm acts on the selected
 * item. Some choices add a confirmation or controls component and disable this one instead of
 * ending the pause directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision;

namespace TowerVersus
{
    public class PauseComponent : DrawableGameComponent
    {

        private readonly MainGameComponent mgc;
        /// <summary>
        /// True while no player has claimed the menu yet; set from the constructor's interrupt
        /// argument.
        /// </summary>
        public bool WaitForFirstPress { get; private set; }
        private PlayerIndex pausedPlayer;

        private Menu pauseMenu;

        public PauseComponent(Game g, PlayerIndex p, bool interrupt)
            : base(g)
        {
            mgc = Trunk.Inst.MGC;
            pausedPlayer = p;
            WaitForFirstPress = interrupt;
        }

        public override void Initialize()
        {
            base.Initialize();
            pauseMenu = new Menu(5, Trunk.Inst.G.sfKremlin, Trunk.Inst.G.WindowTex, Trunk.Inst.G.DirtyFilter, Trunk.Inst.G.SelectorTex, this.GraphicsDevice, new Vector2(.2f, .2f), new Vector2(.6f, .6f));
            // Item 0 is the title. DetermineAction has no case for it, so confirming on it does
            // nothing.
            pauseMenu.SetMenuItem(0, .01f, 1f, "PAUSED");
            pauseMenu.SetMenuItem(1, .09f, .8f, "RESUME");
            pauseMenu.SetMenuItem(2, .15f, .8f, "TEAM SELECT");
            pauseMenu.SetMenuItem(3, .21f, .8f, "CONTROLS");
            pauseMenu.SetMenuItem(4, .27f, .8f, "QUIT");
        }

        public override void Update(GameTime gametime)
        {

            //if waiting for first press
            if (WaitForFirstPress)
            {
                foreach (PlayerIndex indx in InputState.playerIndices)
                {
                    if (InputState.Instance.Players[indx].PressedStartPause() ||
                        InputState.Instance.Players[indx].PressedCancel() ||
                        InputState.Instance.Players[indx].PressedConfirm() ||
                        InputState.Instance.Players[indx].PressedUp() ||
                        InputState.Instance.Players[indx].PressedDown())
                    {
                        // Returning here keeps the claiming press from also acting on the menu in
                        // the same frame.
                        pausedPlayer = indx;
                        WaitForFirstPress = false;
                        return;
                    }
                }
            }


            if (!WaitForFirstPress)
            {
                if (InputState.Instance.Players[pausedPlayer].PressedStartPause() ||
                    InputState.Instance.Players[pausedPlayer].PressedCancel())
                {
                    UnPauseAndContinue(gametime);
                }
                if (InputState.Instance.Players[pausedPlayer].PressedConfirm())
                {
                    DetermineAction(pauseMenu.selectedItem, gametime);
                }
                if (InputState.Instance.Players[pausedPlayer].PressedUp())
                {
                    pauseMenu.MoveMenuUp();
                }
                if (InputState.Instance.Players[pausedPlayer].PressedDown())
                {
                    pauseMenu.MoveMenuDown();
                }
            }
        }

        public void UnPauseAndContinue(GameTime gametime)
        {
            // Disabling and removing the component take the menu out of both updating and drawing.
            this.Enabled = false;
            Game.Components.Remove(this);

            // The shared InputState is refreshed before mgc takes over, in the same order in all
            // three exit methods.
            InputState.Instance.Update(gametime);

            //go back to the main game
            mgc.UnPauseAndContinue();
        }
        /// <summary>
        /// Ends the pause like UnPauseAndContinue, then asks mgc for team select.
        /// </summary>
        public void UnPauseAndTeamSelect(GameTime gametime)
        {
            this.Enabled = false;
            Game.Components.Remove(this);

            InputState.Instance.Update(gametime);

            mgc.UnPauseAndTeamSelect();

        }
        /// <summary>
        /// Same exit sequence, ending with mgc returning to the main menu.
        /// </summary>
        public void UnPauseAndQuit(GameTime gametime)
        {
            this.Enabled = false;
            Game.Components.Remove(this);

            InputState.Instance.Update(gametime);

            mgc.UnPauseAndMainMenu();
        }

        //handles the pause menu actions
        private void DetermineAction(int selectedItem, GameTime gametime)
        {

            switch (selectedItem)
            {
                case 1:
                    UnPauseAndContinue(gametime);
                    break;
                case 2:
                    // The ConfirmComponent receives this component and the paused player. Code 1
                    // goes with the team select item and code 2 with the quit item.
                    Game.Components.Add(new ConfirmComponent(Game, 1, this, pausedPlayer));
                    // Enabled false stops this menu from reading input while the added component
                    // is active; nothing here sets it back to true.
                    Enabled = false;
                    break;
                case 3:
                    Game.Components.Add(new ControlComponent(this.Game, this));
                    this.Enabled = false;
                    break;
                case 4:
                    Game.Components.Add(new ConfirmComponent(Game, 2, this, pausedPlayer));
                    Enabled = false;
                    break;
                default:
                    break;
            }
        }

        public override void Draw(GameTime gametime)
        {
            // XNA gates Draw by Visible, not Enabled, so the menu stays on screen while disabled
            // under a component added by DetermineAction.
            pauseMenu.Draw(gametime);
            base.Draw(gametime);
        }
    }

}

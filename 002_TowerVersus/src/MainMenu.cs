/*
 * Runs the title screen and main menu. A flashing start button slides away once any player presses
 * start, while a five-item menu slides in; up, down and confirm then move the selection and act on
 * it. Highlighting START, ENDLESS or CREDITS raises a panel of text that scrolls up one row per
 * roll-timer tick, and moving off the item drops the panel again. The raise and fall timers hand
 * their progress to each other so the panel never jumps. Update turns input and the current
 * selection into timer starts and stops, the timer events advance the scroll indices and flash
 * colour, and Draw renders from that shared state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace TowerVersus
{
    public class MainMenuGameComponent : DrawableGameComponent
    {
        private const int MAININDEX = 1;
        private const int ENDLESSINDEX = 2;
        private const int CREDITINDEX = 3;
        /// <summary>
        /// Milliseconds per scrolled row; each roll timer loops on this period.
        /// </summary>
        private const float TEXTSCROLLSPEED = 1250;
        /// <summary>
        /// Rows drawn at once; the top row fades out and the bottom row fades in as the text
        /// scrolls.
        /// </summary>
        private const int CREDIT_LINES_ON_SCREEN = 8;
        private int creditHttpLine; //this is the line that we draw the http slashes over.
        private string[] creditText;
        /// <summary>
        /// Index in creditText of the first row drawn; the credit roll timer advances it modulo the
        /// array length.
        /// </summary>
        private int curCreditIndex;
        /// <summary>
        /// True while CREDITS is highlighted; the panel still draws while its fall timer runs after
        /// this goes false.
        /// </summary>
        private bool displayCredits;
        private string[] mainText;
        private int curMainIndex;
        private bool displayMain;
        private string[] endlessText;
        private int curEndlessIndex;
        private bool displayEndless;

        

        Rectangle fullScreen;

        Rectangle buttonPlacement;

        /// <summary>
        /// Loops every 1200 ms and recomputes flashColor on each update.
        /// </summary>
        readonly Timer flashTimer;
        Color flashColor;
        /// <summary>
        /// Same RGB as flashColor with zero alpha, the end point of the start button's fade.
        /// </summary>
        Color _flashColorAlpha;

        /// <summary>
        /// Cleared when MenuTimer expires, which stops the start button from being drawn.
        /// </summary>
        bool _displayStart;

        bool _displayMenu;
        /// <summary>
        /// Set by the first start press; later presses are ignored, so the menu transition runs
        /// once.
        /// </summary>
        bool _startPressed;
        /// <summary>
        /// Milliseconds a text panel takes to rise or fall; the main and endless panels use it too.
        /// </summary>
        readonly float CREDITRAISETIME = 750;

        Menu mainMenu;

        /// <summary>
        /// Set once an item that leaves this screen is chosen, and it blocks further navigation.
        /// </summary>
        bool _menuChosen;

        public Timer creditRaiseTimer
        {
            get;
            set;
        }
        public Timer creditFallTimer
        {
            get;
            set;
        }
        public Timer creditRollTimer
        {
            get;
            set;
        }

        public Timer mainRaiseTimer { get; set; }

        public Timer mainFallTimer { get; set; }

        public Timer mainRollTimer { get; set; }

        public Timer endlessRaiseTimer { get; set; }

        public Timer endlessFallTimer { get; set; }

        public Timer endlessRollTimer { get; set; }

        /// <summary>
        /// One-shot 1000 ms timer whose Delta drives the start button's exit and the menu's
        /// slide-in.
        /// </summary>
        protected Timer MenuTimer { get; set; }

        public MainMenuGameComponent(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            flashTimer = new Timer();

            flashTimer.Loop = true;
            flashTimer.MillisecondsUntilExpire = 1200;
            flashTimer.UpdateEvent += flashTimer_UpdateEvent;

            MenuTimer = new Timer();

            MenuTimer.Loop = false;
            MenuTimer.MillisecondsUntilExpire = 1000;
            MenuTimer.ExpiredEvent += MenuTimer_ExpiredEvent;

            _displayStart = true;

            #region credits
            // Each text panel has three timers: a looping roll timer whose expiry advances the
            // panel's index, and one-shot raise and fall timers whose Delta drives the vertical
            // slide in DrawCredits.
            creditRollTimer = new Timer();
            creditRollTimer.Loop = true;
            creditRollTimer.MillisecondsUntilExpire = TEXTSCROLLSPEED;
            creditRollTimer.ExpiredEvent += creditRollTimer_ExpiredEvent;
            creditRaiseTimer = new Timer();
            creditRaiseTimer.Loop = false;
            creditRaiseTimer.MillisecondsUntilExpire = CREDITRAISETIME;
            creditFallTimer = new Timer();
            creditFallTimer.Loop = false;
            creditFallTimer.MillisecondsUntilExpire = CREDITRAISETIME;
            #endregion
            #region main
            mainRollTimer = new Timer();
            mainRollTimer.Loop = true;
            mainRollTimer.MillisecondsUntilExpire = TEXTSCROLLSPEED;
            mainRollTimer.ExpiredEvent += mainRollTimer_ExpiredEvent;
            mainRaiseTimer = new Timer();
            mainRaiseTimer.Loop = false;
            mainRaiseTimer.MillisecondsUntilExpire = CREDITRAISETIME;
            mainFallTimer = new Timer();
            mainFallTimer.Loop = false;
            mainFallTimer.MillisecondsUntilExpire = CREDITRAISETIME;
            #endregion

            #region endless

            //endless
            endlessRollTimer = new Timer();
            endlessRollTimer.Loop = true;
            endlessRollTimer.MillisecondsUntilExpire = TEXTSCROLLSPEED;
            endlessRollTimer.ExpiredEvent += endlessRollTimer_ExpiredEvent;
            endlessRaiseTimer = new Timer();
            endlessRaiseTimer.Loop = false;
            endlessRaiseTimer.MillisecondsUntilExpire = CREDITRAISETIME;
            endlessFallTimer = new Timer();
            endlessFallTimer.Loop = false;
            endlessFallTimer.MillisecondsUntilExpire = CREDITRAISETIME;

            #endregion

            // Five items: index 0 is a blank entry, 1 to 3 match the index constants, and 4 is
            // QUIT, which ChooseItem matches by its literal.
            mainMenu = new Menu(5, Trunk.Inst.G.sfKremlin, Trunk.Inst.G.WindowTex, Trunk.Inst.G.DirtyFilter, Trunk.Inst.G.SelectorTex, Trunk.Inst.GraphicsDevice,
                                new Vector2(0.65f, 0.15f), new Vector2(0.25f, 0.40f), false);
            mainMenu.SetMenuItem(0, 0.00f, 1.0f, "");
            mainMenu.SetMenuItem(MAININDEX, 0.03f, 0.60f, "START");
            mainMenu.SetMenuItem(ENDLESSINDEX, 0.08f, 0.60f, "ENDLESS");
            mainMenu.SetMenuItem(CREDITINDEX, 0.13f, 0.60f, "CREDITS");
            mainMenu.SetMenuItem(4, 0.18f, 0.60f, "QUIT");

            // Makes the selector 3.5% of the screen width tall; a width of 1280 and a 64-pixel
            // selector give 44.8 / 64 = 0.7.
            mainMenu.selectorScale.Y = 0.035f * Trunk.Inst.Width / mainMenu.selector.Height;

            #region credits
            // Leading and trailing blank rows make the text scroll in from an empty panel and out
            // to one before the index wraps.
            List<string> creditBuilder = new List<string>();
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("CREDITS");
            creditBuilder.Add("");
            creditBuilder.Add("LEAD DESIGNER");
            creditBuilder.Add("LEAD PROGRAMMER");
            creditBuilder.Add("LEAD AUDIO ENGINEER");
            creditBuilder.Add("    SAM RIVERS");
            creditBuilder.Add("");
            creditBuilder.Add("LEAD ARTIST");
            creditBuilder.Add("    CASEY LANE");
            creditBuilder.Add("");
            creditBuilder.Add("AI PROGRAMMER");
            creditBuilder.Add("    ROBIN HALE");
            creditBuilder.Add("");
            creditBuilder.Add("TESTERS");
            creditBuilder.Add("    PAT DOYLE");
            creditBuilder.Add("    JORDAN REED");
            creditBuilder.Add("    TAYLOR BROOKS");
            creditBuilder.Add("    MORGAN WEST");
            creditBuilder.Add("    DREW CARSON");
            creditBuilder.Add("    JAMIE FORD");
            creditBuilder.Add("");
            creditBuilder.Add("SOUND FX");
            creditBuilder.Add("    FREESOUND");
            creditBuilder.Add("SFX CREDITS ONLINE:");
            
            // Records the index the next Add receives, so DrawCredits overlays slashes on that
            // row; with 31 rows already added, this is 31.
            creditHttpLine = creditBuilder.Count;
            creditBuilder.Add("http:    www.gamestudio.example  ");
            creditBuilder.Add("    all-your-creeps  ");
            creditBuilder.Add("");
            creditBuilder.Add("THANKS FOR PLAYING!");
            creditBuilder.Add("");
            creditBuilder.Add("");
            creditBuilder.Add("");

            // 40 rows in all; the roll handler uses this length both for wrapping and for the
            // CrepesMode check.
            creditText = creditBuilder.ToArray();
            #endregion
            #region main
            // Nine rows against eight visible ones, with four leading and three trailing blanks
            // around the two text rows.
            List<string> mainBuilder = new List<string>();
            mainBuilder.Add("");
            mainBuilder.Add("");
            mainBuilder.Add("");
            mainBuilder.Add("");

            mainBuilder.Add("DEFEND OR DESTROY THE ROCKET FOR");
            mainBuilder.Add("    THE FIVE MINUTE COUNTDOWN!");

            mainBuilder.Add("");
            mainBuilder.Add("");
            mainBuilder.Add("");

            mainText = mainBuilder.ToArray();
            #endregion

            #region endless
            // Same layout as mainText; only the second text row differs.
            List<string> endlessBuilder = new List<string>();
            endlessBuilder.Add("");
            endlessBuilder.Add("");
            endlessBuilder.Add("");
            endlessBuilder.Add("");

            endlessBuilder.Add("DEFEND OR DESTROY THE ROCKET FOR");
            endlessBuilder.Add("    AS LONG AS POSSIBLE!");

            endlessBuilder.Add("");
            endlessBuilder.Add("");
            endlessBuilder.Add("");

            endlessText = endlessBuilder.ToArray();
            #endregion
        }

        void mainRollTimer_ExpiredEvent(Timer timer)
        {
            // Wraps back to row 0; for the nine-row mainText, 8 + 1 = 9 becomes 0.
            curMainIndex++;
            curMainIndex %= mainText.Length;
        }

        void endlessRollTimer_ExpiredEvent(Timer timer)
        {
            curEndlessIndex++;
            curEndlessIndex %= endlessText.Length;
        }

        void creditRollTimer_ExpiredEvent(Timer timer)
        {
            curCreditIndex++;
            curCreditIndex %= creditText.Length;

            // True only when the index reaches the last row, e.g. 39 of 40 (40 - 39 = 1). The flag
            // lives on Trunk.Inst.G and this class never clears it, so Draw keeps drawing the
            // overlay from then on.
            if ((creditText.Length - curCreditIndex )< 2)
            {
                Trunk.Inst.G.CrepesMode = true;
            }
        }

        void MenuTimer_ExpiredEvent(Timer timer)
        {
            // Ends the start button's exit animation, and Draw stops drawing it.
            _displayStart = false;
        }

        protected override void LoadContent()
        {
            fullScreen = new Rectangle(0, 0, Trunk.Inst.Width, Trunk.Inst.Height);


            Vector2 s = new Vector2(Trunk.Inst.G.button.Width, Trunk.Inst.G.button.Height);
            s *= Trunk.GetTrueSize(0.45f, s.X);
            // The button sits at 40% across and 65% down, sized from its texture scaled by
            // Trunk.GetTrueSize.
            buttonPlacement = new Rectangle((int)(0.40f * Trunk.Inst.Width), (int)(0.65f * Trunk.Inst.Height), (int)s.X, (int)s.Y);
            //started once the menu is on screen: leaving a match from the pause menu destroys the timers made before
            flashTimer.Start();
            base.LoadContent();
        }

        public void flashTimer_UpdateEvent(Timer timer)
        {
            float lerpAmount;

            // Triangle wave over the 1200 ms loop that peaks at mid-loop. Delta 0.25 gives 0.3,
            // Delta 0.5 gives (1 - 0.5) * 1.2 = 0.6, and Delta 0.75 gives 0.3 again, so the
            // Math.Min cap of 1 is not reached while Delta stays within 0 to 1.
            if (timer.Delta < 0.5f)
            {
                lerpAmount = Math.Min(timer.Delta * 1.2f, 1);
            }
            else
            {
                lerpAmount = Math.Min((1 - timer.Delta) * 1.2f, 1);
            }

            // The colour moves from red toward white by at most 60%.
            flashColor = Color.Lerp(Color.Red, Color.White, lerpAmount);
            _flashColorAlpha = new Color(flashColor.R, flashColor.G, flashColor.B, (byte)0);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {

            // Each action ends the loop with break, so at most one player's input acts per frame.
            foreach (PlayerIndex pi in InputState.playerIndices) //checks any player's input
            {
                InputPlayer iPlayer = InputState.Instance.Players[pi];
                // A press from any player begins the menu transition, and _startPressed keeps it
                // from running twice.
                if (iPlayer.PressedStartConfirm() && !_startPressed)
                {
                    TransitionToMenu();
                    break;
                }

                // Navigation works only once the menu is shown and before an item that leaves the
                // screen is chosen.
                if (_displayMenu && !_menuChosen)
                {

                    if (iPlayer.PressedUp())
                    {
                        mainMenu.MoveMenuUp();
                        break;
                    }
                    else if (iPlayer.PressedDown())
                    {
                        mainMenu.MoveMenuDown();
                        break;
                    }
                    else if (iPlayer.PressedConfirm())
                    {
                        ChooseItem(mainMenu.selectedItem, iPlayer.playerIndex);
                        break;
                    }
                }
            }


            #region credits
            //Fall timers
            if (_displayMenu && displayCredits && mainMenu.selectedItem != CREDITINDEX)
            {
                // When the selection moves off CREDITS, the panel starts falling and its scrolling
                // stops.
                displayCredits = false;

                creditFallTimer.Start();
                if (creditRaiseTimer.Running)
                {
                    // The elapsed time equals the raise time still left. A raise at Delta 0.3 over
                    // 750 ms gives 525 ms, which puts the fall at 0.7 as DrawCredits reads Delta,
                    // and 1 - 0.7 = 0.3 matches the raise position, so the panel reverses without
                    // jumping.
                    creditFallTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - creditRaiseTimer.Delta) * creditRaiseTimer.MillisecondsUntilExpire))));
                    creditRaiseTimer.Stop();
                }
                // curCreditIndex is kept, so scrolling continues from the same row when the panel
                // is raised again.
                creditRollTimer.Stop();
            }

            //Raise
            if (_displayMenu && !displayCredits && mainMenu.selectedItem == CREDITINDEX)
            {
                // Mirrors the fall block: the panel starts rising and scrolling, and if it was
                // still falling, the raise timer skips ahead by the fall time left.
                displayCredits = true;

                creditRaiseTimer.Start();
                if (creditFallTimer.Running)
                {
                    creditRaiseTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - creditFallTimer.Delta) * creditFallTimer.MillisecondsUntilExpire))));
                    creditFallTimer.Stop();
                }
                creditRollTimer.Start();
            }
            #endregion

            #region main
            //Fall timers
            if (_displayMenu && displayMain && mainMenu.selectedItem != MAININDEX)
            {
                // Same fall and raise handover as the credits block, keyed on MAININDEX.
                displayMain = false;

                mainFallTimer.Start();
                if (mainRaiseTimer.Running)
                {
                    mainFallTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - mainRaiseTimer.Delta) * mainRaiseTimer.MillisecondsUntilExpire))));
                    mainRaiseTimer.Stop();
                }
                mainRollTimer.Stop();
            }

            //Raise
            if (_displayMenu && !displayMain && mainMenu.selectedItem == MAININDEX)
            {
                displayMain = true;

                mainRaiseTimer.Start();
                if (mainFallTimer.Running)
                {
                    mainRaiseTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - mainFallTimer.Delta) * mainFallTimer.MillisecondsUntilExpire))));
                    mainFallTimer.Stop();
                }
                mainRollTimer.Start();
            }

            #region endless
            //Fall timers
            if (_displayMenu && displayEndless && mainMenu.selectedItem != ENDLESSINDEX)
            {
                // Same handover again, keyed on ENDLESSINDEX.
                displayEndless = false;

                endlessFallTimer.Start();
                if (endlessRaiseTimer.Running)
                {
                    endlessFallTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - endlessRaiseTimer.Delta) * endlessRaiseTimer.MillisecondsUntilExpire))));
                    endlessRaiseTimer.Stop();
                }
                endlessRollTimer.Stop();
            }

            //Raise
            if (_displayMenu && !displayEndless && mainMenu.selectedItem == ENDLESSINDEX)
            {
                displayEndless = true;
                endlessRaiseTimer.Start();
                if (endlessFallTimer.Running)
                {
                    endlessRaiseTimer.Update(new GameTime(new TimeSpan(0, 0, 0), new TimeSpan(0, 0, 0, 0, (int)((1 - endlessFallTimer.Delta) * endlessFallTimer.MillisecondsUntilExpire))));
                    endlessFallTimer.Stop();
                }
                endlessRollTimer.Start();
            }
            #endregion
            #endregion
            base.Update(gameTime);
        }

        private void TransitionToMenu()
        {
            // Draw reads MenuTimer's Delta for both slides; _displayMenu enables navigation from
            // the next frame, because the loop breaks here.
            MenuTimer.Start();
            _startPressed = true;
            _displayMenu = true;
        }

        void TransitionToTeamSelect()
        {


            // Normal and endless play both go through LoadTeamSelect and differ only in the
            // GameMode passed.
            Trunk.Inst.G.LoadTeamSelect(this, GameMode.Normal);
        }
        void TransitionToEndless()
        {


            Trunk.Inst.G.LoadTeamSelect(this, GameMode.Endless);
        }

        void TransitionToControls()
        {
            // Adds a transition component that takes this component and a new ControlComponent,
            // with two 0.4f arguments.
            Game.Components.Add(new ComponentTransition(Game, this, new ControlComponent(Game, this), 0.4f, 0.4f));
        }

        public static void TriggerGameBuy(PlayerIndex pi)
        {
            // Opens the marketplace only when a gamer is signed in on that controller and may buy
            // content; otherwise the press does nothing.
            if (Gamer.SignedInGamers[pi] != null && Gamer.SignedInGamers[pi].Privileges.AllowPurchaseContent)
            {
                Guide.ShowMarketplace(pi);
            }
        }

        private void ChooseItem(int selectedItem, PlayerIndex pi)
        {

            // CREDITS does nothing on confirm because its panel appears from highlighting alone,
            // and item 0 has no case. _menuChosen is set only for choices that leave this screen,
            // so a trial player refused ENDLESS can keep navigating.
            switch (selectedItem)
            {
                case MAININDEX:
                    _menuChosen = true;
                    TransitionToTeamSelect();
                    break;
                case ENDLESSINDEX:
                    if (!Trunk.Inst.G.TrialMode)
                    {
                        _menuChosen = true;
                        TransitionToEndless();
                    }
                    else
                    {
                        TriggerGameBuy(pi);
                    }
                    break;

                case CREDITINDEX:
                    break;
                case 4:
                    _menuChosen = true;
                    TransitionToQuit();
                    break;
            }
        }

        private void TransitionToQuit()
        {
            Game.Exit();
        }

        public override void Draw(GameTime gameTime)
        {
            // The first batch uses SpriteBatch's default blend state for the background and the
            // start button.
            Trunk.Inst.SpriteBatch.Begin();
            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.mainScreen,
                                   fullScreen,
                                   Color.White);


            if (_displayStart)
            {
                if (_startPressed)
                {
                    Rectangle r = buttonPlacement;
                    // As MenuTimer runs, the button slides left by up to GetExactPosition(-0.8f,
                    // 0) and fades toward _flashColorAlpha.
                    Vector2 v = Trunk.GetExactPosition(-0.8f, 0) * MenuTimer.Delta;
                    r.Offset((int)v.X, (int)v.Y);
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.button, r, Color.Lerp(flashColor, _flashColorAlpha, MenuTimer.Delta));
                }
                else
                {
                    Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.button, buttonPlacement, flashColor);
                }
            }
            Trunk.Inst.SpriteBatch.End();

            if (_displayMenu)
            {
                // The menu is offset by GetExactPosition(0.5f, 0) at Delta 0 and reaches its own
                // position at Delta 1.
                mainMenu.Draw(gameTime, Vector2.Lerp(Trunk.GetExactPosition(0.5f, 0), Vector2.Zero , MenuTimer.Delta));
            }

            // The non-premultiplied blend state lets the white-with-zero-alpha colours in the text
            // fades come out transparent.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
            if (Trunk.Inst.G.TrialMode && _displayMenu)
            {
                // In trial mode, lock icons sit left and right of the ENDLESS item (index 2),
                // placed from its position, its scaled origin and the same slide-in offset as the
                // menu.
                Vector2 v = mainMenu.textPosition[2] - mainMenu.textOrigin[2] * mainMenu.textScale[2] + Vector2.Lerp(Trunk.GetExactPosition(0.5f, 0), Vector2.Zero, MenuTimer.Delta) - new Vector2(0.04f * Trunk.Inst.Width,0);
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.LockTex,v, null, Color.White, 0, Vector2.Zero, Trunk.GetTrueSize(0.03f, Trunk.Inst.G.LockTex.Width), SpriteEffects.None, 0);
                 v = mainMenu.textPosition[2] + mainMenu.textOrigin[2] * mainMenu.textScale[2] + Vector2.Lerp(Trunk.GetExactPosition(0.5f, 0), Vector2.Zero, MenuTimer.Delta) + new Vector2(0.01f * Trunk.Inst.Width, 0);
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.LockTex, v, null, Color.White, 0, Vector2.Zero, Trunk.GetTrueSize(0.03f, Trunk.Inst.G.LockTex.Width), SpriteEffects.None, 0);

            }
            // Each panel draws while its item is selected, or while its fall timer is still
            // dropping it off screen.
            if (displayCredits || creditFallTimer.Running)
            {
                DrawCredits(creditRaiseTimer, creditFallTimer, creditRollTimer, curCreditIndex, creditText, creditHttpLine);
            }

            if (displayMain || mainFallTimer.Running)
            {
                DrawCredits(mainRaiseTimer, mainFallTimer, mainRollTimer, curMainIndex, mainText);
            }

            if (displayEndless || endlessFallTimer.Running)
            {
                DrawCredits(endlessRaiseTimer, endlessFallTimer, endlessRollTimer, curEndlessIndex, endlessText);
            }
            // The overlay covers the whole screen once the credits have reached their last row.
            if (Trunk.Inst.G.CrepesMode)
            {
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.crepesOverlay, fullScreen, Color.White);
            }

            Trunk.Inst.SpriteBatch.End();
            base.Draw(gameTime);
        }

        private static void DrawCredits(Timer raiseTimer, Timer fallTimer, Timer rollTimer, int curIndex, string[] rollText)
        {
            // -1 matches no row index, so no slashes are drawn.
            int httpLine = -1;
            DrawCredits(raiseTimer, fallTimer, rollTimer, curIndex, rollText, httpLine);
        }
        private static void DrawCredits(Timer raiseTimer, Timer fallTimer, Timer rollTimer, int curIndex, string[] rollText, int httpLine)
        {
            // Vertical slide: half the screen height down when hidden, 0 when fully raised. Rising
            // uses Delta, so a raise at 0.25 leaves the panel 0.375 of the height down; falling
            // uses 1 - Delta; with neither timer running, the panel is fully up.
            float yShift = MathHelper.Lerp(0.5f * Trunk.Inst.Height, 0, (raiseTimer.Running ? raiseTimer.Delta : fallTimer.Running ? 1 - fallTimer.Delta : 1));

            Vector2 topLine = Trunk.GetExactPosition(0.12f, 0.50f);
            float listSpace = 0.05f * Trunk.Inst.Height;

            for (int i = 0; i < CREDIT_LINES_ON_SCREEN; i++)
            {
                // Wraps around the text: curIndex 6 in the nine-row mainText gives rows 6, 7, 8,
                // 0, 1, 2, 3, 4 for i = 0 to 7.
                int textIndex = (curIndex + i) % (rollText.Length);
                // Each row starts a roll tick one listSpace low and slides up to its slot as Delta
                // nears 1. When the tick expires, the index advances and the next row takes that
                // slot, so the motion looks continuous. Row 0 fades out and row 7 fades in over
                // the same tick.
                Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.sfKremlin, rollText[textIndex], topLine + new Vector2(0, i * listSpace + listSpace * (1 - rollTimer.Delta) + yShift),


                    (i == (CREDIT_LINES_ON_SCREEN - 1) ? Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.White, rollTimer.Delta) : i != 0 ? Color.White : Color.Lerp(Color.White, new Color(1f, 1f, 1f, 0f), rollTimer.Delta)), 0, Vector2.Zero, 0.6f, SpriteEffects.None, 0);
                // Draws slashes in HUDFont at scale 1.85 over the recorded row, nudged 5 right and
                // 5 up, with the same scroll offset and fade as the row.
                if (textIndex == httpLine)
                {
                    Trunk.Inst.SpriteBatch.DrawString(Trunk.Inst.G.HUDFont,
                        "          //                                                   /", 
                        topLine + new Vector2(5, -5 + i * listSpace + listSpace * (1 - rollTimer.Delta) + yShift),
                    (i == (CREDIT_LINES_ON_SCREEN - 1) ? Color.Lerp(new Color(1f, 1f, 1f, 0f), Color.White, rollTimer.Delta) : i != 0 ? Color.White : Color.Lerp(Color.White, new Color(1f, 1f, 1f, 0f), rollTimer.Delta)), 0, Vector2.Zero, 1.85f, SpriteEffects.None, 0);
                }

            }
        }
    }
}

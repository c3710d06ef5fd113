/*
 * Shows the end-of-match screen. The constructor pauses the running MainGameComponent, measures
 * how long the match lasted and chooses the winner's text. Initialize builds the menu and the
 * screen layout, then starts three timers. flipTimer counts the shown battle length up from 00:00,
 * flipSoundTimer plays a digit-flip cue alongside it, and allowTimer keeps input shut until it
 * expires. After that, Update polls every player, and a confirm disposes the old game and moves to
 * a rematch, team select or the main menu.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;

namespace TowerVersus
{
    public class EndGameComponent : DrawableGameComponent
    {
        #region members and properties

        /// <summary>
        /// Chooses the win text, the background texture and every tint used in Draw.
        /// </summary>
        readonly bool creepsWon;
        readonly string strGameWinText;
        /// <summary>
        /// Scratch value that GetDisplayText overwrites on each call.
        /// </summary>
        string strSeconds;
        readonly MainGameComponent _mgc;
        /// <summary>
        /// Taken from the finished game and handed on to a rematch or team select, so the same
        /// player setup carries over.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<PlayerIndex,bool> playerTemplate;
        readonly float gameLength;
        readonly Timer flipTimer;
        readonly Timer flipSoundTimer;
        /// <summary>
        /// Stays false until allowTimer expires, and Update ignores all input until then.
        /// </summary>
        bool acceptInput;

        #region drawing

        /// <summary>
        /// Index 0 of these four parallel arrays is the heading line and index 1 is the LED
        /// count-up.
        /// </summary>
        Vector2[] textPosition;
        string[] displayText;
        Vector2[] textOrigin;
        float[] scale;
        Rectangle countUpTimerWindow;

        /// <summary>
        /// Index 0 is the left square and index 1 the right square; both show backgroundTex.
        /// </summary>
        Rectangle[] backgroundTexWindow;
        SpriteFont sfKremlin;
        SpriteFont LEDfont;
        Texture2D backgroundTex;

        /// <summary>
        /// Whole seconds, truncated, so 125.7 becomes 125.
        /// </summary>
        readonly int intGameLength;

        #endregion

        Menu endMenu;
        public Timer allowTimer { get; set; }

        #endregion

        #region constructor, initialization


        /// <summary>
        /// mgc must be the game that just ended, because it is paused here and disposed in Update.
        /// </summary>
        public EndGameComponent(Microsoft.Xna.Framework.Game game, MainGameComponent mgc, bool creepsWin)
            : base(game)
        {
            _mgc = mgc;
            
            creepsWon = creepsWin;
            
            //pause mgc
            mgc.Enabled = false;

            playerTemplate = mgc.Template;
            // Seconds since the game started, for example 400 minus 70 gives 330.
            gameLength = (float)mgc.CurGameTime.TotalGameTime.TotalSeconds - mgc.GameStartTime;
            // Only Normal mode is capped at 300 seconds, so the 330 in the example becomes 300,
            // while other modes keep their full length.
            if ((gameLength > 60f*5f)&&(mgc.GameMode==GameMode.Normal))
            {
                gameLength = 60f * 5f;
            }
            intGameLength = (int)gameLength;

            if (creepsWon)
                strGameWinText = "Swine win!";
            else
                strGameWinText = "Comrades win!";
            
            acceptInput = false;
            flipTimer = new Timer();
            flipTimer.Loop = false;
            // A 125-second game flips for 2750 ms; a game under one second gives a zero-length
            // flip.
            flipTimer.MillisecondsUntilExpire = 22f*intGameLength;//22 milliseconds per second of game time
            flipTimer.ExpiredEvent += flipTimer_ExpiredEvent;
            flipTimer.UpdateEvent += flipTimer_UpdateEvent;

            allowTimer = new Timer();
            allowTimer.Loop = false;
            // Input is ignored for the first 800 ms after Initialize starts this timer.
            allowTimer.MillisecondsUntilExpire = 800;
            allowTimer.ExpiredEvent += allowTimer_ExpiredEvent;

            flipSoundTimer = new Timer();
            flipSoundTimer.Loop = true;
            flipSoundTimer.MillisecondsUntilExpire = 150;
            flipSoundTimer.UpdateEvent += flipSoundTimer_UpdateEvent;
            
        }


        void allowTimer_ExpiredEvent(Timer timer)
        {
            acceptInput = true;
        }

        void flipSoundTimer_UpdateEvent(Timer timer)
        {
            // The cue plays each time this timer raises UpdateEvent, and the timer stops itself
            // once flipTimer's Delta passes 0.95.
            Trunk.Inst.G.SoundLibrary.PlayCue("DigitFlip");
            if (flipTimer.Delta > 0.95f)
            {
                timer.Stop();
            }
        }

        void flipTimer_UpdateEvent(Timer timer)
        {
            // Shows Delta times the game length, truncated, so the number climbs toward the final
            // value as Delta grows.
            displayText[1] = GetDisplayText((int)(timer.Delta * intGameLength));
        }

        /// <summary>
        /// Formats seconds as MM:SS. For 125, the seconds are 5, "05" keeps its last two
        /// characters, 120/60 gives 2, padded to "02", so the result is "02:05". Minutes past 99
        /// are not cut to two digits.
        /// </summary>
        public string GetDisplayText(int timeValue)
        {
            string seconds = ("0" + (timeValue % 60));
            strSeconds = ":" + seconds.Substring(seconds.Length - 2, 2);
            timeValue -= timeValue % 60;
            timeValue /= 60;
            string minutes = timeValue.ToString();
            if (minutes.Length == 1)
            {
                minutes = "0" + minutes;
            }
            return (minutes + strSeconds);
        }

        void flipTimer_ExpiredEvent(Timer timer)
        {
            // Writes the exact final length, so the display ends on it even if the last truncated
            // update fell short.
            displayText[1] = GetDisplayText(intGameLength);
        }


        public override void Initialize()
        {
            base.Initialize();

            // A test run records result 1 and requests exit, but the rest of Initialize still
            // runs.
            if (Trunk.Inst.G.TestGame)
            {
                Trunk.Inst.G.TestResult = 1;
                Trunk.Inst.G.Exit();
            }

            //drawn text
            sfKremlin = Trunk.Inst.G.sfKremlin;
            LEDfont = Trunk.Inst.Content.Load<SpriteFont>("LEDfontNumbers");

            //background texture
            if (creepsWon)
            {
                backgroundTex = Trunk.Inst.G.creepStar;
            }
            else
            {
                backgroundTex = Trunk.Inst.G.towerHammer;
            }
            
            //flavor text is text above countUpTimer
            
            endMenu = new Menu(4,
                               Trunk.Inst.G.sfKremlin, Trunk.Inst.G.WindowTex, Trunk.Inst.G.DirtyFilter, Trunk.Inst.G.SelectorTex, GraphicsDevice,
                               new Vector2(0.1f, 0.1f), new Vector2(0.8f, 0.8f));
            // Item 0 is only a heading, and Update acts on items 1 to 3 alone.
            endMenu.SetMenuItem(0, 0.03f, 1f, strGameWinText);
            endMenu.SetMenuItem(1, 0.29f, 0.8f, "REMATCH");
            endMenu.SetMenuItem(2, 0.34f, 0.8f, "TEAM SELECT");
            endMenu.SetMenuItem(3, 0.39f, 0.8f, "MAIN MENU");

            // Makes the selector's drawn height 5% of the screen width; at 1280 wide with a
            // 32-pixel selector, the scale is 2.
            endMenu.selectorScale.Y = (.05f * Trunk.Inst.Width) / endMenu.selector.Height;
            endMenu.FadeBackground = false;

            textPosition = new Vector2[2];
            textOrigin = new Vector2[2];
            displayText = new string[2];
            scale = new float[2];

            displayText[0] = "THE BATTLE LASTED FOR:";
            displayText[1] = "00:00";

            // Both coordinates are fractions of the screen width, including Y.
            textPosition[0] = new Vector2(Trunk.Inst.Width * .5f, Trunk.Inst.Width * .17f);
            textPosition[1] = new Vector2(Trunk.Inst.Width * .5f, Trunk.Inst.Width * .25f);

            scale[0] = .8f;
            scale[1] = 2f;
            
            //create window for right below countUpTimer
            Vector2 measureString = LEDfont.MeasureString(displayText[1]);
            countUpTimerWindow = new Rectangle((int)((Trunk.Inst.Width / 2f) - (measureString.X * scale[1] / 2f)),
                               (int)(textPosition[1].Y), (int)(measureString.X * scale[1] * 1.1f), (int)(measureString.Y * scale[1] * 1.1f));

            // Shifting by 5% of the enlarged size centres the margin. A text width of 100 gives a
            // box 110 wide, moved left by 5, so it spans from centre minus 55 to centre plus 55.
            countUpTimerWindow.X -= (int)(countUpTimerWindow.Width * .05f);
            countUpTimerWindow.Y -= (int)(countUpTimerWindow.Height * .05f);
            
            // An origin at half the width and at the top centres each line horizontally on its
            // position.
            textOrigin[0] = new Vector2(.5f * sfKremlin.MeasureString(displayText[0]).X, 0);
            textOrigin[1] = new Vector2(.5f * measureString.X, 0);

            // Each square is a third of the menu window's width (s). The right square spans from
            // the centre plus 0.5s to the centre plus 1.5s, and the left one is placed 2s further
            // left, mirroring it. Both are centred vertically on 60% of the screen height.
            float sqaureWidth = endMenu.windowBox.Width / 3f;
            backgroundTexWindow = new Rectangle[2];
            backgroundTexWindow[1] = new Rectangle((int)(.5f * Trunk.Inst.Width + sqaureWidth * .5f),
                                                   (int)(Trunk.Inst.Height * .6f - (sqaureWidth / 2f)), (int)sqaureWidth,
                                                   (int)sqaureWidth);
            backgroundTexWindow[0] = new Rectangle((backgroundTexWindow[1].X - (int)(sqaureWidth * 2f)),
                                                   backgroundTexWindow[1].Y, (int)sqaureWidth, (int)sqaureWidth);

            // The timers start only after displayText exists, because their handlers write into
            // displayText[1].
            flipTimer.Start();
            flipSoundTimer.Start();
            allowTimer.Start();
        }
        #endregion


        public override void Update(GameTime gameTime)
        {
            // The flags gather input from all players before anything acts on it.
            bool rematch = false, teamSelect = false, mainMenu = false, selectorUp = false, selectorDown = false;

            if (acceptInput)
            {
                foreach (InputPlayer p in InputState.Instance.Players.Values)
                {
                    if (p.PressedConfirm())
                    {
                        if (endMenu.selectedItem == 1) rematch = true;
                        if (endMenu.selectedItem == 2) teamSelect = true;
                        if (endMenu.selectedItem == 3) mainMenu = true;
                    }


                    if (p.PressedUp())
                        selectorUp = true;

                    if (p.PressedDown())
                        selectorDown = true;
                }
                
                #region process inputs

                // If several players confirm in one frame, the else-if order gives rematch
                // priority over team select, and team select priority over the main menu.
                if (rematch)
                {
                    // The mode is read before the old game is disposed.
                    GameMode mode = _mgc.GameMode;
                    Game.Components.Remove(_mgc);
                    _mgc.Exit();
                    _mgc.Dispose();

                    // The new game reuses the same template and mode and is registered on
                    // Trunk.Inst before the transition is added.
                    MainGameComponent main_game_component = new MainGameComponent((Shun)Game, playerTemplate, mode);
                    Trunk.Inst.MGC = main_game_component;

                    Game.Components.Add(new ComponentTransition(Game, this, main_game_component, .6f, .6f, false, true, false));
                }
                else if (teamSelect)
                {
                    Game.Components.Remove(_mgc);
                    _mgc.Exit();
                    _mgc.Dispose();

                    Trunk.Inst.G.LoadTeamSelect(playerTemplate, this);
                }
                else if (mainMenu)
                {
                    Game.Components.Remove(_mgc);
                    _mgc.Exit();
                    _mgc.Dispose();

                    Game.Components.Add(new ComponentTransition(Game, this, new MainMenuGameComponent(Game), .6f, .6f));
                }
                // Down and up can both apply in the same frame, with down applied first.
                if (selectorDown)
                {
                    endMenu.MoveMenuDown();
                }
                if (selectorUp)
                {
                    endMenu.MoveMenuUp();
                }

                #endregion
            }

          


            base.Update(gameTime);
        }


        public override void Draw(GameTime gameTime)
        {
            // The first batch, with non-premultiplied blending, draws the menu window, both
            // textures and the menu text.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied,
                                          SamplerState.AnisotropicClamp,
                                          null, null);
            
            // The window is half-transparent green when the swine win and half-transparent red
            // otherwise.
            endMenu.DrawWindow(gameTime, (creepsWon) ? new Color(0, 128, 0, 128) : new Color(180, 0, 0, 128));

            Trunk.Inst.SpriteBatch.Draw(backgroundTex, backgroundTexWindow[0], (creepsWon) ? Color.LightGreen : Color.Red);
            
            Trunk.Inst.SpriteBatch.Draw(backgroundTex, backgroundTexWindow[1], (creepsWon) ? Color.LightGreen : Color.Red);
            
            endMenu.DrawText(gameTime, Color.White);
            
            Trunk.Inst.SpriteBatch.End();


            // The second batch, with alpha blending, draws the timer box and both text lines, then
            // the menu filter last so that it lies over them.
            Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend,
                                          SamplerState.AnisotropicClamp,
                                          null, null);

            Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.WindowTex, countUpTimerWindow, new Color(50,50,50));
            Trunk.Inst.SpriteBatch.DrawString(sfKremlin, displayText[0], textPosition[0], Color.White, 0f, textOrigin[0], scale[0], SpriteEffects.None, 0f);
            Trunk.Inst.SpriteBatch.DrawString(LEDfont, displayText[1], textPosition[1], Color.White, 0f, textOrigin[1], scale[1], SpriteEffects.None, 0f);
            
            endMenu.DrawFilter(gameTime,Color.White);
            
            Trunk.Inst.SpriteBatch.End();

            base.Draw(gameTime);
        }
    }
}

/*
 * Drives the game's screens from start to finish by calling Game.Update through reflection in
 * fixed 50 ms steps, while a shared list of keys acts as the keyboard, and then checks which
 * screens are in Game.Components. The helpers build on each other: Frames moves the shared clock
 * on, and Press holds a key for one frame and lets it go for the next. OpenMenu clears whatever
 * was running and reopens the main menu, and StartMatch with StartLoadedMatch go through the
 * loading screen to a running MainGameComponent. Every test runs its body through host.Run. The
 * static clock, the key list and the state on Trunk.Inst all carry over from one test to the next,
 * which is why OpenMenu resets them first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace TowerVersus.Tests
{
    /// <summary>
    /// The screens as a player goes through them: Shun's own updates (input, timers, the screens in
    /// Game.Components) run frame by frame, and keys reach the game through MonoGame's keyboard, which
    /// InputPlayer reads for player one.
    /// </summary>
    [Collection(GraphicsHost.Collection)]
    public class ScreenTests
    {
        private readonly GraphicsHost host;
        /// <summary>
        /// Game.Update isn't public, so it is looked up once by reflection and then invoked on the
        /// running game for each simulated frame.
        /// </summary>
        private static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        /// <summary>
        /// The keys held right now. Press adds and removes entries here, and the game reads them as
        /// the keyboard state on its next update.
        /// </summary>
        private static readonly List<Keys> keys = new List<Keys>();
        /// <summary>
        /// Total game time so far. It is static, so the time in each GameTime keeps moving forward
        /// across tests as well as within them.
        /// </summary>
        private static TimeSpan clock;

        public ScreenTests(GraphicsHost host)
        {
            this.host = host;
            // Gives the shared key list to the keyboard through its non-public SetKeys, so that
            // the key list, not a real device, supplies what the game reads.
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { keys });
        }

        // Frames of Shun.Update for so long
        static void Frames(float seconds)
        {
            // Steps of 0.05 s until the requested time is covered. The small margin stops float
            // rounding from adding an extra step: 0.05f gives one frame and 1f gives twenty.
            for (float s = 0f; s < seconds - 0.0001f; s += 0.05f)
            {
                clock += TimeSpan.FromSeconds(0.05f);
                // Each frame passes the running total from the shared clock and a fixed elapsed
                // time of 50 ms.
                update.Invoke(Trunk.Inst.G, new object[] { new GameTime(clock, TimeSpan.FromSeconds(0.05f)) });
            }
        }

        // A key held for a frame, then let go
        static void Press(Keys key)
        {
            // The key is down for one update so the game sees it pressed.
            keys.Add(key);
            Frames(0.05f);
            // Letting it go for one frame puts a frame with the key up between this press and the
            // next one.
            keys.Remove(key);
            Frames(0.05f);
        }

        static T Screen<T>() where T : class
        {
            // Returns null when that screen isn't present. If two screens of the same type are
            // present, SingleOrDefault throws, so a duplicated screen also fails the test.
            return Trunk.Inst.G.Components.OfType<T>().SingleOrDefault();
        }

        // The main menu as the game opens it (logo, then the menu), with its list shown
        static MainMenuGameComponent OpenMenu()
        {
            // A match left over from an earlier test is exited before the screens are cleared
            // away.
            if (Trunk.Inst.MGC != null)
            {
                Trunk.Inst.MGC.Exit();
            }
            // ToList copies the screens first, because removing from Components while looping over
            // it directly would throw.
            foreach (IGameComponent screen in Trunk.Inst.G.Components.OfType<DrawableGameComponent>().ToList())
            {
                Trunk.Inst.G.Components.Remove(screen);
            }
            // Timers from earlier screens are dropped so none of them fire into the new menu, and
            // the key list is emptied so no key is still held.
            TimerManager.Instance.Destroy();
            keys.Clear();
            Trunk.Inst.G.LoadMainMenu();
            // 3.5 s of frames is enough for the game to move from its logo to the menu, which must
            // exist by then.
            Frames(3.5f);
            MainMenuGameComponent menu = Screen<MainMenuGameComponent>();
            Assert.NotNull(menu);
            // Enter on the opening menu brings up its list, and the extra second lets that finish
            // before the test goes on.
            Press(Keys.Enter);
            Frames(1f);
            return menu;
        }

        // The match's loader run to its end, as the loading screen waits for it
        static void WaitForLoad()
        {
            // Polls the loader's ready flag and calls WaitGraphics(10) between checks, without
            // moving the frame clock on.
            while (!Trunk.Inst.GameReadyStatus)
            {
                Trunk.Inst.WaitGraphics(10);
            }
        }

        // A match started from the menu as the game starts one: its loading screen, then Start. The
        // game's own updates run it, as /THREADDISABLE does, and player one is its tower player
        static MainGameComponent StartMatch()
        {
            // A human match, with input on and not a first run, so Start on the loading screen
            // goes straight to the match rather than to the controls. Thread drawing is switched
            // off here, and callers switch it back on in their finally blocks.
            Trunk.Inst.G.Human = true;
            Trunk.Inst.G.DisableInput = false;
            Trunk.Inst.G.FirstRun = false;
            Trunk.Inst.disableThreadDraw = true;
            // No team dictionary is passed, and the menu opened by OpenMenu is handed in as the
            // screen the match is loaded from.
            Trunk.Inst.G.LoadMainGame(null, OpenMenu(), GameMode.Normal);
            return StartLoadedMatch();
        }

        // Start on the loading screen once the match is loaded
        static MainGameComponent StartLoadedMatch()
        {
            WaitForLoad();
            Frames(1f);
            // After a second on the loading screen, Enter starts the match, and 2.5 s lets the
            // change of screen finish so that the match component is enabled.
            Press(Keys.Enter);
            Frames(2.5f);
            Assert.True(Trunk.Inst.MGC.Enabled, "the match runs");
            return Trunk.Inst.MGC;
        }

        // A frame of the match drawn: the draw is where it pauses and ends
        static void Draw(MainGameComponent mgc)
        {
            // Frames only runs Update, so a test that pauses or ends a match calls this once after
            // the input or damage that should cause it.
            mgc.Draw(new GameTime(clock, TimeSpan.FromSeconds(0.05f)));
        }

        [Fact]
        public void EndlessStaysLockedInTheTrialAndOpensItsTeamSelectOnceBought()
        {
            host.Run(() =>
            {
                OpenMenu();
                // Down then Space picks the menu's second entry. In the trial it must open
                // nothing: no team select, no change of screen, and the menu stays.
                Press(Keys.Down);
                Press(Keys.Space);
                Frames(1f);
                Assert.Null(Screen<TeamSelectComponent>());
                Assert.Null(Screen<ComponentTransition>());
                Assert.NotNull(Screen<MainMenuGameComponent>());

                // The purchase flag is cleared in finally, so later tests see the trial again even
                // if an assertion or a frame throws.
                Guide.SetPurchased(true);
                try
                {
                    Frames(0.05f);
                    Press(Keys.Space);
                    Frames(1f);
                }
                finally
                {
                    Guide.SetPurchased(false);
                }
                // Once bought, the same entry opens team select in Endless mode and removes the
                // menu.
                Assert.Equal(GameMode.Endless, Screen<TeamSelectComponent>().MainGameMode);
                Assert.Null(Screen<MainMenuGameComponent>());
                // host.Run takes a function that returns a value, so each test body ends by
                // returning 0.
                return 0;
            });
        }

        [Fact]
        public void CreditsRollWhileHighlightedAndTheirEndTurnsOnCrepesMode()
        {
            host.Run(() =>
            {
                // CrepesMode is game-wide state that an earlier test may have left on, so it is
                // cleared first.
                Trunk.Inst.G.CrepesMode = false;
                MainMenuGameComponent menu = OpenMenu();
                Assert.False(menu.creditRollTimer.Running);
                // Two Downs reach the third entry, and highlighting it starts the credit roll
                // timer.
                Press(Keys.Down);
                Press(Keys.Down);
                Assert.True(menu.creditRollTimer.Running);
                // 25 s is not enough for the roll to finish, so CrepesMode is still off.
                Frames(25f);
                Assert.False(Trunk.Inst.G.CrepesMode);

                // Moved off, they stop where they are
                Press(Keys.Up);
                Assert.False(menu.creditRollTimer.Running);
                // Thirty more seconds off the credits show the timer doesn't keep running in the
                // background.
                Frames(30f);
                Assert.False(Trunk.Inst.G.CrepesMode);

                Press(Keys.Down);
                // Back on the credits, these 25 s add to the earlier 25 s, which is enough to
                // reach the end of the roll and turn CrepesMode on.
                Frames(25f);
                Assert.True(Trunk.Inst.G.CrepesMode, "the credits rolled to their end");
                // Moves off the credits and clears CrepesMode again so later tests start without
                // it.
                Press(Keys.Up);
                Trunk.Inst.G.CrepesMode = false;
                return 0;
            });
        }

        [Fact]
        public void TeamSelectCancelsToTheMenuWithNobodyJoinedAndStartsALockedSideAgainstTheAI()
        {
            host.Run(() =>
            {
                OpenMenu();
                // Space on the first menu entry opens team select.
                Press(Keys.Space);
                Frames(1f);
                TeamSelectComponent select = Screen<TeamSelectComponent>();
                TeamSelectPlayer one = (TeamSelectPlayer)select.Players.Single(p => p.PlayerIndex == PlayerIndex.One);

                // B takes a joined player out; with nobody joined it goes back to the menu
                Press(Keys.Space);
                Assert.True(one.joined);
                Press(Keys.Escape);
                Assert.False(one.joined);
                Frames(1f);
                // Escape only took the joined player out, so the same team select component is
                // still showing.
                Assert.Same(select, Screen<TeamSelectComponent>());
                // A second Escape, with nobody joined, leaves team select for the menu.
                Press(Keys.Escape);
                Frames(1f);
                Assert.Null(Screen<TeamSelectComponent>());
                Assert.NotNull(Screen<MainMenuGameComponent>());

                // Reopening the menu list and choosing the first entry gives a fresh team select,
                // so the player is looked up again.
                Press(Keys.Enter);
                Frames(1f);
                Press(Keys.Space);
                Frames(1f);
                select = Screen<TeamSelectComponent>();
                one = (TeamSelectPlayer)select.Players.Single(p => p.PlayerIndex == PlayerIndex.One);
                // After joining, Right moves player one to the creeps side and Left brings them
                // back to the towers.
                Press(Keys.Space);
                Press(Keys.Right);
                Assert.True(one.creepTeam);
                Press(Keys.Left);
                Assert.False(one.creepTeam);
                // Enter before Space has locked the choice doesn't start loading.
                Press(Keys.Enter);
                Assert.False(select.loadingGame, "Start waits for the lock");
                // Space locks player one in, and after that Enter starts loading the match.
                Press(Keys.Space);
                Press(Keys.Enter);
                Assert.True(select.loadingGame);

                // Player one on the towers (false: not the creeps), the AI on the creeps
                MainGameComponent match = Trunk.Inst.MGC;
                // The template maps each joined player to whether they are on the creeps: player
                // one maps to false. The empty creeps side is filled by an AI player, so the match
                // has exactly these two players.
                Assert.Equal(new Dictionary<PlayerIndex, bool> { { PlayerIndex.One, false } }, match.Template);
                Assert.Collection(match.Players,
                    p =>
                    {
                        Assert.IsType<HumanTowerPlayer>(p);
                        Assert.Equal(PlayerIndex.One, p.PlayerIndex);
                    },
                    p => Assert.IsType<AICreepPlayer>(p));
                // A second later team select has given way to the loading screen, and the loader
                // is waited out so no loading carries into the next test.
                Frames(1f);
                Assert.Null(Screen<TeamSelectComponent>());
                Assert.NotNull(Screen<LoadMainGameComponent>());
                WaitForLoad();
                return 0;
            });
        }

        [Fact]
        public void TheFirstMatchLoadsIntoTheControlsALaterOneStraightInAndTheLoadingScreenBrowsesTheUnits()
        {
            host.Run(() =>
            {
                // The loading screen keeps the unit it shows in a private field, which is read by
                // reflection to follow the browsing.
                FieldInfo title = typeof(LoadMainGameComponent).GetField("title", BindingFlags.Instance | BindingFlags.NonPublic);
                // The creep names come first and the tower names after them. The modulo-8 checks
                // below assume eight names in all.
                List<string> units = Trunk.Inst.G.creepName.Concat(Trunk.Inst.G.towerName).ToList();
                Dictionary<PlayerIndex, bool> team = new Dictionary<PlayerIndex, bool> { { PlayerIndex.One, false } };
                // Matches started as team select's Start starts them, player one on the towers
                Trunk.Inst.G.FirstRun = true;
                Trunk.Inst.G.LoadMainGame(team, OpenMenu(), GameMode.Normal);
                MainGameComponent match = Trunk.Inst.MGC;
                WaitForLoad();
                Frames(1f);
                LoadMainGameComponent loading = Screen<LoadMainGameComponent>();

                // Right steps through the creeps, then the towers, round to the first; Left back again
                int shown = units.IndexOf((string)title.GetValue(loading));
                Assert.InRange(shown, 0, 7);
                // Eight presses of Right wrap round to the start. For example, starting on index
                // 6, they show 7, 0, 1 and so on back to 6.
                for (int i = 1; i <= 8; i++)
                {
                    Press(Keys.Right);
                    Assert.Equal(units[(shown + i) % 8], title.GetValue(loading));
                }
                // Adding 8 before the modulo keeps the index from going negative. Starting from 6,
                // the first Left gives (6 + 7) % 8 = 5.
                for (int i = 1; i <= 8; i++)
                {
                    Press(Keys.Left);
                    Assert.Equal(units[(shown + 8 - i) % 8], title.GetValue(loading));
                }

                // The first match shows the controls; X turns to the creeps', A goes on to the match
                Press(Keys.Enter);
                // On a first run, Enter changes screens towards the controls, not towards the
                // match.
                Assert.IsType<ControlComponent>(Screen<ComponentTransition>()?.dgcOut);
                Frames(1f);
                ControlComponent controls = Screen<ControlComponent>();
                // X switches the controls screen to the creeps' layout.
                Press(Keys.X);
                Assert.True(controls.ShowCreepControls);
                // Their captions (depth 0) are sorted in front of the button images (0.05)
                RenderTarget2D target = new RenderTarget2D(Trunk.Inst.GraphicsDevice, 64, 32);
                Trunk.Inst.GraphicsDevice.SetRenderTarget(target);
                Trunk.Inst.SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);
                new TextDisplayConfig(Trunk.Inst.G.sfKremlin, "MOVE", Vector2.Zero, TextAlignment.TopLeft, 0.5f, Color.White, 0f).Draw(Trunk.Inst.SpriteBatch);
                Trunk.Inst.SpriteBatch.Draw(Trunk.Inst.G.Pixel, target.Bounds, null, Color.Red, 0f, Vector2.Zero, SpriteEffects.None, 0.05f);
                Trunk.Inst.SpriteBatch.End();
                // Drawing goes back to the back buffer before the pixels are read from the target.
                Trunk.Inst.GraphicsDevice.SetRenderTarget(null);
                Color[] pixels = new Color[64 * 32];
                target.GetData(pixels);
                Assert.Contains(pixels, c => c.G > 200);
                // Space, which stands for A, leaves the controls and changes screens into the
                // prepared match.
                Press(Keys.Space);
                Assert.Same(match, Screen<ComponentTransition>()?.dgcOut);
                Frames(1f);
                Assert.True(match.Enabled);
                Assert.Null(Screen<ControlComponent>());

                // A later one goes straight in
                Trunk.Inst.G.LoadMainGame(team, OpenMenu(), GameMode.Normal);
                match = Trunk.Inst.MGC;
                WaitForLoad();
                Frames(1f);
                Press(Keys.Enter);
                Assert.Same(match, Screen<ComponentTransition>()?.dgcOut);
                Frames(1f);
                Assert.True(match.Enabled);

                // No match left running
                match.Exit();
                return 0;
            });
        }

        [Fact]
        public void EndScreenLeadsToARematchTheTeamSelectOrTheMainMenu()
        {
            host.Run(() =>
            {
                // The rocket falls: the creeps win, and the end screen follows
                Func<MainGameComponent, EndGameComponent> lose = mgc =>
                {
                    // Damage one more than the rocket's current health is enough to destroy it.
                    // The draw then ends the match, and 5 s lets the end screen appear.
                    mgc.MainTowers[0].TakeDamage(mgc.MainTowers[0].Health + 1f, null);
                    Draw(mgc);
                    Frames(5f);
                    return Screen<EndGameComponent>();
                };
                try
                {
                    MainGameComponent first = StartMatch();
                    Assert.NotNull(lose(first));

                    // REMATCH: a new match of the same players loads, player one still on the towers
                    Press(Keys.Space);
                    Frames(1f);
                    Assert.Null(Screen<EndGameComponent>());
                    Assert.DoesNotContain(first, Trunk.Inst.G.Components);
                    Assert.NotNull(Screen<LoadMainGameComponent>());
                    MainGameComponent second = StartLoadedMatch();
                    Assert.NotSame(first, second);
                    // In the rematch, player one is again a human on the towers.
                    Assert.IsType<HumanTowerPlayer>(second.Players.Find(p => p.PlayerIndex == PlayerIndex.One));

                    // TEAM SELECT, its players on their sides
                    Assert.NotNull(lose(second));
                    // Down then Space picks the second end-screen entry, TEAM SELECT.
                    Press(Keys.Down);
                    Press(Keys.Space);
                    Frames(1f);
                    TeamSelectComponent teams = Screen<TeamSelectComponent>();
                    // The rebuilt team select holds only player one, still on the towers side.
                    Assert.False(((TeamSelectPlayer)teams.Players.Single()).creepTeam);
                    Assert.DoesNotContain(second, Trunk.Inst.G.Components);

                    // MAIN MENU
                    MainGameComponent third = StartMatch();
                    Assert.NotNull(lose(third));
                    // From the second entry, Up reaches MAIN MENU.
                    Press(Keys.Up);
                    Press(Keys.Space);
                    Frames(1f);
                    Assert.NotNull(Screen<MainMenuGameComponent>());
                    Assert.Null(Screen<EndGameComponent>());
                    Assert.DoesNotContain(third, Trunk.Inst.G.Components);
                }
                finally
                {
                    // StartMatch turned thread drawing off, so it is turned back on whatever
                    // happened in the test.
                    Trunk.Inst.disableThreadDraw = false;
                }
                return 0;
            });
        }

        [Fact]
        public void PauseHoldsTheMatchShowsTheControlsAndConfirmsLeaving()
        {
            host.Run(() =>
            {
                try
                {
                    MainGameComponent mgc = StartMatch();
                    // The rocket's remaining time and the creeps' money are recorded so the test
                    // can show that paused time neither counts down nor pays the creeps.
                    MainTower rocket = mgc.MainTowers[0];
                    Player creeps = mgc.Players.Find(p => p is CreepPlayer);
                    float trickle = creeps.MoneyTrickle;

                    // Start pauses
                    Press(Keys.Enter);
                    Draw(mgc);
                    Frames(0.5f);
                    PauseComponent pause = Screen<PauseComponent>();
                    Assert.NotNull(pause);
                    float left = rocket.GetRemainingTime();

                    // CONTROLS, and back
                    Press(Keys.Down);
                    Press(Keys.Down);
                    Press(Keys.Space);
                    Assert.NotNull(Screen<ControlComponent>());
                    Assert.False(pause.Enabled);
                    Frames(1f);
                    // Space leaves the controls and enables the pause screen again.
                    Press(Keys.Space);
                    Frames(1f);
                    Assert.Null(Screen<ControlComponent>());
                    Assert.True(pause.Enabled);

                    // TEAM SELECT asks first, and NO stays paused
                    Press(Keys.Up);
                    Press(Keys.Space);
                    Assert.NotNull(Screen<ConfirmComponent>());
                    Assert.False(pause.Enabled);
                    Press(Keys.Down);
                    Press(Keys.Space);
                    Assert.Null(Screen<ConfirmComponent>());
                    Assert.True(pause.Enabled);
                    // 20 s of frames while paused must leave the countdown and the creeps' money
                    // exactly as they were.
                    Frames(20f);
                    Assert.Null(Screen<TeamSelectComponent>());
                    Assert.Equal(left, rocket.GetRemainingTime());
                    Assert.Equal(trickle, creeps.MoneyTrickle);

                    // RESUME: the countdown and the creeps' money timer run again
                    Press(Keys.Up);
                    Press(Keys.Space);
                    Assert.Null(Screen<PauseComponent>());
                    Frames(20f);
                    // 20 s is 2000 hundredths, and the check allows 100 of them to be lost to the
                    // frames spent resuming.
                    Assert.True(rocket.GetRemainingTime() < left - 1900f, "the countdown runs (in hundredths)");
                    Assert.True(creeps.MoneyTrickle > trickle, "the money timer ran out");

                    // TEAM SELECT, confirmed
                    Press(Keys.Enter);
                    Draw(mgc);
                    Frames(0.5f);
                    Press(Keys.Down);
                    Press(Keys.Space);
                    Press(Keys.Space);
                    Frames(1f);
                    Assert.NotNull(Screen<TeamSelectComponent>());
                    Assert.DoesNotContain(mgc, Trunk.Inst.G.Components);

                    // QUIT, confirmed
                    mgc = StartMatch();
                    Press(Keys.Enter);
                    Draw(mgc);
                    Frames(0.5f);
                    // On a new match's pause screen, Up from the first entry reaches QUIT, and its
                    // confirmation is accepted with Space.
                    Press(Keys.Up);
                    Press(Keys.Space);
                    Assert.NotNull(Screen<ConfirmComponent>());
                    Press(Keys.Space);
                    Frames(1f);
                    Assert.NotNull(Screen<MainMenuGameComponent>());
                    Assert.DoesNotContain(mgc, Trunk.Inst.G.Components);
                }
                finally
                {
                    Trunk.Inst.disableThreadDraw = false;
                }
                return 0;
            });
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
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
        private static readonly MethodInfo update = typeof(Game).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic);
        private static readonly List<Keys> keys = new List<Keys>();
        private static TimeSpan clock;

        public ScreenTests(GraphicsHost host)
        {
            this.host = host;
            typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { keys });
        }

        // Frames of Shun.Update for so long
        static void Frames(float seconds)
        {
            for (float s = 0f; s < seconds - 0.0001f; s += 0.05f)
            {
                clock += TimeSpan.FromSeconds(0.05f);
                update.Invoke(Trunk.Inst.G, new object[] { new GameTime(clock, TimeSpan.FromSeconds(0.05f)) });
            }
        }

        // A key held for a frame, then let go
        static void Press(Keys key)
        {
            keys.Add(key);
            Frames(0.05f);
            keys.Remove(key);
            Frames(0.05f);
        }

        static T Screen<T>() where T : class
        {
            return Trunk.Inst.G.Components.OfType<T>().SingleOrDefault();
        }

        // The main menu as the game opens it (logo, then the menu), with its list shown
        static MainMenuGameComponent OpenMenu()
        {
            if (Trunk.Inst.MGC != null)
            {
                Trunk.Inst.MGC.Exit();
            }
            foreach (IGameComponent screen in Trunk.Inst.G.Components.OfType<DrawableGameComponent>().ToList())
            {
                Trunk.Inst.G.Components.Remove(screen);
            }
            TimerManager.Instance.Destroy();
            keys.Clear();
            Trunk.Inst.G.LoadMainMenu();
            Frames(3.5f);
            MainMenuGameComponent menu = Screen<MainMenuGameComponent>();
            Assert.NotNull(menu);
            Press(Keys.Enter);
            Frames(1f);
            return menu;
        }

        [Fact]
        public void EndlessStaysLockedInTheTrialAndOpensItsTeamSelectOnceBought()
        {
            host.Run(() =>
            {
                OpenMenu();
                Press(Keys.Down);
                Press(Keys.Space);
                Frames(1f);
                Assert.Null(Screen<TeamSelectComponent>());
                Assert.Null(Screen<ComponentTransition>());
                Assert.NotNull(Screen<MainMenuGameComponent>());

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
                Assert.Equal(GameMode.Endless, Screen<TeamSelectComponent>().MainGameMode);
                Assert.Null(Screen<MainMenuGameComponent>());
                return 0;
            });
        }

        [Fact]
        public void CreditsRollWhileHighlightedAndTheirEndTurnsOnCrepesMode()
        {
            host.Run(() =>
            {
                Trunk.Inst.G.CrepesMode = false;
                MainMenuGameComponent menu = OpenMenu();
                Assert.False(menu.creditRollTimer.Running);
                Press(Keys.Down);
                Press(Keys.Down);
                Assert.True(menu.creditRollTimer.Running);
                Frames(25f);
                Assert.False(Trunk.Inst.G.CrepesMode);

                // Moved off, they stop where they are
                Press(Keys.Up);
                Assert.False(menu.creditRollTimer.Running);
                Frames(30f);
                Assert.False(Trunk.Inst.G.CrepesMode);

                Press(Keys.Down);
                Frames(25f);
                Assert.True(Trunk.Inst.G.CrepesMode, "the credits rolled to their end");
                Press(Keys.Up);
                Trunk.Inst.G.CrepesMode = false;
                return 0;
            });
        }
    }
}

using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

namespace TowerVersus.Tests
{
    /// <summary>
    /// The game started as a player starts it: its own process, on the display the tests run under
    /// (the README's test command gives them an Xvfb display; xdotool types and imagemagick looks).
    /// </summary>
    public class GameProcessTests
    {
        private static Process StartGame(string arguments)
        {
            // Four levels up from bin/<configuration>/net10.0 of the tests reach the folder
            // holding both projects. Parent.Name picks the game build of the same configuration.
            string dir = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory,
                "..", "..", "..", "..", "002_TowerVersus", "bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0"));
            ProcessStartInfo start = new ProcessStartInfo("dotnet", "TowerVersus.dll " + arguments);
            start.WorkingDirectory = dir;
            // OpenAL Soft's null backend lets the game open audio without a sound device.
            start.Environment["ALSOFT_DRIVERS"] = "null";
            return Process.Start(start);
        }

        private static string Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments);
            start.RedirectStandardOutput = true;
            using (Process p = Process.Start(start))
            {
                // Output is read to the end before waiting, so a full pipe cannot stall the child
                // process.
                string output = p.StandardOutput.ReadToEnd().Trim();
                p.WaitForExit();
                return output;
            }
        }

        //The colour of one pixel of the game's window, as "r,g,b"
        private static string PixelAt(string window, int x, int y)
        {
            // import captures the window as PNG on stdout. convert prints the pixel's channels
            // scaled from 0..1 to integers from 0 to 255.
            return Run("sh", "-c \"import -window " + window + " png:- | convert - -format '%[fx:int(255*p{" + x + "," + y + "}.r)],%[fx:int(255*p{" + x + "," + y + "}.g)],%[fx:int(255*p{" + x + "," + y + "}.b)]' info:\"");
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 250 ms, so seconds * 4 tries. With 0 seconds the condition is never
            // checked.
            for (int i = 0; i < seconds * 4; i++)
            {
                if (condition())
                    return true;
                Thread.Sleep(250);
            }
            return false;
        }

        [Fact]
        public void AutomaticBattleEndsWithItsResultAsExitCode()
        {
            using (Process game = StartGame("/TEST /CREEP=0 /TOWER=1"))
            {
                bool ended = game.WaitForExit(5 * 60 * 1000);
                // Killed so the game does not outlive a failed test.
                if (!ended)
                    game.Kill();
                Assert.True(ended, "the battle ends by itself");
                //TestResult: 1 when the towers fall or the creeps stall, -1 when every creep is dead
                Assert.Contains(game.ExitCode, new[] { 1, 255 });
            }
        }

        [Fact]
        public void StartShowsTheTitleAndStartOpensTheMenu()
        {
            using (Process game = StartGame(""))
            {
                try
                {
                    string window = null;
                    // xdotool prints one window id per line and nothing while no window is
                    // visible.
                    Assert.True(WaitFor(() => (window = Run("xdotool", "search --onlyvisible --pid " + game.Id)) != "", 30), "the game opens its window");
                    window = window.Split('\n')[0];
                    //title screen (placeholder UI/titleScreen), then the menu's window behind START
                    Assert.True(WaitFor(() => PixelAt(window, 10, 10) == "90,10,10", 60), "the title screen shows");
                    //held over a few frames: the game reads the keyboard once a frame
                    Run("xdotool", "keydown --window " + window + " Return sleep 0.2 keyup --window " + window + " Return");
                    // The pixel at (1000, 150) must leave the title screen's colour.
                    Assert.True(WaitFor(() => PixelAt(window, 1000, 150) != "90,10,10", 10), "Start opens the menu");
                }
                finally
                {
                    // In finally, so a failed assert never leaves the game running.
                    game.Kill();
                    game.WaitForExit();
                }
            }
        }
    }
}

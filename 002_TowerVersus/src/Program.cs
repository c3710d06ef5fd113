using System;

namespace TowerVersus
{
#if WINDOWS || XBOX
    public static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        public static int Main(string[] args)
        {
            int exitCode = -1;
            using (Shun g = new Shun())
            {
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = args[i].ToUpper();
                }
                foreach (string arg in args)
                {
                    if (arg.Equals("/TEST"))
                    {
                        g.TestGame = true;
                    }
                    else if (arg.Contains("/CREEP="))
                    {
                        g.TestCreepType = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/TOWER="))
                    {
                        g.TestTowerType = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/CREEPMONEY="))
                    {
                        g.TestBaseCreepMoney = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/TOWERMONEY="))
                    {
                        g.TestBaseTowerMoney = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/DISABLEINPUT"))
                    {
                        g.DisableInput = true;
                    }
                    else if (arg.Contains("/2D"))
                    {
                        g.Draw2D = true;
                    }
                    else if (arg.Contains("/INTRO"))
                    {
                        g.LoadIntro = true;
                    }
                    else if (arg.Contains("/AIWAR"))
                    {
                        g.AIWar = true;
                    }
                    else if (arg.Contains("/HUMAN"))
                    {
                        g.Human = true;
                    }
                    else if (arg.Contains("/TOWERDEFAULT="))
                    {
                        g.defaultTower = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/CREEPDEFAULT="))
                    {
                        g.defaultCreep = int.Parse(arg.Substring(arg.IndexOf("=") + 1));
                    }
                    else if (arg.Contains("/THREADDISABLE"))
                    {
                        Trunk.Inst.disableThreadDraw = true;
                    }
                    else if (arg.Contains("/LOFI"))
                    {
                        g.Lofi = true;
                    }
                    else if (arg.Contains("/TRIAL"))
                    {
                        Microsoft.Xna.Framework.GamerServices.Guide.SimulateTrialMode = true;
                    }
                    else if (arg.Contains("/ENDLESS"))
                    {
                        g.TestGameMode = GameMode.Endless;
                    }
                    else if (arg.Contains("/CLEANBROWSER"))
                    {
                        g.CleanBrowser = true;
                    }
                    else if (arg.Contains("/CREPES"))
                    {
                        g.CrepesMode = true;
                    }
                }
                g.Run();
                if (g.TestGame) exitCode = g.TestResult;
                g.Dispose();
            }
            return exitCode;
        }
    }
#endif
}

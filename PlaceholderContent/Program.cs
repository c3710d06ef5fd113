using System;
using System.IO;

namespace PlaceholderContent
{
    /// <summary>
    /// Writes the game's placeholder content into the folder given as the only argument (the build
    /// passes the game's output Content folder), then a stamp file that the build checks.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: PlaceholderContent <content folder>");
                return 2;
            }

            string folder = args[0];
            Directory.CreateDirectory(folder);
            Textures.WriteAll(folder);
            Fonts.WriteAll(folder);
            Effects.WriteAll(folder);
            Models.WriteAll(folder);
            Units.WriteAll(folder);
            Xact.WriteAll(folder);
            File.WriteAllText(Path.Combine(folder, "placeholder.stamp"), "written by PlaceholderContent\n");
            return 0;
        }
    }
}

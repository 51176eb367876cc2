using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using OpenTK;

[assembly: InternalsVisibleTo("Tests")]

namespace ARPGGame
{
    public static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            // As in the editor, relative paths (config, saves, error.txt) resolve from the
            // executable's folder, and the assets sit beside it.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            string assetPath = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "..", "assets")).FullName;

            // Disposing the toolkit ends OpenTK's input thread, which would keep the process alive.
            using (Toolkit.Init())
            using (ARPGGame game = new ARPGGame(assetPath, ParseArgs(args)))
                game.Run(60, 60);
        }

        /// <summary>
        /// Reads the arguments the editor's "Run game" passes: l "level file" [sp XxY] [m "mod"].
        /// Without a level there is nothing to start, and null is returned.
        /// </summary>
        public static StartParameters ParseArgs(string[] args)
        {
            StartParameters start = new StartParameters();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "l":
                        start.Level = args[i + 1];
                        break;
                    case "m":
                        start.Modficiation = args[i + 1];
                        break;
                    case "sp":
                        string[] xy = args[i + 1].Split('x');
                        start.SpawnPos = new Vector2(int.Parse(xy[0], CultureInfo.InvariantCulture), int.Parse(xy[1], CultureInfo.InvariantCulture));
                        break;
                }
            }
            return start.Level == null ? null : start;
        }
    }
}

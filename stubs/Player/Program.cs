// Stand-in of the Unity player, the host of the game: loads the first scene through the project's
// start, runs frames and reads commands, one a line, from standard input or a file.
// Usage: dotnet run --project stubs/Player [--data DIR] [commands file]
using System;
using System.IO;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = "PlayerData";
            TextReader input = Console.In;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else input = new StreamReader(args[i]);
            }

            var player = new PlayerHost(Path.GetFullPath(data));
            player.Start();
            string line;
            while (!player.HasQuit && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
                Console.WriteLine("> " + line.Trim());
                try
                {
                    player.Execute(line);
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine("! " + e.Message);
                }
            }

            player.Quit();
            return 0;
        }
    }
}

// The start: loads the scene and runs the game, fed by the player's input lines (standard input, or the file given).
using System;
using System.IO;

namespace Wunderdoktor.Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            TextReader input = args.Length > 0 ? new StreamReader(args[0]) : Console.In;
            Player.Start();
            string line;
            while ((line = input.ReadLine()) != null)
                if (!Player.Execute(line)) return 1;
            return 0;
        }
    }
}

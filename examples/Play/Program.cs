using System;
using System.Globalization;
using System.IO;

namespace Play
{
    /// <summary>
    /// Starts the game and reads commands from standard input, one a line:
    /// click NAME, slide NAME VALUE, touch X Y, wait SECONDS, show, pause, resume, quit.
    /// Options: --data DIR (the saved data), --seed N (the stand-in's Random), --scene NAME (that
    /// scene alone, in place of the boot scene).
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DragonPop");
            int seed = 0;
            string scene = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--data": data = args[i + 1]; break;
                    case "--seed": seed = int.Parse(args[i + 1]); break;
                    case "--scene": scene = args[i + 1]; break;
                    default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
                }
            }
            Directory.CreateDirectory(data);

            var game = new Game(data, seed, scene);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }

                bool done = true;
                switch (words[0] + "/" + words.Length)
                {
                    case "click/2": done = game.Click(words[1]); break;
                    case "slide/3": done = game.Slide(words[1], Number(words[2])); break;
                    case "touch/3": game.Touch(Number(words[1]), Number(words[2])); break;
                    case "wait/2": game.Run(Number(words[1])); break;
                    case "show/1": game.Show().ForEach(Console.WriteLine); break;
                    case "pause/1": game.Pause(); break;
                    case "resume/1": game.Resume(); break;
                    case "quit/1": game.Quit(); return 0;
                    default: Console.WriteLine("commands: click NAME, slide NAME VALUE, touch X Y, wait SECONDS, show, pause, resume, quit"); break;
                }
                if (!done)
                {
                    Console.WriteLine("no active " + words[1]);
                }
            }
            game.Quit();
            return 0;
        }

        static float Number(string text)
        {
            return float.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}

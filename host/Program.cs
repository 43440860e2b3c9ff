// The short example that does Unity's part: builds the main scene, runs frames, takes one typed
// command a line on stdin and prints the screen after each.
// Usage: Host [--data DIR] [--deeplink URL]
using System;
using UnityEngine.StandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dataPath = System.IO.Path.Combine(Environment.CurrentDirectory, "data");
            string deepLink = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--data") dataPath = args[i + 1];
                else if (args[i] == "--deeplink") deepLink = args[i + 1];
            }

            MainScene.Build(dataPath, deepLink);
            MainScene.Settle();
            Console.Write(MainScene.Screen());

            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit")
                    break;
                if (line.Trim().Length == 0)
                    continue;
                Console.WriteLine("> " + line);
                try
                {
                    MainScene.Execute(line);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + (ex.InnerException ?? ex).Message);
                }
                Console.Write(MainScene.Screen());
            }
            Engine.Quit();
            return 0;
        }
    }
}

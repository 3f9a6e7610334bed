// The host's part: the console program that plays Unity's part. It boots the game into the
// launch scene (first argument, MainMenu by default), then runs one frame for each line of
// standard input, that line naming the key pressed in it, until Application.Quit or the end of input.
using System;
using System.IO;
using Infrastructure.Configs;
using UnityEngine;

namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var config = ScriptableObject.CreateInstance<GameConfig>();
            var dataPath = Path.Combine(AppContext.BaseDirectory, "PersistentData");
            Directory.CreateDirectory(dataPath);
            GameHost.Boot(args.Length > 0 ? args[0] : config.MainMenuScene, dataPath, null, config);

            string line;
            while (!Engine.QuitRequested && (line = Console.ReadLine()) != null)
            {
                var key = line.Trim();
                if (key.Length > 0 && !GameHost.Press(key)) Console.WriteLine($"Нет такой клавиши: {key}");
                Engine.Frame(GameHost.FrameSeconds);
            }

            Engine.Shutdown();
            return 0;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using Infrastructure.Configs;
using Player;
using UnityEngine;
using Xunit;
using Zenject;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests.Game
{
    /// <summary>
    /// The game booted as the Player boots it, in a save folder of its own. Scene objects a test
    /// needs are added while their scene is built, so the scene's context injects them first.
    /// </summary>
    internal sealed class TestGame : IDisposable
    {
        private readonly Dictionary<string, Action> _scenes = new Dictionary<string, Action>();

        public TestGame(string dataPath = null)
        {
            DataPath = dataPath ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataPath);
            Config = ScriptableObject.CreateInstance<GameConfig>();
        }

        public string DataPath { get; }
        public GameConfig Config { get; }

        /// <summary>What the named scene holds besides its context.</summary>
        public TestGame Scene(string name, Action build)
        {
            _scenes[name] = build;
            return this;
        }

        public TestGame Boot(string launchScene)
        {
            GameHost.Boot(Config, launchScene, DataPath, name =>
            {
                if (_scenes.TryGetValue(name, out var build)) build();
            });
            return this;
        }

        public T Resolve<T>() => ProjectContext.Instance.Container.Resolve<T>();

        public void Frames(int count = 1, float seconds = GameHost.FrameSeconds)
        {
            for (var i = 0; i < count; i++) Engine.Frame(seconds);
        }

        public void Press(string key)
        {
            GameHost.Press(key);
            Frames();
        }

        public void Dispose() => Engine.Shutdown();
    }
}

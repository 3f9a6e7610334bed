using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
            _scenes[name] = _scenes.TryGetValue(name, out var before) ? before + build : build;
            return this;
        }

        /// <summary>Config assets the installer holds besides the GameConfig.</summary>
        public List<ScriptableObject> Configs { get; } = new List<ScriptableObject>();

        public T Asset<T>() where T : ScriptableObject
        {
            var asset = Configs.OfType<T>().FirstOrDefault();
            if (asset == null) Configs.Add(asset = ScriptableObject.CreateInstance<T>());
            return asset;
        }

        public TestGame Boot(string launchScene)
        {
            Configs.Add(Config);
            GameHost.Boot(launchScene, DataPath, name =>
            {
                if (_scenes.TryGetValue(name, out var build)) build();
            }, Configs.ToArray());
            return this;
        }

        public T Resolve<T>() => ProjectContext.Instance.Container.Resolve<T>();

        public void Frames(int count = 1, float seconds = GameHost.FrameSeconds)
        {
            for (var i = 0; i < count; i++) Engine.Frame(seconds);
        }

        /// <summary>Runs frames until <paramref name="done"/> holds, at most <paramref name="limit"/>; false if it never did.</summary>
        public bool FramesUntil(Func<bool> done, int limit = 3600)
        {
            for (var i = 0; i < limit && !done(); i++) Frames();
            return done();
        }

        public void Press(string key)
        {
            GameHost.Press(key);
            Frames();
        }

        public void Dispose() => Engine.Shutdown();
    }
}

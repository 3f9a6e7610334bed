/*
 * Builds a test AudioConfig with one clip per sound, music and ambience enum value. Each clip is
 * named after its value, so tests can tell playing sources apart by clip name and read back what
 * the AudioRunner's sources played.
 */
using System;
using System.Linq;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tests.Game
{
    /// <summary>An AudioConfig with a clip named after each sound, music and ambience, and what the sources last got.</summary>
    internal static class Sounds
    {
        public static AudioConfig Config()
        {
            var config = ScriptableObject.CreateInstance<AudioConfig>();
            // Each sound has a single clip named exactly after its Sfx value, which is what
            // LastSfx returns.
            config.Sounds = Enum.GetValues(typeof(Sfx)).Cast<Sfx>()
                .Select(id => new AudioConfig.SfxEntry { Id = id, Clips = new[] { Clip(id.ToString()) } }).ToList();
            // Music and ambience clips carry the Music. and Ambience. prefixes that the
            // presentation tests filter on.
            config.Musics = Enum.GetValues(typeof(Music)).Cast<Music>()
                .Select(id => new AudioConfig.MusicEntry { Id = id, Clip = Clip("Music." + id) }).ToList();
            config.Ambiences = Enum.GetValues(typeof(Ambience)).Cast<Ambience>()
                .Select(id => new AudioConfig.AmbienceEntry { Id = id, Clip = Clip("Ambience." + id) }).ToList();
            // The tests wait 40 frames after a change to cover these half-second fades.
            config.MusicFadeSeconds = 0.5f;
            config.AmbienceFadeSeconds = 0.5f;
            return config;
        }

        private static AudioClip Clip(string name) => new AudioClip { name = name };

        public static AudioSource[] Sources => Object.FindAnyObjectByType<AudioRunner>().GetComponents<AudioSource>();

        /// <summary>The last one-shot effect, or null; reading it clears it.</summary>
        public static string LastSfx()
        {
            // Takes the first source with a recorded one-shot and clears it, so the next read
            // reports only later effects, or null.
            var source = Sources.FirstOrDefault(s => s.lastOneShot != null);
            var name = source?.lastOneShot.name;
            if (source != null) source.lastOneShot = null;
            return name;
        }
    }
}

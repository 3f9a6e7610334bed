/*
 * A ScriptableObject listing the comic sequences, keyed by ComicId, and the prefab of the screen
 * that plays them. Each Comic holds its frames either as sprites or as UI prefabs, plus optional
 * per-frame voice clips and fade and auto-advance timing. Find returns the first comic with the
 * requested id, or null if there is none.
 */
using System;
using System.Collections.Generic;
using Gameplay.UI;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>Комиксы и катсцены: вступление и концовка.</summary>
    [CreateAssetMenu(fileName = "ComicConfig", menuName = "Configs/Comic")]
    public class ComicConfig : ScriptableObject
    {
        [Serializable]
        public class Comic
        {
            public ComicId Id;

            [Tooltip("Кадры-картинки по порядку: прозрачные PNG размером со страницу, кадр уже на своём месте")]
            public List<Sprite> FrameSprites = new List<Sprite>();

            [Tooltip("Или кадры-префабы (UI), если нужен живой текст или анимация. Используются, если спрайтов нет")]
            public List<GameObject> Frames = new List<GameObject>();

            [Tooltip("Озвучка кадров в том же порядке, что и кадры (пустой слот — кадр без голоса)")]
            public List<AudioClip> Voices = new List<AudioClip>();

            [Tooltip("Прошлые кадры остаются на странице (комикс). Выключи, если кадры сменяют друг друга")]
            public bool KeepPreviousFrames = true;

            [Tooltip("Сколько секунд кадр проявляется")]
            [Min(0)]
            public float FadeSeconds = 0.6f;

            [Tooltip("Через сколько секунд сам появляется следующий кадр. 0 — только по клику. Клик всегда листает сразу")]
            [Min(0)]
            public float SecondsPerFrame;

            /// <summary>
            /// Null slots do not count. A comic whose lists contain only empty slots reports that
            /// it has no frames.
            /// </summary>
            public bool HasFrames => FrameSprites.Exists(s => s != null) || Frames.Exists(f => f != null);

            /// <summary>
            /// The sprite list wins whenever it has any slots, even empty ones. Example: 3 sprite
            /// slots and 5 prefabs give a count of 3.
            /// </summary>
            public int Count => FrameSprites.Count > 0 ? FrameSprites.Count : Frames.Count;

            public AudioClip VoiceAt(int index)
            {
                // An index outside the list returns null, just like an empty slot. This is why
                // Voices may be shorter than the frame list.
                return index < 0 || index >= Voices.Count ? null : Voices[index];
            }
        }

        [Tooltip("Префаб экрана комикса: Canvas + ComicPlayer")]
        public ComicPlayer ViewPrefab;

        /// <summary>
        /// A new asset starts with empty Intro and Ending entries, so both ids can be found before
        /// any frames are assigned.
        /// </summary>
        public List<Comic> Comics = new List<Comic>
        {
            new Comic { Id = ComicId.Intro },
            new Comic { Id = ComicId.Ending }
        };

        public Comic Find(ComicId id) => Comics.Find(c => c.Id == id);
    }
}

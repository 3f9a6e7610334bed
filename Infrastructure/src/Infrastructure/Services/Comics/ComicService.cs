/*
 * Plays a comic from the config in a window spawned from a prefab, muting the narrator while it
 * runs and unmuting it afterwards. Play checks IsPlaying, so a second call while a comic is
 * showing is ignored. When the window reports it has finished, control passes to the screen fader,
 * and removing the window, clearing IsPlaying, unmuting and the caller's callback all run while
 * the screen is dark.
 */
using System;
using Gameplay.UI;
using Infrastructure.Configs;
using Infrastructure.Services.Fade;
using Infrastructure.Services.Narrator;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Comics
{
    /// <summary>Показ комиксов из <see cref="ComicConfig"/>: пока комикс идёт, рассказчик (<see cref="INarrator"/>)
    /// заглушён; по окончании окно <see cref="ComicPlayer"/> убирается через затемнение.</summary>
    public class ComicService : IComicService
    {
        private readonly ComicConfig _config;
        private readonly INarrator _narrator;
        private readonly DiContainer _container;
        private readonly IScreenFader _fader;

        public ComicService(ComicConfig config, INarrator narrator, DiContainer container, IScreenFader fader)
        {
            _fader = fader;
            _config = config;
            _narrator = narrator;
            _container = container;
        }

        public bool IsPlaying { get; private set; }

        public bool Has(ComicId id)
        {
            ComicConfig.Comic comic = _config.Find(id);
            // A missing view prefab, a missing comic entry or a comic with no frames all count as
            // absent; Play then calls the callback at once without muting or spawning anything.
            return _config.ViewPrefab != null && comic != null && comic.HasFrames;
        }

        public void Play(ComicId id, Action onFinished)
        {
            if (IsPlaying)
                return; // второй вызов не открывает второе окно
            if (!Has(id)) { onFinished?.Invoke(); return; } // кадров нет — сразу дальше

            IsPlaying = true;
            _narrator.Mute(this);

            ComicPlayer view = _container.InstantiatePrefabForComponent<ComicPlayer>(_config.ViewPrefab);
            view.name = string.Format("[Comic {0}]", id);
            // The window survives a scene load that happens while it plays; it is destroyed
            // explicitly in the fade callback instead.
            UnityEngine.Object.DontDestroyOnLoad(view.gameObject);
            view.Play(_config.Find(id), () =>
            {
                // Окно убирается в темноте
                _fader.Transition(() =>
                {
                    // The check covers a window destroyed elsewhere before the screen goes dark,
                    // since Unity's null comparison reports destroyed objects as null; the flag,
                    // the narrator and the callback are handled either way.
                    if (view != null) UnityEngine.Object.Destroy(view.gameObject);
                    IsPlaying = false;
                    _narrator.Unmute(this);
                    onFinished?.Invoke();
                });
            });
        }
    }
}

/*
 * Fades the screen to black and back using a view spawned from GameConfig in Initialize; with no
 * prefab every step completes immediately. Transition wraps FadeOut and FadeIn around a callback
 * that runs at full dark, and counts fade-out requests so a callback that starts its own fade
 * leaves the fade-in to that caller. IsBusy is raised by FadeOut and cleared only when FadeIn
 * completes.
 */
using System;
using Gameplay.UI;
using Infrastructure.Configs;
using UnityEngine;
using Zenject;

namespace Infrastructure.Services.Fade
{
    /// <summary>Затемнение экрана при переходах. Без назначенного префаба переходы мгновенные.</summary>
    public class ScreenFader : IScreenFader, IInitializable
    {
        private readonly DiContainer _container;
        private readonly GameConfig _config;

        private ScreenFaderView _view;
        private bool _busy;
        private int _fadeOutRequests; // см. Transition

        public ScreenFader(DiContainer container, GameConfig config)
        {
            _container = container;
            _config = config;
        }

        public bool IsBusy => _busy;

        public void Initialize()
        {
            if (_config.FaderPrefab == null)
            {
                Debug.LogWarning("ScreenFader: в GameConfig не назначен Fader Prefab — переходы будут без затемнения.");
                return;
            }

            _view = _container.InstantiatePrefabForComponent<ScreenFaderView>(_config.FaderPrefab);
            _view.name = "[ScreenFader]";
            if (_view.transform.parent == null) UnityEngine.Object.DontDestroyOnLoad(_view.gameObject);
        }

        public void Transition(Action atDark)
        {
            FadeOut(() =>
            {
                // Example: the counter is 3 before atDark runs; if atDark calls FadeOut it becomes
                // 4, the values differ, and this Transition skips FadeIn, leaving the screen dark
                // for the nested caller.
                int requests = _fadeOutRequests;
                atDark?.Invoke();
                // Если atDark начал новое затемнение, снимать его будет тот, кто начал
                if (_fadeOutRequests == requests)
                    FadeIn();
            });
        }

        public void FadeOut(Action onDark)
        {
            _fadeOutRequests++;
            _busy = true;
            if (_view == null) { onDark?.Invoke(); return; } // без вьюхи переход моментальный
            _view.FadeOut(onDark);
        }

        public void FadeIn()
        {
            // Without a view, FadeIn only clears the busy flag, matching the instant path in
            // FadeOut.
            if (_view == null) { _busy = false; return; }
            _view.FadeIn(() => _busy = false);
        }
    }
}

/*
 * Switches scenes behind a screen fade: fade out, load asynchronously, then run the callback and
 * fade back in. A request for the scene that is already active skips the fade and calls the
 * callback right away, unless forceReload is set. The _isLoading flag is set before the fade and
 * cleared in the load's completed handler, so any request made during a transition is dropped.
 */
using System;
using Infrastructure.Services.Fade;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Infrastructure.Services.SceneLoading
{
    /// <summary>
    /// Стандартный переход: затемнение → асинхронная загрузка → проявление.
    /// </summary>
    public class SceneLoader : ISceneLoader
    {
        private readonly IScreenFader _fader;
        private bool _isLoading;

        public SceneLoader(IScreenFader fader)
        {
            _fader = fader;
        }

        public void Load(string sceneName, Action onLoaded = null, bool forceReload = false)
        {
            if (!forceReload)
            {
                if (SceneManager.GetActiveScene().name == sceneName)
                {
                    onLoaded?.Invoke();
                    return;
                }
            }

            if (_isLoading)
            {
                Debug.LogWarning($"SceneLoader: уже идёт загрузка, запрос на '{sceneName}' пропущен.");
                return;
            }

            // Unknown scenes are rejected before the flag is set, so a bad name cannot leave the
            // loader stuck in loading.
            if (!Application.CanStreamedLevelBeLoaded(sceneName))
            {
                Debug.LogError($"SceneLoader: сцена '{sceneName}' не найдена. Добавь её в Build Settings.");
                return;
            }

            _isLoading = true;

            _fader.FadeOut(() =>
            {
                SceneManager
                    .LoadSceneAsync(sceneName)
                    .completed += _ =>
                    {
                        _isLoading = false;
                        onLoaded?.Invoke();
                        _fader.FadeIn();
                    };
            });
        }
    }
}

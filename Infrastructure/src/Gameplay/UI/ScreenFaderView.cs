/*
 * Fades a full-screen CanvasGroup with one coroutine at a time: FadeOut darkens to alpha 1 and
 * then calls back, and FadeIn holds a fully dark screen and then clears it. A new call stops the
 * running fade, whose callback then never runs.
 */
using System.Collections;
using UnityEngine;

namespace Gameplay.UI
{
    /// <summary>
    /// Полноэкранная затемнялка между комнатами: затемнить, подержать тёмным, просветлить.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public class ScreenFaderView : MonoBehaviour
    {
        [Tooltip("Сколько секунд экран темнеет")]
        [SerializeField, Min(0f)] private float fadeOutSeconds = 0.5f;
        [Tooltip("Сколько секунд экран остаётся полностью тёмным перед тем, как светлеть")]
        [SerializeField, Min(0f)] private float holdDarkSeconds = 0.5f;
        [Tooltip("Сколько секунд экран светлеет")]
        [SerializeField, Min(0f)] private float fadeInSeconds = 0.5f;

        private CanvasGroup _group;
        private Coroutine _running;

        public bool IsFading => _running != null;

        private void Awake()
        {
            _group = GetComponent<CanvasGroup>();
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
        }

        /// <summary>Затемнить и вызвать колбэк, когда экран полностью черный.</summary>
        public void FadeOut(System.Action onDark) => Run(Fade(1f, fadeOutSeconds, onDark));

        /// <summary>Если экран черный — подержать его заданное время, затем просветлить.</summary>
        public void FadeIn(System.Action onDone = null) => Run(HoldThenFadeIn(onDone));

        private IEnumerator HoldThenFadeIn(System.Action onDone)
        {
            // The hold applies only if the screen is fully dark; after a fade-out stopped at 0.7,
            // FadeIn clears straight from 0.7.
            if (_group.alpha >= 1f && holdDarkSeconds > 0f)
                yield return new WaitForSecondsRealtime(holdDarkSeconds);
            yield return Fade(0f, fadeInSeconds, onDone);
        }

        private void Run(IEnumerator routine)
        {
            if (_running != null)
                StopCoroutine(_running);
            _running = StartCoroutine(routine);
        }

        private IEnumerator Fade(float target, float seconds, System.Action onDone)
        {
            // Input is blocked for the whole fade to dark; when clearing, blocking ends once alpha
            // drops to 0.5 or below.
            _group.blocksRaycasts = true;
            float start = _group.alpha;
            // Unscaled time keeps fades running with timeScale at 0; zero seconds skips the loop
            // and alpha jumps straight to the target.
            for (float t = 0f; t < seconds; t += Time.unscaledDeltaTime)
            {
                _group.alpha = Mathf.Lerp(start, target, t / seconds);
                // Пока экран светлеет, клики блокируются, только пока он ещё наполовину тёмный.
                if (target < 0.5f)
                    _group.blocksRaycasts = _group.alpha > 0.5f;
                yield return null;
            }
            _group.alpha = target;
            _group.blocksRaycasts = target > 0.5f;
            // Cleared before the callback, so a fade started from the callback keeps its handle
            // and IsFading stays true.
            _running = null;
            onDone?.Invoke();
        }
    }
}

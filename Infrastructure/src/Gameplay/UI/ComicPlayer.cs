using System;
using System.Collections;
using System.Collections.Generic;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.UI
{
    /// <summary>
    /// Проигрыватель комикса (пролог, концовка): кадры появляются по очереди с
    /// плавным проявлением. Клик, пробел или Enter сначала доигрывают проявление
    /// текущего кадра, затем показывают следующий; Esc или «Пропустить»
    /// завершают комикс. Если в конфиге задано время на кадр, кадры листаются
    /// сами, но не раньше, чем закончится озвучка кадра.
    /// </summary>
    public class ComicPlayer : MonoBehaviour, IPointerClickHandler
    {
        [Tooltip("Куда ставить кадры (страница). Если пусто — сам объект")]
        [SerializeField] private RectTransform framesRoot;
        [Tooltip("Кнопка «Пропустить» (необязательно)")]
        [SerializeField] private Button skipButton;
        [Tooltip("Подсказка «Нажми, чтобы продолжить» — мигает, когда ждём клика (необязательно)")]
        [SerializeField] private TMP_Text continueHint;

        private ComicConfig.Comic _comic;
        private Action _onFinished;
        private CanvasGroup _group;
        private int _next;
        private float _timer;
        private bool _closing;
        private Coroutine _fade;
        private readonly List<CanvasGroup> _shown = new();
        private IAudioService _audio;

        /// <summary>Длительность показа текущего кадра: не меньше секунд из
        /// конфига, а когда у кадра есть голос — не меньше его реплики.</summary>
        private float _frameSeconds;

        [Inject]
        public void Construct(IAudioService audio)
        {
            _audio = audio;
        }

        public void Play(ComicConfig.Comic comic, Action onFinished)
        {
            _comic = comic;
            _onFinished = onFinished;
            if (!TryGetComponent(out _group))
                _group = gameObject.AddComponent<CanvasGroup>();
            _group.alpha = 1f;
            // Close compares framesRoot with this transform to decide whether to fade a separate
            // page.
            if (framesRoot == null) framesRoot = (RectTransform)transform;
            if (skipButton != null) skipButton.onClick.AddListener(Finish);

            ShowNext();
        }

        private void Update()
        {
            // Idle until Play and after Finish.
            if (_comic == null || _closing) return;

            Keyboard keyboard = Keyboard.current;
            if (keyboard != null)
            {
                // Esc is checked first and returns, so Esc and Space in the same frame only
                // finish.
                if (keyboard.escapeKey.wasPressedThisFrame)
                {
                    Finish();
                    return;
                }
                if (keyboard.spaceKey.wasPressedThisFrame ||
                    keyboard.enterKey.wasPressedThisFrame ||
                    keyboard.numpadEnterKey.wasPressedThisFrame) Advance();
            }

            // Автолистание: кадр сменяется, когда истекло его время.
            if (_comic.SecondsPerFrame > 0f && _fade == null)
            {
                _timer += Time.unscaledDeltaTime;
                if (_timer >= _frameSeconds) Advance();
            }

            // Мигающая подсказка «нажми, чтобы продолжить» — видна, пока кадр не проявляется.
            if (continueHint != null)
            {
                continueHint.gameObject.SetActive(_fade == null);
                // Alpha swings between 0.1 and 1.0 with a period of about 2.1 s.
                continueHint.alpha = 0.55f + 0.45f * Mathf.Sin(Time.unscaledTime * 3f);
            }
        }

        /// <summary>Клик по кадру — то же, что пробел: продолжить.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            Advance();
        }

        /// <summary>
        /// Клик/пробел. Если кадр ещё проявляется — сразу показать его целиком,
        /// иначе — следующий кадр или конец комикса.
        /// </summary>
        private void Advance()
        {
            if (_closing) return;
            // The first press completes the fade and the second moves on.
            if (_fade != null)
            {
                StopCoroutine(_fade);
                _fade = null;
                // The last entry in _shown is always the frame that is fading.
                if (_shown.Count > 0) _shown[_shown.Count - 1].alpha = 1f;
                return;
            }

            if (_next >= _comic.Count)
            {
                Finish();
                return;
            }
            ShowNext();
        }

        /// <summary>Показывает следующий непустой кадр; пустые пропускает.</summary>
        private void ShowNext()
        {
            _timer = 0f;
            while (_next < _comic.Count && IsEmpty(_next)) _next++;
            if (_next >= _comic.Count)   // непустых кадров больше нет — конец
            {
                Finish();
                return;
            }

            // Без KeepPreviousFrames прежние кадры убираются.
            if (!_comic.KeepPreviousFrames)
            {
                // Destroyed entries stay in _shown. Unity's null check skips them on later frames.
                foreach (CanvasGroup old in _shown)
                    if (old != null) Destroy(old.gameObject);
            }

            AudioClip voice = _comic.VoiceAt(_next);
            // E.g. 3 s per frame and a 4.2 s voice give 4.5 s; with no voice, 3 s.
            _frameSeconds = Mathf.Max(_comic.SecondsPerFrame,
                voice != null ? voice.length + 0.3f : 0f);
            // Stops the previous line so it does not run over a silent frame.
            if (voice != null) _audio?.PlayVoice(voice);
            else _audio?.StopVoice();

            GameObject frame = CreateFrame(_next++);
            if (!frame.TryGetComponent(out CanvasGroup group))
                group = frame.AddComponent<CanvasGroup>();
            // The frame must not catch pointer clicks meant for advancing.
            group.blocksRaycasts = false;
            group.alpha = 0f;
            _shown.Add(group);
            // A zero-second fade would end inside StartCoroutine, before _fade is set.
            if (_comic.FadeSeconds > 0f) _fade = StartCoroutine(FadeIn(group));
            else group.alpha = 1f;
        }

        private bool IsEmpty(int index)
        {
            // When any sprite is set, only the sprite list decides and the prefab list is ignored.
            if (_comic.FrameSprites.Count > 0)
                return _comic.FrameSprites[index] == null;
            return _comic.Frames[index] == null;
        }

        /// <summary>
        /// Кадр комикса: из спрайта — картинка на всю страницу с сохранением
        /// пропорций; если спрайтов нет — экземпляр префаба кадра.
        /// </summary>
        private GameObject CreateFrame(int index)
        {
            if (_comic.FrameSprites.Count == 0)
                return Instantiate(_comic.Frames[index], framesRoot, false);

            // Frame names are 1-based: index 0 is "Frame 1".
            var go = new GameObject($"Frame {index + 1}", typeof(RectTransform));
            var rect = (RectTransform)go.transform;
            rect.SetParent(framesRoot, false);
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            var image = go.AddComponent<Image>();
            image.sprite = _comic.FrameSprites[index];
            image.preserveAspect = true;
            image.raycastTarget = false;
            return go;
        }

        private IEnumerator FadeIn(CanvasGroup group)
        {
            // Alpha rises linearly. With 0.5 s it is 0.5 after 0.25 s.
            float seconds = _comic.FadeSeconds;
            for (float t = 0f; t < seconds; t += Time.unscaledDeltaTime)
            {
                group.alpha = t / seconds;
                yield return null;
            }
            group.alpha = 1f;
            _fade = null;
        }

        private void Finish()
        {
            if (_closing) return;
            // From here on, input, auto-advance and repeated Finish calls are ignored.
            _closing = true;
            _audio?.StopVoice();
            if (continueHint != null) continueHint.gameObject.SetActive(false);
            StartCoroutine(Close());
        }

        private IEnumerator Close()
        {
            yield return null;   // колбэк — со следующего кадра
            // Cleared before the call so the callback runs at most once. It runs before the page
            // fade-out.
            Action callback = _onFinished;
            _onFinished = null;
            callback?.Invoke();

            // Если кадры стоят на отдельной странице — плавно гасим её за полсекунды.
            if (framesRoot == transform) yield break;
            if (!framesRoot.TryGetComponent(out CanvasGroup page))
                page = framesRoot.gameObject.AddComponent<CanvasGroup>();
            page.blocksRaycasts = false;
            // The page may be destroyed during the fade, for example by the callback. After 0.25 s
            // alpha is 0.5.
            for (float t = 0f; t < 0.5f && page != null; t += Time.unscaledDeltaTime)
            {
                page.alpha = 1f - t / 0.5f;
                yield return null;
            }
            if (page != null) page.alpha = 0f;
        }
    }
}

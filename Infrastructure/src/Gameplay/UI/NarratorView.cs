/*
 * Shows narrator lines one at a time on a faded panel. INarrator events add lines to a queue, drop
 * queued lines by tag or clear it, and Update takes the next line only once nothing is on screen.
 * Show fills the text, sizes a backdrop built on first use and reports the tag back. From then on,
 * Update derives alpha from the time since display: fade in, hold, fade out. Early removal only
 * sets _dismissing, and Update then fades at double speed.
 */
using System.Collections.Generic;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Narrator;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

namespace Gameplay.UI
{
    /// Плашка реплик: появляется, держится, тает. Реплики идут очередью и не перебивают ту,
    /// что читается. Реплика с озвучкой висит, пока звучит голос; прерывание гасит текущую реплику.
    [RequireComponent(typeof(CanvasGroup))]
    public class NarratorView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private TMP_Text text;

        [Tooltip("Инструкция обучения под репликой (необязательно). Если пусто — пишется второй строкой в Text")]
        [SerializeField] private TMP_Text hintText;

        [Tooltip("Цвет инструкции обучения под репликой")]
        [SerializeField] private Color instructionColor = new Color32(255, 122, 26, 255);
        [Tooltip("Во сколько раз дольше висит реплика с инструкцией")]
        [SerializeField, Min(1f)] private float hintHoldMultiplier = 1.75f;

        [Tooltip("Сколько секунд длится появление и затухание")]
        [SerializeField, Min(0f)] private float fadeSeconds = 0.6f;
        [Tooltip("Реплика с озвучкой висит ровно столько, сколько звучит голос, плюс этот запас до и после, секунды")]
        [SerializeField, Min(0f)] private float voicePadding = 0.2f;
        [Tooltip("Скорость чтения: сколько букв в секунду успевает прочитать игрок")]
        [SerializeField, Min(1f)] private float readingCharsPerSecond = 15f;
        [Tooltip("Запас после прочтения, секунды")]
        [SerializeField, Min(0f)] private float extraSeconds = 0.2f;

        [Header("Подложка под текстом")]
        [Tooltip("Создаётся сама и подгоняется под размер текста")]
        [SerializeField] private bool backdrop = true;
        [SerializeField] private Color backdropColor = new Color(0f, 0f, 0f, 0.5f);
        [Tooltip("Отступ от текста до края подложки: по бокам и сверху-снизу")]
        [SerializeField] private Vector2 backdropPadding = new Vector2(24f, 12f);
        [Tooltip("Своя картинка подложки (например, со скруглёнными углами). Если пусто — простой прямоугольник")]
        [SerializeField] private Sprite backdropSprite;
        private RectTransform _backdrop;
        private CanvasGroup _backdropGroup;
        private bool _currentHasHint;
        private string _currentTag;
        /// <summary>
        /// Set when the line on screen must fade out early; Show clears it for each new line.
        /// </summary>
        private bool _dismissing;

        private readonly Queue<NarratorLine> _queue = new Queue<NarratorLine>();
        private INarrator _narrator;
        private IAudioService _audio;
        private float _voiceSeconds;
        /// <summary>
        /// Non-null only while the current line's voice has not started yet; Skip and the dismiss
        /// paths null it so Update never starts it.
        /// </summary>
        private AudioClip _pendingVoice;
        private int _textLength;
        private int _hintLength;
        private CanvasGroup _group;
        private bool _showing;
        /// <summary>
        /// Unscaled time at which the current line appeared; the whole fade timeline is measured
        /// from it.
        /// </summary>
        private float _shownAt;

        [Inject]
        public void Construct(INarrator narrator, IAudioService audio)
        {
            _narrator = narrator;
            _audio = audio;
            _narrator.Spoke += Enqueue;
            _narrator.Dismissed += OnDismissed;
            _narrator.Interrupted += OnInterrupted;
        }

        private void Awake()
        {
            _group = GetComponent<CanvasGroup>();
            // Starts invisible and not blocking; LateUpdate sets the blocking from Clickable every
            // frame afterwards.
            _group.alpha = 0f;
            _group.blocksRaycasts = false;
            if (text == null) text = GetComponentInChildren<TMP_Text>();
            // Клик по тексту ловится через EventSystem — текст должен быть целью лучей.
            if (text != null) text.raycastTarget = true;
            if (hintText != null) hintText.raycastTarget = true;
        }

        /// Клик по плашке сразу убирает её с голосом.
        public void OnPointerClick(PointerEventData eventData) => Skip();

        /// Сразу убрать плашку и приглушить голос.
        public void Skip()
        {
            // Only the visible line can be skipped, and only once; Update does the actual fade.
            if (!_showing || _dismissing)
                return;
            _dismissing = true;
            // A null pending clip means the voice already started or the line had none, so only
            // then is the playing voice faded.
            if (_pendingVoice == null)
                _audio?.FadeOutVoice(0.25f);  // голос уже звучит — приглушаем
            _pendingVoice = null;        // ждал своего воспроизведения — больше не будет
        }

        /// Реагировать на клик?
        private bool Clickable => _showing && !_dismissing && _group.alpha > 0.2f;

        private void OnDestroy()
        {
            if (_narrator != null)
            {
                _narrator.Spoke -= Enqueue;
                _narrator.Dismissed -= OnDismissed;
                _narrator.Interrupted -= OnInterrupted;
            }
        }

        /// <summary>
        /// Compares only with the last queued line: A arriving on queue [A] is dropped, on [A, B]
        /// it is queued, and A arriving while A is on screen with an empty queue is queued too.
        /// </summary>
        private void Enqueue(NarratorLine line)
        {
            // Одинаковые реплики подряд не дублируем.
            if (_queue.Count == 0 || _queue.ToArray()[_queue.Count - 1].Text != line.Text)
                _queue.Enqueue(line);
        }

        /// Реплики с этим тегом больше не нужны: убираем их из очереди и гасим плашку,
        /// если на экране реплика с этим тегом.
        private void OnDismissed(string tag)
        {
            if (_queue.Count > 0)
            {
                // Rebuilds the queue in its old order, minus every line with this tag.
                var rest = new List<NarratorLine>(_queue);
                rest.RemoveAll(l => l.Tag == tag);
                _queue.Clear();
                foreach (var line in rest)
                    _queue.Enqueue(line);
            }

            // Only a line on screen with the same tag fades; the voice is faded whether or not it
            // has started.
            if (_showing && _currentTag == tag)
            {
                _dismissing = true;
                _pendingVoice = null;
                _audio?.FadeOutVoice(0.25f);
            }
        }

        /// Прерывание: очередь сбрасывается, голос приглушается, текущая реплика тает.
        private void OnInterrupted()
        {
            // Unlike a dismiss, this drops every queued line; with nothing on screen only the
            // voice fade has any effect.
            _queue.Clear();
            _pendingVoice = null;
            _audio?.FadeOutVoice(0.25f);
            if (_showing)
                _dismissing = true;
        }

        private void Show(NarratorLine line)
        {
            _currentHasHint = line.HasHint;
            _textLength = line.Text?.Length ?? 0;
            _hintLength = line.HasHint ? line.Hint.Length : 0;
            _currentTag = line.Tag;
            _dismissing = false;
            // The clip length in seconds replaces reading time when Update computes the hold.
            _voiceSeconds = line.Voice != null ? line.Voice.length : 0f;
            _pendingVoice = line.Voice;

            // With a separate hint label the hint goes there; otherwise it becomes a smaller
            // coloured second line of the main text.
            if (hintText != null)
            {
                if (text != null) text.text = line.Text;
                hintText.text = line.HasHint ? line.Hint : "";
                hintText.color = instructionColor;
            }
            else if (text != null)
            {
                text.text = line.HasHint
                    ? $"{line.Text}\n<size=80%><color=#{ColorUtility.ToHtmlStringRGBA(instructionColor)}>{line.Hint}</color></size>"
                    : line.Text;
            }

            // Must follow the text assignment so the measured bounds belong to the new line.
            FitBackdrop();

            _narrator?.ReportShown(line.Tag);
        }

        /// <summary>
        /// Подложка создаётся рядом с текстом и подгоняется под размер текста и инструкции.
        /// </summary>
        private void FitBackdrop()
        {
            // With the backdrop option off or no text label, no backdrop is ever made and
            // _backdropGroup stays null, so LateUpdate leaves it alone.
            if (!backdrop || text == null) return;

            if (_backdrop == null)
            {
                // Built once and reused, as a sibling of the text label.
                var go = new GameObject("Backdrop", typeof(RectTransform));
                _backdrop = (RectTransform)go.transform;
                _backdrop.SetParent(text.transform.parent, false);
                // За всем текстом, включая строку инструкции.
                int i = text.transform.GetSiblingIndex();
                if (hintText != null && hintText.transform.parent == text.transform.parent)
                    i = Mathf.Min(i, hintText.transform.GetSiblingIndex());
                // Inserting at the lower sibling index of text and hint puts the backdrop before
                // both, so it draws behind them.
                _backdrop.SetSiblingIndex(i);
                _backdrop.pivot = _backdrop.anchorMin = _backdrop.anchorMax = new Vector2(0.5f, 0.5f);
                _backdropGroup = go.AddComponent<CanvasGroup>();
                _backdropGroup.blocksRaycasts = false;
                // Its own CanvasGroup starts hidden and not blocking; LateUpdate copies the
                // panel's alpha and clickability onto it.
                _backdropGroup.alpha = 0f;
                var image = go.AddComponent<UnityEngine.UI.Image>();
                image.color = backdropColor;
                image.raycastTarget = true;     // клик по подложке (вся плашка) пропускает реплику
                go.AddComponent<NarratorSkipClick>().View = this;
                if (backdropSprite != null)
                {
                    image.sprite = backdropSprite;
                    image.type = UnityEngine.UI.Image.Type.Sliced;
                }
            }

            var parent = (RectTransform)_backdrop.parent;
            // Bounds are in the parent's space and cover the text, plus the hint label when it has
            // text.
            var bounds = BoundsIn(parent, text);
            if (hintText != null && !string.IsNullOrEmpty(hintText.text))
                bounds.Encapsulate(BoundsIn(parent, hintText));

            // A width under 0.01, as with an empty line, hides the backdrop instead of sizing it.
            bool empty = bounds.size.x <= 0.01f;
            _backdrop.gameObject.SetActive(!empty);
            if (empty) return;

            _backdrop.localPosition = bounds.center;
            // Padding is added on both sides: text 300×40 with padding 24×12 gives 348×64.
            _backdrop.sizeDelta = new Vector2(bounds.size.x + backdropPadding.x * 2f, bounds.size.y + backdropPadding.y * 2f);
        }

        private static Bounds BoundsIn(RectTransform parent, TMP_Text label)
        {
            // Rebuilds the mesh now so textBounds reflects text assigned in this same frame.
            label.ForceMeshUpdate();
            Bounds local = label.textBounds;
            Vector3 a = parent.InverseTransformPoint(label.transform.TransformPoint(local.min));
            Vector3 b = parent.InverseTransformPoint(label.transform.TransformPoint(local.max));
            // Converting both corners and encapsulating them gives a valid box even if the
            // transforms swap which corner is smaller.
            var bounds = new Bounds((a + b) * 0.5f, Vector3.zero);
            bounds.Encapsulate(a);
            bounds.Encapsulate(b);
            return bounds;
        }

        private void LateUpdate()
        {
            if (_backdropGroup != null)
            {
                // Подложка повторяет альфу плашки, пока реплика на экране.
                _backdropGroup.alpha = _showing ? _group.alpha : 0f;
                _backdropGroup.blocksRaycasts = Clickable;
            }
            _group.blocksRaycasts = Clickable;
        }

        private void OnDisable()
        {
            if (_backdropGroup != null)
            {
                // The backdrop has its own CanvasGroup, so it is hidden explicitly here.
                _backdropGroup.alpha = 0f;
                _backdropGroup.blocksRaycasts = false;
            }
        }

        /// Время на прочтение: не меньше секунды, если текст есть.
        private float ReadSeconds(int chars)
            => chars > 0 ? Mathf.Max(1f, chars / readingCharsPerSecond) : 0f;

        private void Update()
        {
            // Пока рассказчик заглушён, реплики не показываются, а очередь сбрасывается.
            if (_narrator != null && _narrator.IsMuted)
            {
                // Muting cuts the line at once with no fade, and the queue is emptied so nothing
                // queued before muting plays afterwards.
                if (_showing)
                    _audio?.FadeOutVoice(0.25f);
                _pendingVoice = null;
                _queue.Clear();
                _showing = false;
                _group.alpha = 0f;
                return;
            }

            // A new line is taken only after the previous one has finished, so lines never
            // overlap.
            if (!_showing)
            {
                if (_queue.Count == 0)
                    return;
                Show(_queue.Dequeue());
                _shownAt = Time.unscaledTime;
                _showing = true;
            }

            // While dismissing, each frame moves alpha by delta / (fadeSeconds × 0.5), so with 0.6
            // s a fully shown panel is gone in 0.3 s; the 0.01 floor avoids dividing by zero. The
            // line ends only when alpha reaches 0.
            if (_dismissing)
            {
                // Убранная плашка тает вдвое быстрее обычного.
                _group.alpha = Mathf.MoveTowards(_group.alpha, 0f, Time.unscaledDeltaTime / Mathf.Max(0.01f, fadeSeconds * 0.5f));
                if (_group.alpha <= 0f)
                {
                    _showing = false;
                    _dismissing = false;
                }
                return;
            }

            // Hold time example: a 2 s voice with 0.2 padding gives 2.4, a 30-character hint at 15
            // chars/s adds 2, and the extra 0.2 makes 4.6. The 1.75 hint multiplier then gives
            // 8.05 s. Reading time is at least 1 s for any non-empty text and 0 for none.
            float elapsed = Time.unscaledTime - _shownAt;
            float inFade = Mathf.Max(0.01f, fadeSeconds);
            // С голосом реплика висит, пока он звучит, без голоса — пока её читают; инструкция добавляет своё время.
            float showSeconds = (_voiceSeconds > 0f ? _voiceSeconds + voicePadding * 2f : ReadSeconds(_textLength))
                + ReadSeconds(_hintLength)
                + extraSeconds;
            // Реплика с инструкцией висит дольше в hintHoldMultiplier раз.
            if (_currentHasHint)
                showSeconds *= hintHoldMultiplier;

            // Голос стартует после появления плашки и запаса.
            if (_pendingVoice != null && elapsed >= inFade + voicePadding)
            {
                // With the defaults the voice starts 0.8 s after the line appears: 0.6 s of fade
                // plus 0.2 s of padding.
                _audio?.PlayVoice(_pendingVoice);
                _pendingVoice = null;
            }

            // Alpha ramps from 0 to 1 over inFade, holds at 1 for showSeconds, then ramps back to
            // 0 over another inFade.
            float target;
            if (elapsed < inFade)
                target = elapsed / inFade;
            else if (elapsed < inFade + showSeconds)
                target = 1f;
            else
                target = 1f - (elapsed - inFade - showSeconds) / inFade;

            _group.alpha = Mathf.Clamp01(target);
            // After the full span, Update frees the view and takes the next queued line on the
            // following frame.
            if (elapsed >= inFade * 2f + showSeconds)
                _showing = false;
        }
    }
}

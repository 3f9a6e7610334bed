using Infrastructure.Configs;
using Infrastructure.Services.Narrator;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.UI
{
    /// <summary>
    /// Подсветка элемента под подсказкой обучения: пока подсказка активна, включает дочерний
    /// объект рамки (или пульсирует размером) и гасит подсветку, когда подсказку засчитали.
    /// </summary>
    [DefaultExecutionOrder(1000)] // после layout-а
    public class TutorialHighlight : MonoBehaviour, IPointerClickHandler
    {
        [Tooltip("К какой подсказке относится подсветка")]
        [SerializeField] private TutorialTip tip;
        [Tooltip("Рамка или свечение (дочерний объект). Если пусто — элемент пульсирует размером")]
        [SerializeField] private GameObject frame;
        [Tooltip("Нажатие по элементу засчитывает подсказку — подсветка гаснет у всех элементов этой подсказки")]
        [SerializeField] private bool completeOnClick = true;
        [Tooltip("Не подсвечивать неактивную кнопку (например, недоступные комнаты на карте)")]
        [SerializeField] private bool onlyIfInteractable = true;
        [Tooltip("Через сколько секунд подсветка гаснет сама (0 — только по нажатию)")]
        [SerializeField, Min(0f)] private float maxSeconds;
        [Header("Пульсация")]
        [SerializeField, Range(0f, 0.3f)] private float pulseScale = 0.06f;
        [SerializeField, Min(0.2f)] private float pulsePeriod = 1.2f;

        private ITutorialService _tutorial;
        private Selectable _selectable;
        private CanvasGroup _frameGroup;
        /// <summary>Исходный масштаб элемента; пульсация умножает его.</summary>
        private Vector3 _baseScale;
        private Vector3 _lastWritten;
        private bool _lit;
        private bool _awake;

        [Inject]
        public void Construct(ITutorialService tutorial)
        {
            _tutorial = tutorial;
            _tutorial.Changed += OnChanged;
        }

        private void Awake()
        {
            _selectable = GetComponent<Selectable>();
            _baseScale = transform.localScale;
            _awake = true;
            // Buttons complete through onClick. OnPointerClick skips them, so one click never
            // completes the tip twice.
            if (_selectable is Button button)
                button.onClick.AddListener(CompleteIfLit);

            // Рамка не должна перехватывать клики, иначе элемент под ней перестаёт нажиматься.
            if (frame != null)
            {
                _frameGroup = frame.GetComponent<CanvasGroup>();
                // A CanvasGroup is added only to UI frames; other frames keep whatever raycast
                // setup they have.
                if (_frameGroup == null && frame.GetComponent<RectTransform>() != null)
                    _frameGroup = frame.AddComponent<CanvasGroup>();
                if (_frameGroup != null)
                    _frameGroup.blocksRaycasts = false;
                // The frame starts hidden until the tip becomes active.
                frame.SetActive(false);
            }
        }

        /// <summary>
        /// Construct also subscribes, so it is called here only when injection did not happen.
        /// </summary>
        private void Start()
        {
            // Если инъекции не было — берём сервис из контейнера проекта.
            if (_tutorial == null) Construct(ProjectContext.Instance.Container.Resolve<ITutorialService>());
        }

        private void OnDestroy()
        {
            if (_tutorial != null) _tutorial.Changed -= OnChanged;
        }

        /// <summary>
        /// Going inactive turns the highlight off and restores the scale.
        /// </summary>
        private void OnDisable() => SetLit(false);

        private void OnChanged(TutorialTip changed)
        {
            if (changed == tip)
                SetLit(ShouldLight());
        }

        private bool ShouldLight()
        {
            if (_tutorial == null || !_tutorial.IsActive(tip)) return false;
            // A maxSeconds of 0 disables the timeout.
            if (maxSeconds > 0f && _tutorial.SecondsSinceShown(tip) > maxSeconds) return false;
            if (onlyIfInteractable && _selectable != null && !_selectable.IsInteractable()) return false;
            return true;
        }

        /// <summary>Пульс прозрачности рамки каждый кадр горящего элемента.</summary>
        private void Update()
        {
            // Polled every frame, because the timeout and the button's interactability change
            // without a Changed event.
            bool want = ShouldLight();
            if (want != _lit) SetLit(want);
            if (!_lit) return;

            // t runs 0 → 1 → 0 once per pulsePeriod. With 1.2 s it peaks at 0.6 s, giving a frame
            // alpha from 0.35 to 1.
            float t = 0.5f - 0.5f * Mathf.Cos(Time.unscaledTime * Mathf.PI * 2f / pulsePeriod);
            if (frame != null && _frameGroup != null)
                _frameGroup.alpha = Mathf.Lerp(0.35f, 1f, t);
        }

        /// <summary>
        /// Масштаб пишется в LateUpdate, чтобы layout не затёр пульс.
        /// </summary>
        private void LateUpdate()
        {
            // Масштабом управляет только первый горящий подсветчик без рамки на объекте,
            // иначе несколько подсветчиков наращивали бы масштаб друг за другом.
            if (!_lit || frame != null || !IsFirstLitOnObject()) return;

            // Если масштаб поменял кто-то другой, берём его за исходный;
            // свой же пульс исходным не считаем.
            if (transform.localScale != _lastWritten)
                _baseScale = transform.localScale;

            float t = 0.5f - 0.5f * Mathf.Cos(Time.unscaledTime * Mathf.PI * 2f / pulsePeriod);
            // With pulseScale 0.06, the element grows up to 1.06 times its base scale.
            _lastWritten = _baseScale * (1f + pulseScale * t);
            transform.localScale = _lastWritten;
        }

        /// <summary>
        /// Нет ли на этом объекте более раннего горящего подсветчика без рамки.
        /// </summary>
        private bool IsFirstLitOnObject()
        {
            // Components come in their order on the object. Reaching this one first means no
            // earlier frameless highlight is lit.
            foreach (var other in GetComponents<TutorialHighlight>())
            {
                if (other == this) return true;
                if (other._lit && other.frame == null) return false;
            }
            return true;
        }

        private void SetLit(bool lit)
        {
            if (!_awake) return; // вызов может прийти до Awake — компонентов ещё нет
            // Only the highlight that drives the scale restores it; the others never wrote it.
            if (_lit && !lit && frame == null && IsFirstLitOnObject())
                transform.localScale = _baseScale; // пульс не должен остаться на погашенном элементе
            _lit = lit;
            if (frame != null)
                frame.SetActive(lit);
            // Свежая подсветка берёт за исходный масштаб текущий
            else if (lit)
            {
                // _lastWritten matches this scale, so LateUpdate does not treat it as changed by
                // someone else.
                _baseScale = transform.localScale;
                _lastWritten = _baseScale;
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Кнопка сама обработает клик своим UnityEvent — там засчитывание уже подключено.
            if (!(_selectable is Button)) CompleteIfLit();
        }

        private void CompleteIfLit()
        {
            // With completeOnClick off, clicks never affect the tutorial.
            if (!completeOnClick || _tutorial == null) return;
            if (_tutorial.IsActive(tip))
                _tutorial.Complete(tip, false);
            else
                // Подсказка не активна — отмечаем, что действие уже сделано заранее
                _tutorial.MarkDoneEarly(tip);
        }
    }
}

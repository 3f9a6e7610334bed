/*
 * Runs a per-visit hearth clicker. Each click is passed to the income service; an accepted click
 * plays a sound and spawns a floating "+N" label. Refresh runs on ClicksChanged, and when no
 * clicks remain it disables the button and changes the caption. LateUpdate separately eases the
 * optional fire and its light toward a size set by the share of this visit's clicks already used.
 * It also lifts the fire so its bottom edge stays where it was placed. Construct must run before
 * Start, because Start subscribes to the income service.
 */
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using Infrastructure.Services.Income;
using TMPro;
using Gameplay.UI;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Gameplay.Village
{
    /// <summary>
    /// Кнопка очага: каждый клик даёт угли, но число кликов за визит
    /// ограничено (HearthClicksPerVisit). Когда клики кончились, кнопка
    /// заблокирована; огонь очага растёт с каждым кликом.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class HearthButton : MonoBehaviour
    {
        [Tooltip("Сколько кликов осталось (необязательно)")]
        [SerializeField] private TMP_Text clicksLeftText;

        [Header("Огонь очага")]
        [Tooltip("Во сколько раз огонь больше после всех кликов за визит")]
        [SerializeField, Min(1f)] private float maxGrowth = 1.6f;
        [Tooltip("Как быстро огонь догоняет нужный размер (больше — быстрее)")]
        [SerializeField, Min(0.1f)] private float growSpeed = 3f;
        [Tooltip("Огонь растёт вверх, низ стоит на месте. 1 — точно по низу; больше — поднимается сильнее, меньше — слабее")]
        [SerializeField, Min(0f)] private float riseMultiplier = 1f;
        [Tooltip("Картинка огня: растёт с каждым кликом (необязательно)")]
        [SerializeField] private Transform fire;
        [SerializeField] private Transform fireLight;

        [Header("Надпись «+1 уголь»")]
        [SerializeField] private Color embersTextColor = new Color32(0xFF, 0xB3, 0x47, 0xFF);
        [SerializeField, Min(1f)] private float embersTextSize = 36f;
        [Tooltip("Сдвиг надписи от центра огня (или кнопки)")]
        [SerializeField] private Vector3 embersTextOffset = new Vector3(0f, 60f, 0f);
        [Tooltip("Шрифт надписи (TextMeshPro Font Asset). Если пусто — шрифт игры из GameConfig")]
        [SerializeField] private TMP_FontAsset embersTextFont;

        private Button _button;
        private IIdleIncomeService _income;
        private IAudioService _audio;
        private BalanceConfig _balance;
        /// <summary>
        /// Current smoothed scale factor; it starts at 1, so the fire begins at the size set in the
        /// scene.
        /// </summary>
        private float _growth = 1f;
        private Vector3 _fireBaseScale;
        private Vector3 _fireBasePosition;
        /// <summary>
        /// Distance from the fire's pivot down to its bottom edge, measured in Awake. It stays 0
        /// when the fire is neither a RectTransform nor a sprite with an image, and then no lift is
        /// applied.
        /// </summary>
        private float _pivotToBottom;

        [Inject]
        public void Construct(IIdleIncomeService income, IAudioService audio, BalanceConfig balance, GameConfig game)
        {
            // The font from the game config is used only when no font was set in the inspector.
            if (embersTextFont == null) embersTextFont = game.UiFont;
            _income = income;
            _audio = audio;
            _balance = balance;
        }

        private void Awake()
        {
            if (fire == null) return;
            _fireBaseScale = fire.localScale;
            _fireBasePosition = fire.localPosition;
            if (fire is RectTransform rect)
            {
                // Растягивание идёт от точки опоры: нижняя сторона лежит в y = -rect.height * pivot.y
                _pivotToBottom = rect.rect.height * rect.pivot.y * _fireBaseScale.y;
            }
            else if (fire.TryGetComponent<SpriteRenderer>(out var sprite) && sprite.sprite != null)
            {
                // A sprite's bounds.min.y is negative when its pivot sits above its bottom, so
                // negating it gives the distance. For example, a 2-unit-tall sprite with a centred
                // pivot at scale 1 gives 1.
                _pivotToBottom = -sprite.sprite.bounds.min.y * _fireBaseScale.y;
            }
        }

        private void Start()
        {
            _button = GetComponent<Button>();
            OwnClickSound.Mark(_button, true);
            _button.onClick.AddListener(OnClick);
            _income.ClicksChanged += Refresh;
            Refresh();
        }

        private void OnClick()
        {
            // The amount is read before ClickHearth, so the label shows the value in effect at the
            // moment of the click.
            int batch = _income.EmbersPerClick;
            // A false result means the click was refused: the Denied sound plays and no label
            // spawns.
            if (!_income.ClickHearth())
            {
                _audio.Play(Sfx.Denied);
                return;
            }
            _audio.Play(Sfx.HearthClick);
            FloatingLabel.Spawn(fire != null ? fire : transform,
                $"+{batch} {EmbersWord(batch)}", embersTextColor, embersTextSize,
                80f, 0.9f, embersTextOffset, embersTextFont);
        }

        /// <summary>Русское склонение числительного «уголь».</summary>
        private static string EmbersWord(int n)
        {
            // Numbers ending in 11 to 14 always take "углей". Otherwise the last digit decides: 21
            // gives "уголь", 22 gives "угля", 25 gives "углей".
            int mod100 = n % 100, mod10 = n % 10;
            if (mod100 is >= 11 and <= 14) return "углей";
            if (mod10 == 1) return "уголь";
            if (mod10 is >= 2 and <= 4) return "угля";
            return "углей";
        }

        private void OnDestroy()
        {
            // This stops the income service from calling Refresh on a destroyed button. The null
            // check covers a button destroyed before injection.
            if (_income != null) _income.ClicksChanged -= Refresh;
        }

        private void LateUpdate()
        {
            if (fire == null || _income == null) return;
            // Max(1, …) prevents division by zero when a visit allows no clicks. For example, with
            // 5 clicks per visit and 2 left, fill is 0.6 and the target is Lerp(1, 1.6, 0.6) =
            // 1.36.
            int full = Mathf.Max(1, _balance.HearthClicksPerVisit);
            float fill = Mathf.Clamp01(1f - (float)_income.ClicksLeft / full);
            float target = Mathf.Lerp(1f, maxGrowth, fill);
            // This smoothing does not depend on frame rate and uses unscaled time, so the fire
            // still animates when timeScale is 0. With growSpeed 3, about 95% of the gap closes in
            // one second.
            _growth = Mathf.Lerp(_growth, target, 1f - Mathf.Exp(-growSpeed * Time.unscaledDeltaTime));
            fire.localScale = _fireBaseScale * _growth;
            // The light's scale and position are derived from the fire's base values, not the
            // light's own. Its scale is four times the fire's.
            if (fireLight != null) fireLight.localScale = _fireBaseScale * _growth * 4;
            // Raising the fire by (growth − 1) times the pivot-to-bottom distance keeps its bottom
            // fixed when riseMultiplier is 1. For example, growth 1.5 with a distance of 40 lifts
            // it by 20.
            fire.localPosition = _fireBasePosition + Vector3.up * (_growth - 1f) * _pivotToBottom * riseMultiplier;
            if (fireLight != null) fireLight.localPosition = _fireBasePosition + Vector3.up * (_growth - 1f) * _pivotToBottom * riseMultiplier;
        }

        private void Refresh()
        {
            // This guards against calls made before Start has cached the button.
            if (_button == null) return;
            _button.interactable = _income.ClicksLeft > 0;
            if (clicksLeftText != null)
                clicksLeftText.text = _income.ClicksLeft > 0
                    ? $"Раздуть очаг ({_income.ClicksLeft})"
                    : "Очаг горит ровно";
        }
    }
}

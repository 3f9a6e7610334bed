/*
 * Drives the run HUD: a flame bar with a lagging damage trail, the flame numbers, the loot count
 * and a depth track leading to the boss depth. Bind moves the subscription to the new run's
 * Changed event, and Refresh rebuilds every readout from the run, while Update only animates the
 * trail and the low-flame pulse each frame. _shown holds the flame fraction last drawn, and _trail
 * holds the fraction the trail still covers. After a drop, the trail waits trailDelay seconds and
 * then slides down at trailSpeed bar-widths per second. All motion uses unscaled time, so it keeps
 * running when Time.timeScale is zero.
 */
using System.Collections.Generic;
using Core.Dungeon;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Dungeon.UI
{
    public class RunHud : MonoBehaviour
    {
        [Header("Пламя")]
        [Tooltip("Полоска пламени: заполнение = текущее / стартовое")]
        [SerializeField] private Slider flameBar;
        [Tooltip("Image заливки полоски — краснеет и пульсирует при низком огне")]
        [SerializeField] private Image flameFill;
        [Tooltip("«60 / 100» — текущее крупно, максимум мелко")]
        [SerializeField] private TMP_Text flameText;

        [Header("Пламя — оформление (необязательно)")]
        [Tooltip("След урона: тёмная заливка позади основной, догоняет её с задержкой")]
        [SerializeField] private Image flameTrail;
        [Tooltip("Огонёк, который едет на конце заливки")]
        [SerializeField] private RectTransform flameTip;
        [Tooltip("Рамка полоски (Outline на фоне) — рыжеет при низком огне")]
        [SerializeField] private Outline flameFrame;

        [Header("Добыча")]
        [SerializeField] private TMP_Text embersText;
        [Tooltip("Уголёк перед числом углей")]
        [SerializeField] private Sprite embersIcon;

        [Header("Глубина")]
        [SerializeField] private TMP_Text depthText;
        [Tooltip("Мелкая подпись под глубиной: «до зала босса — 2 спуска»")]
        [SerializeField] private TMP_Text depthSubText;
        [Tooltip("Ступени глубин по порядку, последняя — зал босса")]
        [SerializeField] private List<Image> depthSteps = new();
        [Tooltip("Огонёк над текущей ступенью")]
        [SerializeField] private RectTransform depthMarker;

        [Header("Цвета (палитра диздока)")]
        [SerializeField] private Color normalFlameColor = new Color32(255, 122, 26, 255);
        [SerializeField] private Color lowFlameColor = new Color32(184, 71, 15, 255);
        [SerializeField] private Color trailColor = new Color32(122, 46, 12, 255);
        [SerializeField] private Color frameColor = new Color32(107, 101, 94, 204);
        [SerializeField] private Color textColor = new Color32(242, 230, 211, 255);
        [SerializeField] private Color dimTextColor = new Color32(107, 101, 94, 255);
        [SerializeField] private Color stepDoneColor = new Color32(255, 122, 26, 255);
        [SerializeField] private Color stepAheadColor = new Color32(43, 38, 34, 255);

        [Header("Движение")]
        [Tooltip("Через сколько секунд след урона начинает догорать")]
        [SerializeField, Min(0f)] private float trailDelay = 0.25f;
        [Tooltip("Как быстро догорает след (доля полоски в секунду)")]
        [SerializeField, Min(0.05f)] private float trailSpeed = 0.6f;
        [Tooltip("Период пульсации при низком огне, секунды")]
        [SerializeField, Min(0.2f)] private float lowPulsePeriod = 1.1f;

        private DungeonRun _run;
        /// <summary>
        /// Used only for the countdown text under the depth.
        /// </summary>
        private int _bossDepth;
        /// <summary>
        /// Both fractions lie in 0..1.
        /// </summary>
        private float _shown = 1f;
        private float _trail = 1f;
        private float _trailWait;

        /// <summary>bossDepth — глубина зала босса, куда идём, для мелкой подписи под глубиной.</summary>
        public void Bind(DungeonRun run, int bossDepth)
        {
            Unbind();
            _run = run;
            _bossDepth = bossDepth;
            _run.Changed += Refresh;
            // Both start at the run's current fraction, so a newly bound run shows no trail from
            // an earlier value.
            _shown = _trail = Fraction();
            Refresh();
        }

        /// <summary>
        /// Unsubscribing here stops the run's event from calling Refresh on a destroyed HUD.
        /// </summary>
        private void OnDestroy() => Unbind();

        private void Unbind()
        {
            if (_run != null) _run.Changed -= Refresh;
            _run = null;
        }

        /// <summary>
        /// Flame 60 of StartFlame 100 gives 0.6. A StartFlame of zero or less gives 0 instead of
        /// dividing, and flame above the start is clamped to 1.
        /// </summary>
        private float Fraction() =>
            _run != null && _run.StartFlame > 0 ? Mathf.Clamp01((float) _run.Flame / _run.StartFlame) : 0f;

        private void Refresh()
        {
            if (_run == null) return;
            float fraction = Fraction();
            // On a drop, only the wait restarts and the trail stays put. On a rise, the trail is
            // lifted so it never sits below the fill. For example, going from 0.8 to 0.6 leaves
            // the trail at 0.8; it then waits 0.25 s and reaches 0.6 about 0.33 s later at speed
            // 0.6.
            if (fraction < _shown)
                _trailWait = trailDelay;
            else
                _trail = Mathf.Max(_trail, fraction);
            _shown = fraction;
            if (flameBar != null)
            {
                // The slider range is forced to 0..1 so its value is the fraction itself.
                flameBar.minValue = 0f;
                flameBar.maxValue = 1f;
                flameBar.value = fraction;
            }
            if (flameText != null)
            {
                string dim = ColorUtility.ToHtmlStringRGB(dimTextColor);
                // TMP rich text shows, for example, "60 / 100" with the " / 100" part at 70% size
                // in the dim colour. The RGB-only hex drops the colour's alpha.
                flameText.text = $"{_run.Flame}<size=70%><color=#{dim}> / {_run.StartFlame}</color></size>";
                // At low flame, the number takes normalFlameColor; otherwise it takes textColor.
                flameText.color = _run.IsLowFlame ? normalFlameColor : textColor;
            }
            if (embersText != null)
            {
                if (embersIcon != null) Gameplay.UI.LeadingIcon.Attach(embersText, embersIcon, 0f, 6f);
                embersText.text = _run.Loot.ToString();
            }
            RefreshDepth();
            UpdateFlameVisuals();
        }

        private void Update()
        {
            if (_run == null) return;
            // The trail moves only while it is above the fill, and the delay counts down before
            // any sliding starts.
            if (_trail > _shown)
            {
                if (_trailWait > 0f)
                    _trailWait -= Time.unscaledDeltaTime;
                else
                    _trail = Mathf.MoveTowards(_trail, _shown, trailSpeed * Time.unscaledDeltaTime);
            }
            UpdateFlameVisuals();
        }

        private void UpdateFlameVisuals()
        {
            if (_run == null) return;
            if (flameTrail != null)
            {
                RectTransform t = flameTrail.rectTransform;
                // The trail is sized purely by anchors, from the left edge to _trail of the bar's
                // width, and zero offsets make it fill exactly that span.
                t.anchorMin = new Vector2(0f, 0f);
                t.anchorMax = new Vector2(_trail, 1f);
                t.offsetMin = t.offsetMax = Vector2.zero;
                flameTrail.color = trailColor;
            }
            if (flameTip != null)
            {
                // Only the tip's x anchor follows the end of the fill, and its y anchor is kept.
                // The tip is hidden when the bar is practically empty.
                flameTip.anchorMin = flameTip.anchorMax = new Vector2(_shown, flameTip.anchorMin.y);
                flameTip.gameObject.SetActive(_shown > 0.001f);
            }
            bool low = _run.IsLowFlame;
            // The pulse is 0 at the start of each period, 1 at its middle and 0 again at its end.
            // With a 1.1 s period, it peaks at 0.55 s.
            float pulse = 0.5f - 0.5f * Mathf.Cos(Time.unscaledTime * Mathf.PI * 2f / lowPulsePeriod);
            if (flameFill != null)
                flameFill.color = low ? Color.Lerp(lowFlameColor, normalFlameColor, pulse * 0.6f) : normalFlameColor;
            if (flameFrame != null)
                flameFrame.effectColor = low ? Color.Lerp(frameColor, lowFlameColor, pulse) : frameColor;
        }

        private void RefreshDepth()
        {
            // With a boss depth of 5 and the run at depth 3, two descents remain. Depths past the
            // boss count as 0.
            int ahead = Mathf.Max(0, _bossDepth - _run.Depth);
            if (depthText != null)
                depthText.text = _run.IsBossDepth ? "Зал босса" : $"Глубина {_run.Depth}";
            // A count of 1 takes the singular word form, counts below 5 (including 0) take the
            // few-form, and larger counts take the many-form.
            if (depthSubText != null)
                depthSubText.text = _run.IsBossDepth
                    ? "Гасильщик ждёт"
                    : ahead == 1 ? "до зала босса — 1 спуск" : $"до зала босса — {ahead} {(ahead < 5 ? "спуска" : "спусков")}";
            // Step i+1 is compared with the run's depth. At depth 3, steps 1 and 2 get the done
            // colour, step 3 and later get the ahead colour, and only step 3's Outline is
            // highlighted.
            for (int i = 0; i < depthSteps.Count; i++)
            {
                if (depthSteps[i] == null) continue;
                int step = i + 1;
                depthSteps[i].color = step < _run.Depth ? stepDoneColor : stepAheadColor;
                if (depthSteps[i].TryGetComponent<Outline>(out Outline outline))
                    outline.effectColor = step == _run.Depth ? stepDoneColor : frameColor;
            }
            // Depth 1 maps to index 0, and depths beyond the list map to the last step. The Count
            // check is evaluated before the index is used, so an empty list is never indexed.
            int current = Mathf.Clamp(_run.Depth - 1, 0, depthSteps.Count - 1);
            if (depthMarker != null && depthSteps.Count > 0 && depthSteps[current] != null)
            {
                // Passing false keeps the marker's local values, so it always sits 14 units above
                // its step's anchor point.
                depthMarker.SetParent(depthSteps[current].transform, false);
                depthMarker.anchoredPosition = new Vector2(0f, 14f);
            }
        }
    }
}

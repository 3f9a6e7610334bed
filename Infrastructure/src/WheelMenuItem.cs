/*
 * Drives one item of a wheel menu. Bind sets its text, font and colour, ApplyVisual sets its scale
 * and opacity, and SetSelected turns a breathing pulse on or off. Each frame, Update eases a pulse
 * weight toward 1 or 0 and combines it with a cosine wave to scale the label about its glyph
 * centre and shift its colour toward glowColor. Hover brightens opacity only while the item is not
 * selected, and a click reports the bound index. TextEdges returns the label's horizontal extent,
 * widened for the pulse.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Пункт кольца: пульсирует, когда он выделен. Отсюда только подсветка под курсором,
/// цвет с дыханием и клик. Параметры пульсации — в инспекторе.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class WheelMenuItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private TMP_Text label;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float hoverAlphaBoost = 0.15f;

    [Header("Пульсация выбранного")]
    [Tooltip("Цвет, к которому разгорается выбранный пункт")]
    [SerializeField] private Color glowColor = new Color32(255, 122, 26, 255);
    [Tooltip("Насколько сильно цвет уходит в свечение (0 — не меняется)")]
    [SerializeField, Range(0f, 1f)] private float glowAmount = 0.45f;
    [Tooltip("Насколько дышит размер (0.04 = ±4%)")]
    [SerializeField, Range(0f, 0.2f)] private float pulseScale = 0.04f;
    [Tooltip("Сколько секунд длится один вдох-выдох")]
    [SerializeField, Min(0.2f)] private float pulsePeriod = 2.4f;
    [Tooltip("Как быстро пульсация появляется и уходит")]
    [SerializeField, Min(0.1f)] private float pulseFade = 4f;

    private int index;
    private bool hovered;
    private bool isSelected;
    /// <summary>
    /// 0 when idle and 1 when fully pulsing. It moves pulseFade units per second of unscaled time,
    /// so at 4 it takes 0.25 s to fade in.
    /// </summary>
    private float pulseWeight;
    private float baseAlpha = 1f;
    private Color baseColor = Color.white;
    private float baseScale = 1f;

    private Vector3 labelBasePos;
    // Центр видимых глифов локально: масштабировать от него, чтобы текст не ехал.
    private Vector2 textCenter;
    /// <summary>
    /// Base position and scale are captured once, so the pulse always scales from the untouched
    /// layout instead of compounding frame to frame.
    /// </summary>
    private bool labelBaseKnown;

    public int Index => index;

    public event Action<int> OnClicked;

    private void Awake()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        if (label == null)
        {
            label = GetComponentInChildren<TMP_Text>(true);
        }
    }

    public void Bind(int itemIndex, string text, TMP_FontAsset font, Color color)
    {
        index = itemIndex;

        if (label == null)
        {
            label = GetComponentInChildren<TMP_Text>(true);
        }

        if (label == null)
        {
            return;
        }

        label.text = text;
        label.color = color;
        baseColor = color;

        if (font != null)
        {
            label.font = font;
        }

        label.raycastTarget = true;

        // The base is cached only once, but the centre is recomputed on every Bind because new
        // text moves the glyph bounds.
        CacheLabelBase();
        CacheTextCenter();
    }

    public void SetSelected(bool selected)
    {
        isSelected = selected;

        if (selected)
        {
            // Selected items drop hover, since the pulse takes the place of the hover boost.
            SetHovered(false);
        }
        else
        {
            RefreshAlpha();
        }
    }

    public void ApplyVisual(float scale, float alpha)
    {
        baseScale = scale;
        transform.localScale = Vector3.one * scale;
        baseAlpha = alpha;
        RefreshAlpha();
    }

    private void Update()
    {
        // Unscaled time keeps the pulse running while the time scale is 0, as under PauseState.
        pulseWeight = Mathf.MoveTowards(
            pulseWeight,
            isSelected ? 1f : 0f,
            pulseFade * Time.unscaledDeltaTime
        );

        transform.localScale = Vector3.one * baseScale;
        ApplyPulse();

        if (label != null)
        {
            // The glow reaches at most glowAmount of the way to glowColor: with 0.45, full weight
            // and the wave at its peak, that is 45%.
            label.color = Color.Lerp(baseColor, glowColor, glowAmount * pulseWeight * Wave());
        }
    }

    private void ApplyPulse()
    {
        if (label == null)
        {
            return;
        }

        CacheLabelBase();

        float factor = PulseFactor();
        RectTransform rect = label.rectTransform;
        rect.localScale = labelBaseScale * factor;
        // Поровну во все стороны: правый столбец не растёт вдвое и не улетает в сторону.
        rect.localPosition = labelBasePos + new Vector3(
            textCenter.x * labelBaseScale.x * (1f - factor),
            textCenter.y * labelBaseScale.y * (1f - factor),
            0f);
    }

    /// <summary>От 0 до 1, плавно, без рывка на перелистывании.</summary>
    private float Wave() => 0.5f - 0.5f * Mathf.Cos(Time.unscaledTime * Mathf.PI * 2f / pulsePeriod);

    /// <summary>
    /// Example: pulseScale 0.04 at full weight and the wave's peak gives 1.04; at the trough it
    /// gives 1.0, so the label only grows.
    /// </summary>
    private float PulseFactor() => 1f + pulseScale * pulseWeight * Wave();

    public void OnPointerClick(PointerEventData eventData)
    {
        OnClicked?.Invoke(index);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isSelected)
        {
            SetHovered(true);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        SetHovered(false);
    }

    // Края по текущему рендеру с запасом на пульсацию.
    public Vector2 TextEdges(float itemScale)
    {
        if (label == null)
        {
            return Vector2.zero;
        }

        // ForceMeshUpdate makes textBounds match the current text before measuring.
        label.ForceMeshUpdate();
        Bounds bounds = label.textBounds;

        if (bounds.size.x <= 0.01f)
        {
            return Vector2.zero;
        }

        CacheLabelBase();

        float left = labelBasePos.x + bounds.min.x * labelBaseScale.x;
        float right = labelBasePos.x + bounds.max.x * labelBaseScale.x;

        // Текст растёт от центра: запас берём по половине ширины, умноженной на размах пульсации.
        float half = (right - left) * 0.5f * pulseScale;

        // Example: edges -50 and 50 with pulseScale 0.04 give half = 2, so -52 and 52, each then
        // multiplied by itemScale.
        return new Vector2((left - half) * itemScale, (right + half) * itemScale);
    }

    private void CacheLabelBase()
    {
        if (labelBaseKnown || label == null)
        {
            return;
        }

        labelBasePos = label.rectTransform.localPosition;
        labelBaseScale = label.rectTransform.localScale;
        labelBaseKnown = true;
    }

    private void CacheTextCenter()
    {
        if (label == null)
        {
            return;
        }

        label.ForceMeshUpdate();
        textCenter = label.textBounds.center;
    }

    private Vector3 labelBaseScale = Vector3.one;

    private void SetHovered(bool value)
    {
        hovered = value;
        RefreshAlpha();
    }

    private void RefreshAlpha()
    {
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }

        // Example: baseAlpha 0.9 plus a hover boost of 0.15 clamps to 1.
        float boost = hovered && !isSelected ? hoverAlphaBoost : 0f;
        canvasGroup.alpha = Mathf.Clamp01(baseAlpha + boost);
    }
}

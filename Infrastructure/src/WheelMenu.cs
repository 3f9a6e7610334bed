/*
 * Builds a wheel of items from the entries list, lays them on an arc, and scrolls and activates
 * them with keyboard, mouse wheel or clicks. The integer currentIndex holds the selection, and the
 * float fractionalIndex is animated by Update with an overshooting ease. ApplyLayout turns
 * fractionalIndex into positions, scale, alpha and ring rotation, and LateUpdate moves the
 * pointers beside the selected text. Input is ignored while scrolling, while the handler is busy,
 * and briefly after enabling.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

/// <summary>
/// Колесо главного меню: пункты расставлены по дуге, выбранный — крупнее и ярче.
/// Прокрутка клавишами ↑↓ / W S, колесом мыши или щелчком по пункту;
/// кольцо и другие детали поворачиваются вместе с пунктами.
/// </summary>
public class WheelMenu : MonoBehaviour
{
    [Header("Геометрия")]
    [SerializeField] private RectTransform itemsContainer;
    [SerializeField] private GameObject itemPrefab;

    [Header("Визуал")]
    [SerializeField] private TMP_FontAsset font;

    [Header("Пункты")]
    [SerializeField] private List<MenuEntry> entries = new List<MenuEntry>();

    /// <summary>
    /// Clamped in Awake to the entries range; the defaults start on the third entry.
    /// </summary>
    [SerializeField] private int initialIndex = 2;
    [SerializeField] private float radius = 620f;
    [SerializeField] private float angleStepDegrees = 28f;
    [SerializeField] private Color itemColor = new Color(0.816f, 0f, 0.275f, 1f);

    /// <summary>
    /// Both curves are sampled with 0 for the selected item and 1 for an item half the ring away.
    /// The defaults shrink items to half size and fade them to 35% alpha.
    /// </summary>
    [SerializeField] private AnimationCurve scaleCurve = new AnimationCurve(
        new Keyframe(0f, 1f), new Keyframe(0.5f, 0.65f), new Keyframe(1f, 0.5f));

    [SerializeField] private AnimationCurve alphaCurve = new AnimationCurve(
        new Keyframe(0f, 1f), new Keyframe(1f, 0.35f));

    [Header("Стрелки у выбранного пункта")]
    [Tooltip("Если пусто — ищутся объекты PointerLeft / PointerRight рядом с колесом")]
    [SerializeField] private RectTransform pointerLeft;

    [SerializeField] private RectTransform pointerRight;

    [Tooltip("Отступ стрелки от края текста")]
    [SerializeField] private float pointerGap = 39f;

    [Header("Кольцо")]
    [Tooltip("Картинка кольца: крутится вместе с пунктами (необязательно)")]
    [SerializeField] private RectTransform ring;

    [Tooltip("На сколько градусов поворачивается кольцо за один пункт. " +
             "0 — как шаг пунктов (Angle Step Degrees)")]
    [SerializeField] private float ringDegreesPerItem = 0f;

    [Tooltip("Направление вращения кольца: 1 или −1, если крутится не в ту сторону")]
    [SerializeField] private float ringDirection = 1f;

    [Tooltip("Другие детали, которые крутятся вместе с кольцом (само колесо и т.п.)")]
    [SerializeField] private List<SpinningPart> spinningParts = new List<SpinningPart>();

    [Serializable]
    public class SpinningPart
    {
        public RectTransform target;
        [Tooltip("Скорость относительно кольца: 1 — так же, 0.5 — вдвое медленнее, −1 — в обратную сторону")]
        public float speed = 1f;
        [NonSerialized] public Quaternion startRotation = Quaternion.identity; // снимок при старте, не настройка
    }

    [Header("Анимация")]
    [Tooltip("Длительность прокрутки на один пункт, секунды")]
    [SerializeField] private float scrollDuration = 0.5f;

    [Tooltip("Сила проскока: 0 — без пружины, 1.5 — заметный проскок и возврат")]
    [Range(0f, 3f)]
    [SerializeField] private float overshoot = 1.2f;

    [Serializable]
    public class MenuEntry
    {
        public string label;
        public MenuAction action;
    }

    private readonly List<WheelMenuItem> items = new List<WheelMenuItem>();

    // Подписчик сам решает, что делать с выбором.
    // Если никто не подписан — выполняет MenuActionHandler.
    public event Action<MenuAction> Activated;

    /// <summary>
    /// ScrollTo sets this to the target at the start of an animation, so it already names the
    /// destination while fractionalIndex is still moving.
    /// </summary>
    private int currentIndex;
    /// <summary>
    /// Equals currentIndex between animations. During one it runs from animFrom to animTo and may
    /// leave 0..count-1 or overshoot the target.
    /// </summary>
    private float fractionalIndex;
    private bool isAnimating;
    private float animTime;
    private float animFrom;
    private float animTo;
    /// <summary>
    /// Added to fractionalIndex for the ring angle, so the ring keeps turning one way across wraps
    /// instead of snapping back.
    /// </summary>
    private float ringOffset;
    private Quaternion ringStartRotation = Quaternion.identity;

    // Края текста выбранного пункта: x — левый, y — правый.
    private Vector2 pointerEdges;

    private MenuActionHandler actionHandler; // может отсутствовать (меню паузы)

    [Inject]
    public void Construct([InjectOptional] MenuActionHandler handler)
    {
        actionHandler = handler;
    }

    // ========== Сборка ==========

    private void Reset()
    {
        // The Unity editor calls Reset when the component is added or reset, so new instances
        // start with the five default entries.
        ApplyDefaultEntries();
    }

    private void Awake()
    {
        if (entries == null || entries.Count == 0)
        {
            ApplyDefaultEntries();
        }

        SpawnItems();
        FindPointers();

        // Mathf.Max keeps the upper bound at 0 for an empty list; with five entries and
        // initialIndex 7, the selection becomes 4.
        currentIndex = Mathf.Clamp(initialIndex, 0, Mathf.Max(0, entries.Count - 1));
        fractionalIndex = currentIndex;

        if (ring != null)
        {
            ringStartRotation = ring.localRotation;
        }

        foreach (SpinningPart part in spinningParts)
        {
            if (part != null && part.target != null)
            {
                part.startRotation = part.target.localRotation;
            }
        }

        // With this offset the ring angle starts at 0, so the ring begins at its authored
        // rotation.
        ringOffset = -currentIndex;
        ApplyLayout();
    }

    /// <summary>
    /// Input is read only when Time.frameCount is greater than this. Setting it to frameCount + 1
    /// therefore skips the current frame and the next.
    /// </summary>
    private int inputBlockedUntilFrame;

    private void OnEnable()
    {
        // Нажатие, показавшее колесо, на том же кадре не должно засчитаться ещё раз.
        inputBlockedUntilFrame = Time.frameCount + 1;
    }

    // ========== Указатели ==========

    private void LateUpdate()
    {
        UpdatePointers(Time.unscaledDeltaTime);
    }

    private void FindPointers()
    {
        if (itemsContainer == null || itemsContainer.parent == null) {
            return;
        }

        if (pointerLeft == null)
        {
            pointerLeft = itemsContainer.parent.Find("PointerLeft") as RectTransform;
        }

        if (pointerRight == null)
        {
            pointerRight = itemsContainer.parent.Find("PointerRight") as RectTransform;
        }
    }

    private void UpdatePointers(float deltaTime)
    {
        if ((pointerLeft == null && pointerRight == null) || items.Count == 0) {
            return;
        }

        float scaleAtStart = scaleCurve != null ? scaleCurve.Evaluate(0f) : 1f;
        // Edges are measured at the center-slot scale and interpolated between the two items the
        // wheel is passing. For example, fractionalIndex 2.25 takes 75% of item 2 and 25% of item
        // 3, and WrapIndex keeps negative or overshooting indices in range.
        int from = Mathf.FloorToInt(fractionalIndex);
        float blend = fractionalIndex - from;
        pointerEdges = Vector2.LerpUnclamped(
            items[WrapIndex(from)].TextEdges(scaleAtStart),
            items[WrapIndex(from + 1)].TextEdges(scaleAtStart), blend);

        // The selected slot is at x = radius inside the container (angle 0 in ApplyLayout), so the
        // container's x is added to place the pointers beside it.
        float containerX = itemsContainer.anchoredPosition.x + radius;
        if (pointerLeft != null)
        {
            pointerLeft.anchoredPosition = new Vector2(
                containerX + pointerEdges.x - pointerGap, pointerLeft.anchoredPosition.y);
        }

        if (pointerRight != null)
        {
            pointerRight.anchoredPosition = new Vector2(
                containerX + pointerEdges.y + pointerGap, pointerRight.anchoredPosition.y);
        }
    }

    private void Update()
    {
        if (isAnimating)
        {
            animTime += Time.unscaledDeltaTime;
            float progress = scrollDuration <= 0.0001f
                ? 1f
                : Mathf.Clamp01(animTime / scrollDuration);
            float eased = EaseOutBack(progress, overshoot);
            fractionalIndex = animFrom + (animTo - animFrom) * eased;
            ApplyLayout();

            // On completion, fractionalIndex is folded back into 0..count-1, and ringOffset
            // absorbs the difference so the ring does not jump. For example, with 5 entries,
            // scrolling from 4 by +1 ends at animTo 5; currentIndex becomes 0 and ringOffset grows
            // by 5.
            if (progress >= 1f)
            {
                isAnimating = false;
                currentIndex = WrapIndex(Mathf.RoundToInt(Mathf.Repeat(animTo, entries.Count)));
                ringOffset += animTo - currentIndex;
                fractionalIndex = currentIndex;
                ApplyLayout();
            }

            return;
        }

        if (actionHandler != null && actionHandler.IsBusy)
        {
            // While the handler is busy, input stays blocked, including the frame after it stops
            // being busy.
            inputBlockedUntilFrame = Time.frameCount + 1;
            return;
        }

        if (Time.frameCount > inputBlockedUntilFrame)
        {
            HandleInput();
        }
    }

    private void OnValidate()
    {
        scrollDuration = Mathf.Clamp(scrollDuration, 0.2f, 1f);
        angleStepDegrees = Mathf.Max(1f, angleStepDegrees);
        radius = Mathf.Max(1f, radius);
    }

    private void ApplyDefaultEntries()
    {
        entries = new List<MenuEntry>
        {
            new MenuEntry { label = "Об игре", action = MenuAction.About },
            new MenuEntry { label = "Выйти", action = MenuAction.Quit },
            new MenuEntry { label = "Новая игра", action = MenuAction.NewGame },
            new MenuEntry { label = "Продолжить", action = MenuAction.Continue },
            new MenuEntry { label = "Настройки", action = MenuAction.Settings }
        };

        initialIndex = 2;
    }

    // ========== Пункты ==========

    private void SpawnItems()
    {
        if (itemsContainer == null || itemPrefab == null)
        {
            Debug.LogError("WheelMenu: не назначены itemsContainer или itemPrefab.", this);
            return;
        }

        for (int i = 0; i < entries.Count; i++)
        {
            // Each instance is switched on even if the prefab itself is inactive, and the prefab
            // must carry a WheelMenuItem.
            GameObject instance = Instantiate(itemPrefab, itemsContainer);
            instance.name = "Item_" + entries[i].action;
            instance.SetActive(true);

            WheelMenuItem item = instance.GetComponent<WheelMenuItem>();
            item.OnClicked += HandleItemClicked;
            item.Bind(i, entries[i].label, font, itemColor);
            items.Add(item);
        }
    }

    private void HandleItemClicked(int index)
    {
        // Clicks are dropped mid-scroll or while busy. A click on the selected item activates it,
        // and a click on any other item scrolls to it.
        if (isAnimating || (actionHandler != null && actionHandler.IsBusy))
        {
            return;
        }

        if (index == currentIndex)
        {
            ActivateCurrent();
        }
        else
        {
            ScrollTo(index);
        }
    }

    private void HandleInput()
    {
        int step = ReadStepInput();
        if (step != 0)
        {
            ScrollTo(WrapIndex(currentIndex + step));
            return;
        }

        if (ReadActivateInput())
        {
            ActivateCurrent();
        }
    }

    private static int ReadStepInput()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null)
        {
            // Down, S or a downward wheel scroll gives +1, the next index, which ApplyLayout
            // places below the center; up, W or an upward scroll gives −1. The keyboard is checked
            // before the mouse.
            if (keyboard.downArrowKey.wasPressedThisFrame || keyboard.sKey.wasPressedThisFrame)
            {
                return 1;
            }

            if (keyboard.upArrowKey.wasPressedThisFrame || keyboard.wKey.wasPressedThisFrame)
            {
                return -1;
            }
        }

        Mouse mouse = Mouse.current;
        if (mouse != null)
        {
            float scroll = mouse.scroll.ReadValue().y;
            if (scroll < -0.01f)
            {
                return 1;
            }

            if (scroll > 0.01f)
            {
                return -1;
            }
        }

        return 0;
    }

    private static bool ReadActivateInput()
    {
        Keyboard keyboard = Keyboard.current;
        return keyboard != null && (keyboard.enterKey.wasPressedThisFrame
            || keyboard.numpadEnterKey.wasPressedThisFrame
            || keyboard.spaceKey.wasPressedThisFrame);
    }

    private void ActivateCurrent()
    {
        MenuAction action = entries[currentIndex].action;
        if (Activated != null)
        {
            Activated.Invoke(action);
        }
        else if (actionHandler != null)
        {
            actionHandler.Execute(action);
        }
        else
        {
            Debug.LogError("WheelMenu: некому выполнить пункт — нет MenuActionHandler (главное меню) и " +
                           "никто не подписан на Activated (меню паузы).", this);
        }
    }

    // ========== Прокрутка ==========

    private void ScrollTo(int targetIndex)
    {
        // Nothing happens for an empty list or when the target is already the current index.
        if (entries.Count == 0)
        {
            return;
        }

        targetIndex = WrapIndex(targetIndex);
        // ShortestDelta picks the shorter way round. For example, with 5 entries, going from 0 to
        // 4 returns −1, so animTo becomes −1 rather than 4 and the wheel moves one step up.
        int delta = ShortestDelta(currentIndex, targetIndex, entries.Count);
        if (delta == 0)
        {
            return;
        }

        animFrom = fractionalIndex;
        animTo = currentIndex + delta;
        animTime = 0f;
        isAnimating = true;
        currentIndex = targetIndex;
    }

    private static float EaseOutBack(float t, float s)
    {
        // Back ease-out: the result is 0 at t = 0 and 1 at t = 1, and exceeds 1 in between when s
        // > 0. For example, s = 1.2 peaks at about 1.05 near t = 0.64, while s = 0 gives a plain
        // cubic ease-out.
        float x = t - 1f;
        return 1f + (s + 1f) * x * x * x + s * x * x;
    }

    // ========== Расположение ==========

    // Всё, что видит игрок: положение пунктов, кольцо, детали
    private void ApplyLayout()
    {
        float step = Mathf.Approximately(ringDegreesPerItem, 0f) ? angleStepDegrees : ringDegreesPerItem;
        // The ring angle follows the unwrapped position fractionalIndex + ringOffset. Each
        // spinning part turns by that angle times its speed on top of its start rotation.
        float ringAngle = (fractionalIndex + ringOffset) * step * ringDirection;

        if (ring != null)
        {
            ring.localRotation = ringStartRotation * Quaternion.Euler(0f, 0f, ringAngle);
        }

        foreach (SpinningPart part in spinningParts)
        {
            if (part != null && part.target != null)
            {
                part.target.localRotation = part.startRotation
                    * Quaternion.Euler(0f, 0f, ringAngle * part.speed);
            }
        }

        int count = items.Count;
        if (count == 0)
        {
            return;
        }

        float angleStep = angleStepDegrees * Mathf.Deg2Rad;
        // half is the largest distance an item can be from the center and normalizes the curve
        // inputs. For example, with 5 items, an item 1 step away samples the curves at 0.4.
        float half = count * 0.5f;
        for (int i = 0; i < count; i++)
        {
            float delta = CircularDelta(i, fractionalIndex, count);
            float angle = delta * angleStep;

            // Angle 0 is the center slot at (radius, 0). Positive deltas go down and negative
            // deltas go up, because y is the negated sine.
            float x = radius * Mathf.Cos(angle);
            float y = -radius * Mathf.Sin(angle);
            ((RectTransform)items[i].transform).anchoredPosition = new Vector2(x, y);

            float normalized = half <= 0.0001f ? 0f : Mathf.Clamp01(Mathf.Abs(delta) / half);
            float scale = scaleCurve != null ? scaleCurve.Evaluate(normalized) : 1f;
            float alpha = alphaCurve != null ? alphaCurve.Evaluate(normalized) : 1f;

            items[i].ApplyVisual(scale, alpha);
            // Only a settled wheel marks an item as selected; during a scroll none is.
            items[i].SetSelected(!isAnimating && WrapIndex(Mathf.RoundToInt(fractionalIndex)) == i);
        }
    }

    // Сворачивание круга: в диапазоне [−half ... +half)
    private static float CircularDelta(float index, float fractional, int count)
    {
        // For example, with 5 items and fractional 0, item 4 gives Repeat(6.5, 5) − 2.5 = −1, so
        // it sits one step above the center.
        return Mathf.Repeat(index - fractional + count * 0.5f, count) - count * 0.5f;
    }

    private static int ShortestDelta(int from, int to, int count)
    {
        // C# % keeps the sign of the dividend, so delta starts in (−count, count) and is then
        // folded toward the shorter side. With an even count, a half-turn stays at +count/2 or
        // −count/2 as computed.
        int delta = (to - from) % count;
        if (delta > count / 2)
        {
            delta -= count;
        }
        if (delta < -(count / 2))
        {
            delta += count;
        }
        return delta;
    }

    private int WrapIndex(int index)
    {
        int count = entries.Count;
        // The double modulo maps negatives into range; for example, −1 with 5 entries gives 4, and
        // an empty list yields 0.
        return count > 0 ? ((index % count) + count) % count : 0;
    }
}

using TMPro;
using UnityEngine;

namespace Gameplay.UI
{
    /// <summary>
    /// Всплывающая над точкой цветная надпись (например, число), которая
    /// поднимается и тает.
    ///
    /// Работает и на экранном (Canvas) UI, и на обычной игровой сцене:
    /// если у anchor есть Canvas в родителях — это UI-текст (подъём и отступ
    /// умножаются на масштаб Canvas-а); иначе — мировой TextMeshPro рядом с anchor,
    /// а размер шрифта, подъём и отступ пересчитываются из пикселей Canvas-а
    /// в мировые единицы.
    /// </summary>
    public class FloatingLabel : MonoBehaviour
    {
        /// <summary>fontSize/rise/offset — в терминах Canvas-а, для мирового
        /// контекста пересчитываются автоматически.</summary>
        public static void Spawn(Transform anchor, string text, Color color,
            float fontSize = 36f, float rise = 80f, float lifetime = 0.9f, Vector3 offset = default,
            TMP_FontAsset font = null)
        {
            // With no anchor, nothing is created.
            if (anchor == null) return;
            var canvas = anchor.GetComponentInParent<Canvas>();

            var go = new GameObject("FloatingLabel");
            TMP_Text tmp;
            if (canvas != null)
            {
                go.AddComponent<RectTransform>();
                // Parented to the canvas root, not the anchor, so the label keeps its place when
                // the anchor moves.
                go.transform.SetParent(canvas.transform, false);
                go.transform.position = anchor.position;
                // Last sibling draws over the rest of the canvas.
                go.transform.SetAsLastSibling();
                var uiText = go.AddComponent<TextMeshProUGUI>();
                uiText.raycastTarget = false;
                uiText.rectTransform.sizeDelta = new Vector2(400f, 80f);
                tmp = uiText;

                // Keeps the rise in screen terms. With a lossy scale of 0.5, a rise of 80 becomes
                // 40.
                float scale = canvas.transform.lossyScale.y;
                rise *= scale;
                offset *= scale;
            }
            else
            {
                go.transform.position = anchor.position;
                var worldText = go.AddComponent<TextMeshPro>();
                // Drawn above renderers with a lower sorting order.
                worldText.sortingOrder = 100;
                tmp = worldText;

                // With the defaults, font 36 becomes 6 and a rise of 80 becomes 1 world unit.
                fontSize /= 6f;
                rise /= 80f;
                offset /= 80f;
            }

            if (font != null) tmp.font = font;
            tmp.text = text;
            tmp.color = color;
            tmp.fontSize = fontSize;
            tmp.fontStyle = FontStyles.Bold;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            go.transform.position += offset;

            var label = go.AddComponent<FloatingLabel>();
            label._text = tmp;
            label._color = color;
            label._start = go.transform.position;
            label._rise = rise;
            // The floor of 0.1 s keeps the division in Update away from zero.
            label._lifetime = Mathf.Max(0.1f, lifetime);
        }

        private TMP_Text _text;
        private Color _color;
        private Vector3 _start;
        private float _rise;
        private float _lifetime;
        private float _age;

        private void Update()
        {
            // Unscaled, so the label still rises and fades while the game is paused.
            _age += Time.unscaledDeltaTime;
            float t = _age / _lifetime;
            // The square root gives a fast start and a slow end: at a quarter of the lifetime half
            // the rise is done. Alpha is 1 - t², so it is 75% at the midpoint.
            transform.position = _start + Vector3.up * (_rise * Mathf.Sqrt(Mathf.Clamp01(t)));
            _text.color = new Color(_color.r, _color.g, _color.b, _color.a * (1f - t * t));
            if (t >= 1f) Destroy(gameObject);
        }
    }
}

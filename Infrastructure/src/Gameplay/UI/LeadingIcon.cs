using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.UI
{
    /// <summary>
    /// Иконка перед TMP-текстом: картинка-потомок текста, которая каждый кадр
    /// прижимается к левому краю видимого текста и прячется, когда текста нет.
    /// </summary>
    [RequireComponent(typeof(TMP_Text))]
    public class LeadingIcon : MonoBehaviour
    {
        private TMP_Text _text;
        private RectTransform _icon;
        private float _gap;

        /// <summary>size ≤ 0 — пропорционально шрифту текста (иконка смотрится
        /// частью текста, а не отдельной кнопкой).</summary>
        public static LeadingIcon Attach(TMP_Text text, Sprite sprite, float size = 0f, float gap = 6f)
        {
            if (text == null) return null;
            // One icon per text. Later calls return it and ignore the new sprite, size and gap.
            if (text.TryGetComponent(out LeadingIcon existing)) return existing;

            var holder = text.gameObject.AddComponent<LeadingIcon>();
            holder._text = text;
            holder._gap = gap;

            var go = new GameObject("Icon", typeof(RectTransform));
            holder._icon = (RectTransform)go.transform;
            holder._icon.SetParent(text.transform, false);
            holder._icon.anchorMin = holder._icon.anchorMax = new Vector2(0.5f, 0.5f);
            // With the right-edge pivot, the local position set in LateUpdate is the icon's right
            // edge.
            holder._icon.pivot = new Vector2(1f, 0.5f);   // правым краем к тексту
            // E.g. font size 36 gives a 39.6 icon.
            if (size <= 0f) size = text.fontSize * 1.1f;
            holder._icon.sizeDelta = new Vector2(size, size);

            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            return holder;
        }

        private void LateUpdate()
        {
            if (_text == null || _icon == null) return;
            Bounds bounds = _text.textBounds;
            // Empty or whitespace text gives near-zero width, and the icon is hidden.
            bool has = bounds.size.x > 0.01f;
            _icon.gameObject.SetActive(has);
            // Placed gap units left of the first visible glyph and centred on the text's height.
            if (has)
                _icon.localPosition = new Vector3(bounds.min.x - _gap, bounds.center.y, 0f);
        }
    }
}

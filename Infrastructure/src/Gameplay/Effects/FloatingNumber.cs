/*
 * Shows a text that rises and fades over lifetime seconds of unscaled time, then destroys its
 * GameObject. Setup must be called once the object is placed, since it records the start point and
 * colour that Update animates from.
 */
using TMPro;
using UnityEngine;

namespace Gameplay.Effects
{
    /// <summary>
    /// Всплывающее число урона или лечения: поднимается, бледнеет и исчезает сам.
    /// Дизайнерский вариант — префаб с TextMeshPro и этим скриптом.
    /// </summary>
    public class FloatingNumber : MonoBehaviour
    {
        [SerializeField] private TMP_Text text;
        [Tooltip("Сколько секунд живёт число")]
        [SerializeField, Min(0.1f)] private float lifetime = 0.9f;
        [Tooltip("На сколько единиц поднимается")]
        [SerializeField] private float rise = 1f;

        private float _age;
        private Vector3 _start;
        private Color _color;

        public void Setup(string value, Color color)
        {
            if (text == null)
            {
                text = GetComponentInChildren<TMP_Text>();
            }

            _color = color;
            if (text != null)
            {
                text.text = value;
                text.color = color;
            }

            _start = transform.position;
        }

        private void Update()
        {
            _age += Time.unscaledDeltaTime;
            // The square root gives a fast rise that slows, so at progress 0.25 the text is
            // already halfway up. Alpha falls as 1 − progress², so at progress 0.5 it is still
            // 0.75.
            float progress = _age / lifetime;

            // Поднимается и замедляется к концу.
            transform.position = _start + Vector3.up * (rise * Mathf.Sqrt(Mathf.Clamp01(progress)));

            if (text != null)
            {
                text.color = new Color(_color.r, _color.g, _color.b, _color.a * (1f - progress * progress));
            }

            if (progress >= 1f)
            {
                Destroy(gameObject);
            }
        }
    }
}

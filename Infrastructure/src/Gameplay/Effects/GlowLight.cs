using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Gameplay.Effects
{
    /// <summary>
    /// Свет-ореол вокруг живого огня: свой источник света, чтобы у сердца и огня был цветной свет.
    /// </summary>
    public class GlowLight : MonoBehaviour
    {
        [SerializeField] private Color color = new Color32(0xFF, 0x7A, 0x1A, 0xFF);
        [SerializeField, Min(0f)] private float intensity = 0.8f;
        [Tooltip("Размер ореола относительно спрайта (1 — по краю спрайта)")]
        [SerializeField, Min(0.1f)] private float size = 1.4f;
        [Tooltip("Дрожит, как живой огонь")]
        [SerializeField] private bool flicker = true;
        [Tooltip("Сдвиг центра свечения (например, к сердцу или к огню)")]
        [SerializeField] private Vector2 offset;

        private Light2D _light;

        /// <summary>Сам свет.</summary>
        public Light2D Light => _light;

        /// <summary>
        /// Settings are read only here, so changing them later has no effect.
        /// </summary>
        private void Awake()
        {
            // Свет — дочерний объект.
            GameObject child = new GameObject("Glow");
            child.transform.SetParent(transform, false);
            child.transform.localPosition = offset;

            _light = child.AddComponent<Light2D>();
            _light.lightType = Light2D.LightType.Point;
            _light.color = color;
            _light.intensity = intensity;
            _light.falloffIntensity = 0.75f;

            // Example: a 2 × 1 sprite gives radius 1, and a size of 1.4 gives outer radius 1.4 and
            // inner radius 0.21.
            float radius = SpriteRadius() * size;
            _light.pointLightOuterRadius = radius;
            // Внутренний радиус мал, чтобы свет был мягким, а не с чёткой границей.
            _light.pointLightInnerRadius = radius * 0.15f;

            if (flicker)
            {
                // Added after the light is set up, because FlickerLight2D takes its base intensity
                // and radii from the light when it awakes.
                child.AddComponent<FlickerLight2D>();
            }
        }

        /// <summary>Радиус сияния из размера спрайта.</summary>
        private float SpriteRadius()
        {
            SpriteRenderer sr = GetComponentInChildren<SpriteRenderer>();
            if (sr == null || sr.sprite == null)
            {
                return 1f;
            }

            Vector3 b = sr.bounds.size;
            // Half the larger side, at least 0.3, so tiny sprites still get a visible glow.
            return Mathf.Max(0.3f, Mathf.Max(b.x, b.y) * 0.5f);
        }
    }
}

/*
 * Ties the hero's light and the scene's global light to the current run's flame. Each frame the
 * target fraction (flame divided by start flame, clamped to 0..1) is eased toward with exponential
 * smoothing on unscaled time. The eased value then maps the empty and full radius and intensity
 * settings onto the lights. Start picks or creates the hero light, finds a global light if none is
 * assigned, and snaps the shown value to the target so there is no fade at load. Low flame
 * switches to the low colour and doubles the flicker. Pulse briefly scales the hero light's
 * intensity.
 */
using Core.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Effects;
using Infrastructure.Services.Run;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Zenject;

namespace Gameplay.Dungeon
{
    /// <summary>
    /// Lighting driven by the run's flame: the hero's point light and the scene's
    /// Global Light 2D both follow the flame between "empty" and "full" values, with
    /// flicker boosted while the flame is low and optional short pulses.
    ///
    /// If the hero has no suitable point light of his own (lights under HeartFlame or with
    /// FlickerLight2D are skipped), one is created in code.
    /// </summary>
    public class FlameLighting : MonoBehaviour
    {
        [Header("Свет героя (Point Light 2D в префабе героя)")]
        [Tooltip("Радиус круга света при полном пламени (и выше)")]
        [SerializeField, Min(0f)] private float fullRadius = 9f;
        [Tooltip("Радиус при пламени около нуля")]
        [SerializeField, Min(0f)] private float emptyRadius = 1.5f;
        [SerializeField, Min(0f)] private float fullIntensity = 1.2f;
        [SerializeField, Min(0f)] private float emptyIntensity = 0.6f;

        [Header("Общий свет сцены")]
        [Tooltip("Global Light 2D сцены: темнеет вместе с пламенем (необязательно)")]
        [SerializeField] private Light2D globalLight;
        [SerializeField, Min(0f)] private float fullGlobalIntensity = 0.35f;
        [SerializeField, Min(0f)] private float emptyGlobalIntensity = 0.03f;

        [Header("Цвета (палитра диздока)")]
        [SerializeField] private Color normalColor = new(255 / 255f, 122 / 255f, 26 / 255f); // #FF7A1A
        [SerializeField] private Color lowColor = new(184 / 255f, 71 / 255f, 15 / 255f);    // #B8470F

        [Header("Мерцание пламени героя")]
        [Tooltip("Насколько дрожит яркость (0.1 = ±10%)")]
        [SerializeField, Range(0f, 1f)] private float intensityFlicker = 0.1f;
        [Tooltip("Насколько дрожит радиус (0.05 = ±5%)")]
        [SerializeField, Range(0f, 1f)] private float radiusFlicker = 0.03f;
        [Tooltip("Скорость дрожания")]
        [SerializeField, Min(0f)] private float flickerSpeed = 3f;

        [Header("Плавность")]
        [Tooltip("Как быстро свет догоняет пламя (больше — быстрее)")]
        [SerializeField, Min(0.1f)] private float smoothing = 4f;

        private IRunService _runs;
        private HeroView _hero;
        private Light2D _heroLight;
        /// <summary>
        /// Eased flame fraction in 0..1, used as the t value of every lerp in Apply.
        /// </summary>
        private float _shown = 1f;

        /// <summary>
        /// Pulse state: the multiplier at the pulse's start, its total length and the seconds left.
        /// </summary>
        private float _pulseMultiplier = 1f;
        private float _pulseDuration = 1f;
        private float _pulseLeft;

        /// <param name="hero">Героя может не быть в сцене.</param>
        [Inject]
        public void Construct(IRunService runs, [InjectOptional] HeroView hero)
        {
            _runs = runs;
            _hero = hero;
        }

        private void Start()
        {
            if (_hero != null)
            {
                // Inactive children are included. The first point light outside any HeartFlame and
                // without a FlickerLight2D becomes the hero light.
                foreach (Light2D light in _hero.GetComponentsInChildren<Light2D>(true))
                {
                    if (light.lightType != Light2D.LightType.Point) continue;
                    // Lights inside the HeartFlame part and flickering lights are left alone.
                    if (light.GetComponentInParent<HeartFlame>() != null) continue;
                    if (light.GetComponent<FlickerLight2D>() != null) continue;

                    _heroLight = light;
                    break;
                }

                // No suitable light of his own — create one on the hero.
                if (_heroLight == null)
                {
                    GameObject lightObject = new("FlameLight");
                    // Passing false keeps the new light at the hero's local origin.
                    lightObject.transform.SetParent(_hero.transform, false);
                    _heroLight = lightObject.AddComponent<Light2D>();
                    _heroLight.lightType = Light2D.LightType.Point;
                    _heroLight.falloffIntensity = 0.6f;
                }
            }

            // An assigned global light takes priority over the scene search.
            if (globalLight == null) globalLight = FindGlobalLight();

            _shown = TargetFraction(_runs.Current);
            Apply(_runs.Current);
        }

        private void Update()
        {
            DungeonRun run = _runs.Current;
            if (run == null) return;

            // Unscaled time keeps pulses and easing running when the time scale is zero.
            if (_pulseLeft > 0f) _pulseLeft -= Time.unscaledDeltaTime;

            // No run, or a start flame of zero, gives a target of 1. Otherwise, for example, flame
            // 20 of 80 gives 0.25.
            float target = TargetFraction(run);
            _shown = Mathf.Lerp(_shown, target, 1f - Mathf.Exp(-smoothing * Time.unscaledDeltaTime));
            Apply(run);
        }

        private static Light2D FindGlobalLight()
        {
            // Only active objects are searched, and the first global light found is used.
            foreach (Light2D light in FindObjectsByType<Light2D>(FindObjectsSortMode.None))
                if (light.lightType == Light2D.LightType.Global)
                    return light;
            return null;
        }

        /// <summary>Коротко «вдохнуть»: множитель яркости на duration секунд, потом к норме.</summary>
        public void Pulse(float multiplier, float duration)
        {
            _pulseMultiplier = multiplier;
            // The floor of 0.01 keeps the division in PulseFactor away from zero. A Pulse of 1.5
            // over 0.4 s starts at 1.5× intensity, reaches 1.25× after 0.2 s and is back to 1× at
            // the end.
            _pulseDuration = Mathf.Max(0.01f, duration);
            _pulseLeft = _pulseDuration;
        }

        private float PulseFactor =>
            _pulseLeft > 0f ? Mathf.Lerp(1f, _pulseMultiplier, _pulseLeft / _pulseDuration) : 1f;

        private static float TargetFraction(DungeonRun run) =>
            run != null && run.StartFlame > 0 ? Mathf.Clamp01(run.Flame / (float)run.StartFlame) : 1f;

        private void Apply(DungeonRun run)
        {
            Color color = run != null && run.IsLowFlame ? lowColor : normalColor;

            if (_heroLight != null)
            {
                // Perlin noise sampled along time, moved from 0..1 into -1..1. The same value
                // drives both radius and intensity, so they flicker together.
                float noise = Mathf.PerlinNoise(Time.time * flickerSpeed, 0.37f) * 2f - 1f; // -1..1
                float boost = run != null && run.IsLowFlame ? 2f : 1f;

                // At a shown fraction of 0.5 the base radius is lerp(1.5, 9, 0.5) = 5.25. The
                // default radius flicker of 3% becomes 6% while the flame is low.
                _heroLight.pointLightOuterRadius =
                    Mathf.Lerp(emptyRadius, fullRadius, _shown) * (1f + noise * radiusFlicker * boost);
                // The inner radius always follows the outer one at a quarter of its size.
                _heroLight.pointLightInnerRadius = _heroLight.pointLightOuterRadius * 0.25f;
                _heroLight.intensity =
                    Mathf.Lerp(emptyIntensity, fullIntensity, _shown) * PulseFactor * (1f + noise * intensityFlicker * boost);
                _heroLight.color = color;
            }

            if (globalLight != null)
                globalLight.intensity = Mathf.Lerp(emptyGlobalIntensity, fullGlobalIntensity, _shown);
        }
    }
}

/*
 * Drives a Light2D every frame from three parts: a level that eases toward a target, a short pulse
 * that fades back to normal, and Perlin noise that shakes brightness and radius together. The
 * light's intensity and radii are read once in Init and serve as the base that every later value
 * multiplies. Init is guarded, so SetLevel and Pulse also work if they arrive before Awake. Update
 * moves the level and counts the pulse down in unscaled time, then Apply recomputes the light.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace Gameplay.Effects
{
    /// <summary>
    /// Живое пламя на свете: плавно разгорается и гаснет и чуть-чуть дрожит, как настоящий огонь.
    /// Лежит на объекте со <see cref="Light2D"/>.
    /// </summary>
    [RequireComponent(typeof(Light2D))]
    public class FlickerLight2D : MonoBehaviour
    {
        [Header("Мерцание")]
        [Tooltip("Насколько дрожит яркость (0.1 = ±10%)")]
        [SerializeField, Range(0f, 1f)] private float intensityFlicker = 0.12f;
        [Tooltip("Насколько дрожит радиус (0.05 = ±5%)")]
        [SerializeField, Range(0f, 1f)] private float radiusFlicker = 0.04f;
        [Tooltip("Скорость дрожания")]
        [SerializeField, Min(0f)] private float speed = 3f;

        [Header("Включение")]
        [Tooltip("С какой силы свет начинает (1 — полный, 0 — выключен)")]
        [SerializeField, Range(0f, 1f)] private float startLevel = 1f;
        [Tooltip("Как быстро свет разгорается и гаснет (больше — быстрее)")]
        [SerializeField, Min(0.1f)] private float levelSpeed = 3f;

        private Light2D _light;
        private float _baseIntensity;
        private float _baseOuter;
        private float _baseInner;
        /// <summary>
        /// Each light gets its own random seed, so several flames don't flicker in step.
        /// </summary>
        private float _seed;

        /// <summary>Текущая сила света, к которой он движется.</summary>
        public float TargetLevel => _targetLevel;

        private float _level;
        private float _targetLevel;
        private float _pulse = 1f;
        private float _pulseDuration = 1f;
        private float _pulseLeft;
        private bool _initialized;

        private void Awake()
        {
            Init();
        }

        private void Init()
        {
            if (_initialized)
            {
                return;
            }
            // The flag is set before any reading, so every later call returns at once.
            _initialized = true;

            _light = GetComponent<Light2D>();
            _baseIntensity = _light.intensity;
            _baseOuter = _light.pointLightOuterRadius;
            _baseInner = _light.pointLightInnerRadius;
            _seed = Random.Range(0f, 100f);

            // Стартует на своей силе, а не с нуля.
            _level = _targetLevel = startLevel;
            Apply();
        }

        /// <summary>
        /// Разгореться или погаснуть до указанной силы.
        /// </summary>
        /// <param name="instant">Сразу показать силу, без рывка из текущей.</param>
        public void SetLevel(float level, bool instant = false)
        {
            Init();
            // Clamped to 0..3, so a level can overdrive the light up to three times its base
            // intensity.
            _targetLevel = Mathf.Clamp(level, 0f, 3f);
            if (instant)
            {
                _level = _targetLevel;
            }
            Apply();
        }

        /// <summary>Разовая вспышка или провал света, затухает сама.</summary>
        public void Pulse(float multiplier, float duration)
        {
            Init();
            _pulse = multiplier;
            // The floor keeps the division _pulseLeft / _pulseDuration in Apply from dividing by
            // zero.
            _pulseDuration = Mathf.Max(0.01f, duration);
            _pulseLeft = _pulseDuration;
        }

        private void Update()
        {
            // Moves at levelSpeed per second; with 3, going from 0 to 1 takes a third of a second.
            _level = Mathf.MoveTowards(_level, _targetLevel, levelSpeed * Time.unscaledDeltaTime);
            if (_pulseLeft > 0f)
            {
                _pulseLeft -= Time.unscaledDeltaTime;
            }

            Apply();
        }

        private void Apply()
        {
            if (_light == null)
            {
                return;
            }

            // Perlin-шум даёт плавное дрожание в диапазоне -1…1: без резких скачков, живое пламя.
            float noise = Mathf.PerlinNoise(Time.time * speed, _seed) * 2f - 1f;
            // Lerps from 1 toward the multiplier by the remaining fraction of the pulse: a 0.6 dip
            // starts at 0.6, is 0.8 halfway through, and is 1 once its time runs out.
            float pulse = _pulseLeft > 0f ? Mathf.Lerp(1f, _pulse, _pulseLeft / _pulseDuration) : 1f;

            // The light is switched off entirely once the level is effectively zero.
            _light.enabled = _level > 0.001f;
            // For example, with level 1, no pulse, noise 0.5 and flicker 0.12, the intensity is
            // 1.06 × base. The noise reads scaled Time.time, so it freezes when the time scale is
            // 0, while the level and pulse keep moving in unscaled time.
            _light.intensity = _baseIntensity * _level * pulse * (1f + noise * intensityFlicker);

            // The same noise value drives the radius, so the light grows as it brightens, and
            // scaling both radii together keeps their ratio.
            float radiusScale = 1f + noise * radiusFlicker;
            _light.pointLightOuterRadius = _baseOuter * radiusScale;
            _light.pointLightInnerRadius = _baseInner * radiusScale;
        }
    }
}

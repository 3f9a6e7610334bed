/*
 * Sizes the heart flame sprite and its 2D point light by the share of flame left in the current
 * run. Zenject injects the run service. Awake records the prefab scale and creates a light if none
 * is assigned. Each Update eases the shown share toward the real one, then applies scale, light
 * radius and intensity.
 */
using Core.Dungeon;
using Infrastructure.Services.Run;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using Zenject;

namespace Gameplay.Dungeon.Characters
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class HeartFlame : MonoBehaviour
    {
        [Header("Картинка")]
        [Tooltip("Размер при полном пламени (1 — как в префабе)"), SerializeField, Min(0f)]
        private float fullScale = 1f;
        [Tooltip("Размер при пламени около нуля"), SerializeField, Min(0f)]
        private float emptyScale = 0.3f;

        [Header("Свет вокруг огонька")]
        [Tooltip("Light2D огонька. Если пусто — создастся сам")]
        [SerializeField] private Light2D heartLight;
        [SerializeField] private Color lightColor = new Color32(0xFF, 0x7A, 0x1A, 0xFF);
        [Tooltip("Радиус света при полном пламени"), SerializeField, Min(0f)]
        private float fullLightRadius = 1.2f;
        [SerializeField, Min(0f)] private float fullLightIntensity = 1.5f;

        [Header("Плавность")]
        [SerializeField, Min(0.1f)] private float smoothing = 4f;

        private IRunService _runs;

        /// <summary>Доля пламени, которую показываем сейчас — догоняет реальное
        /// значение плавно.</summary>
        private float _shown = 1f;
        /// <summary>
        /// Scale multiplies this recorded prefab scale, so it never compounds across frames.
        /// </summary>
        private Vector3 _baseScale;

        [Inject]
        public void Construct(IRunService runs)
        {
            _runs = runs;
        }

        private void Awake()
        {
            _baseScale = transform.localScale;

            // Свет создаём сами, если его не назначили.
            if (heartLight == null)
            {
                GameObject lightGo = new GameObject("HeartLight");
                lightGo.transform.SetParent(transform, false);
                heartLight = lightGo.AddComponent<Light2D>();
                heartLight.lightType = Light2D.LightType.Point;
                heartLight.color = lightColor;
                heartLight.falloffIntensity = 0.7f;
            }
        }

        private void Update()
        {
            DungeonRun run = _runs?.Current;
            // No run, or a StartFlame of zero or less, gives 0 and avoids dividing by zero. Flame
            // 30 of 120 gives 0.25.
            float target = run == null || run.StartFlame <= 0 ? 0f : Mathf.Clamp01((float)run.Flame / run.StartFlame);
            // Frame-rate independent easing: with smoothing 4, the gap to the target shrinks to
            // about 37% in 0.25 s whatever the frame time.
            _shown = Mathf.Lerp(_shown, target, 1f - Mathf.Exp(-smoothing * Time.deltaTime));

            // With the default scales, _shown 0.25 gives 0.475.
            float scale = Mathf.Lerp(emptyScale, fullScale, _shown);
            transform.localScale = _baseScale * scale;

            if (heartLight != null)
            {
                heartLight.pointLightOuterRadius = fullLightRadius * scale;
                heartLight.pointLightInnerRadius = heartLight.pointLightOuterRadius * 0.2f;
                heartLight.intensity = fullLightIntensity * _shown;
                // Below 2% the light is switched off rather than left barely lit.
                heartLight.enabled = _shown > 0.02f;
            }
        }
    }
}

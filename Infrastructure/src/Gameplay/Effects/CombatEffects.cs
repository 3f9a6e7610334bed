/*
 * Turns combat events into visible feedback: sparks on hits and kills, camera shake, dips and
 * flashes of the flame light, and floating numbers above enemies and the hero. Construct receives
 * the hero and a font fallback from Zenject. Start looks up any scene references that are still
 * empty, then subscribes OnCombatEvent to the combat controller's event, and OnDestroy removes
 * that subscription. Each event is routed to ShowNumber, Sparks, Shake or HeroHurt. Numbers and
 * sparks come from prefabs when these are set; otherwise CreateNumber and CreateSparks build them
 * in code, with the spark material cached in _sparkMaterial. ShowHeroFlameLoss and ShowEmbers let
 * other code show numbers outside combat.
 */
using System.Collections.Generic;
using Core.Combat;
using Gameplay.Dungeon;
using Gameplay.Dungeon.Characters;
using Infrastructure.Configs;
using TMPro;
using UnityEngine;
using Zenject;

namespace Gameplay.Effects
{
    /// <summary>
    /// Визуальные отклики на бой: удар, смерть, свет героя, вспышки приёмов и числа урона.
    /// Сам не считает бой — подписывается на события CombatController.
    /// Если префабы не заданы — числа и искры создаются кодом.
    /// </summary>
    public class CombatEffects : MonoBehaviour
    {
        [Header("Ссылки (если пусто — найдутся сами)")]
        [SerializeField] private CombatController combat;
        [SerializeField] private FlameLighting flameLighting;
        [SerializeField] private CameraShake cameraShake;

        [Header("Тряска камеры")]
        [Tooltip("Смещение камеры на 1 единицу урона по герою")]
        [SerializeField, Min(0f)] private float shakePerDamage = 0.012f;
        [SerializeField, Min(0f)] private float shakeSeconds = 0.25f;
        [Tooltip("Небольшая тряска, когда враг повержен")]
        [SerializeField, Min(0f)] private float killShake = 0.06f;

        [Header("Свет героя")]
        [Tooltip("Провал света, когда герой получил урон или у него украли пламя")]
        [SerializeField, Range(0f, 1f)] private float hurtLightDip = 0.4f;
        [SerializeField, Min(0f)] private float hurtLightSeconds = 0.3f;
        [Tooltip("Вспышка света на сильных приёмах")]
        [SerializeField, Min(1f)] private float skillFlash = 2.5f;
        [SerializeField, Min(0f)] private float skillFlashSeconds = 0.35f;
        [Tooltip("Какие приёмы дают вспышку")]
        [SerializeField] private List<SkillId> flashSkills = new List<SkillId>
        {
            SkillId.PowerStrike, SkillId.Flash, SkillId.FlameBite, SkillId.Stun, SkillId.Sacrifice,
        };

        [Header("Числа")]
        [Tooltip("Свой префаб числа (TextMeshPro + FloatingNumber). Если пусто — создаётся кодом")]
        [SerializeField] private FloatingNumber numberPrefab;
        [Tooltip("Шрифт чисел (TextMeshPro Font Asset). Если пусто — шрифт игры из GameConfig")]
        [SerializeField] private TMP_FontAsset numberFont;
        [SerializeField, Min(0.1f)] private float numberFontSize = 6f;
        [Tooltip("Насколько выше врага или героя появляется число")]
        [SerializeField] private float numberHeight = 2f;
        [SerializeField] private Color damageToEnemyColor = new Color32(168, 159, 145, 255);
        [SerializeField] private Color damageToHeroColor = new Color32(184, 71, 15, 255);
        [SerializeField] private Color healColor = new Color32(255, 122, 26, 255);
        [SerializeField] private Color embersColor = new Color32(255, 179, 71, 255);

        [Header("Искры")]
        [Tooltip("Свои частицы попадания. Если пусто — простые искры создаются кодом")]
        [SerializeField] private ParticleSystem hitSparksPrefab;
        [SerializeField] private ParticleSystem killSparksPrefab;
        [SerializeField] private ParticleSystem skillSparksPrefab;
        [SerializeField] private Color sparkColor = new Color32(255, 122, 26, 255);
        [SerializeField] private Color sparkFadeColor = new Color32(184, 71, 15, 0);

        [Header("Порядок отрисовки")]
        [Tooltip("Числа и искры рисуются поверх спрайтов")]
        [SerializeField] private int sortingOrder = 50;

        /// <summary>
        /// Null when no HeroView is bound. In that case hero numbers, skill sparks and the
        /// hero-material lookup are all skipped.
        /// </summary>
        private HeroView _hero;
        /// <summary>
        /// SparkMaterial fills this after its first successful lookup, and every code-built spark
        /// system then shares it.
        /// </summary>
        private Material _sparkMaterial;

        [Inject]
        public void Construct([InjectOptional] HeroView hero, GameConfig game)
        {
            _hero = hero;

            if (numberFont == null)
            {
                numberFont = game.UiFont;
            }
        }

        private void Start()
        {
            if (combat == null)
            {
                // Inactive objects are included, so a controller that is disabled at this moment
                // is still found and subscribed to.
                combat = FindAnyObjectByType<CombatController>(FindObjectsInactive.Include);
            }

            if (flameLighting == null)
            {
                flameLighting = FindAnyObjectByType<FlameLighting>(FindObjectsInactive.Include);
            }

            // The shake component lives on the main camera and is added here if the camera lacks
            // one; with no main camera, all shaking is skipped.
            if (cameraShake == null && Camera.main != null)
            {
                cameraShake = Camera.main.GetComponent<CameraShake>();
                if (cameraShake == null)
                {
                    cameraShake = Camera.main.gameObject.AddComponent<CameraShake>();
                }
            }

            // Without a controller there is nothing to subscribe to, so the component stays idle
            // for its whole life.
            if (combat == null)
            {
                Debug.LogWarning("CombatEffects: в сцене нет CombatController — эффектов боя не будет.", this);
                return;
            }

            // This subscription runs after the lookups above and stays attached until OnDestroy
            // removes it.
            combat.CombatEventHappened += OnCombatEvent;
        }

        private void OnDestroy()
        {
            if (combat != null)
            {
                combat.CombatEventHappened -= OnCombatEvent;
            }
        }

        private void OnCombatEvent(CombatEvent e)
        {
            // The view is looked up once for all cases and may be null, so every case that uses it
            // checks first.
            EnemyView enemyView = combat.ViewOf(e.Enemy);

            switch (e.Type)
            {
                // A hit by the hero and a counter hit both land on an enemy and look the same: the
                // hit animation, a damage number and 14 sparks.
                case CombatEventType.HeroHit:
                case CombatEventType.CounterHit:
                    if (enemyView != null)
                    {
                        enemyView.PlayHit();
                        ShowNumber(enemyView.transform.position, $"−{e.Amount}", damageToEnemyColor);
                        Sparks(hitSparksPrefab, enemyView.transform.position, 14, 3.5f);
                    }
                    break;

                // The shake runs even when the enemy view is already gone; only the sparks need
                // the view.
                case CombatEventType.EnemyKilled:
                    if (enemyView != null)
                    {
                        Sparks(killSparksPrefab, enemyView.transform.position, 30, 5f);
                    }
                    Shake(killShake);
                    break;

                // Only this case shakes in proportion to damage; stolen flame below gets the light
                // dip and the number but no shake.
                case CombatEventType.EnemyAttacked:
                    Shake(e.Amount * shakePerDamage);
                    HeroHurt($"−{e.Amount}");
                    break;

                case CombatEventType.EnemyStole:
                    HeroHurt($"−{e.Amount}");
                    break;

                case CombatEventType.HeroHealed:
                    if (_hero != null)
                    {
                        ShowNumber(_hero.transform.position, $"+{e.Amount}", healColor);
                    }
                    break;

                case CombatEventType.SkillUsed:
                    // A SkillUsed event without a skill counts as an unlisted skill and shows
                    // nothing.
                    if (e.Skill != null && flashSkills.Contains(e.Skill.Id))
                    {
                        if (flameLighting != null)
                        {
                            flameLighting.Pulse(skillFlash, skillFlashSeconds);
                        }
                        if (_hero != null)
                        {
                            Sparks(skillSparksPrefab, _hero.transform.position, 20, 4f);
                        }
                    }
                    break;
            }
        }

        /// <summary>У героя потеряно пламя: провал света и число урона.</summary>
        private void HeroHurt(string text)
        {
            if (flameLighting != null)
            {
                // A multiplier below 1 darkens the light, and with the defaults it is 1 − 0.4 =
                // 0.6 for 0.3 seconds.
                flameLighting.Pulse(1f - hurtLightDip, hurtLightSeconds);
            }
            if (_hero != null)
            {
                ShowNumber(_hero.transform.position, text, damageToHeroColor);
            }
        }

        private void Shake(float strength)
        {
            // Zero strength comes from a zero-damage attack or a zero setting, and skipping it
            // avoids starting an empty shake.
            if (cameraShake != null && strength > 0f)
            {
                cameraShake.Shake(strength, shakeSeconds);
            }
        }

        /// <summary>Сообщить, что герой потерял пламя.</summary>
        public void ShowHeroFlameLoss(int amount)
        {
            // A loss of zero or less shows nothing, as does any loss when no hero is bound.
            if (amount > 0 && _hero != null)
            {
                ShowNumber(_hero.transform.position, $"−{amount} пламени", damageToHeroColor);
            }
        }

        /// <summary>Сообщить, что герой нашёл угли.</summary>
        public void ShowEmbers(Vector3 at, int amount)
        {
            if (amount > 0)
            {
                ShowNumber(at, $"+{amount} углей", embersColor);
            }
        }

        // ----- числа -----

        private void ShowNumber(Vector3 at, string text, Color color)
        {
            // The random sideways jitter of up to 0.4 units keeps numbers from quick successive
            // hits from stacking exactly on top of each other.
            Vector3 position = at + new Vector3(Random.Range(-0.4f, 0.4f), numberHeight, 0f);

            FloatingNumber number = numberPrefab != null
                ? Instantiate(numberPrefab, position, Quaternion.identity)
                : CreateNumber(position);
            // Setup takes the object's current position as the start of its rise, so it must run
            // after the object has been placed.
            number.Setup(text, color);
        }

        private FloatingNumber CreateNumber(Vector3 position)
        {
            // The object initializer places the new object before any components are added.
            GameObject go = new GameObject("Number")
            {
                transform = { position = position },
            };

            // TextMeshPro is added before FloatingNumber, so Setup, which has no assigned text
            // here, finds it with GetComponentInChildren.
            TextMeshPro tmp = go.AddComponent<TextMeshPro>();
            tmp.fontSize = numberFontSize;
            if (numberFont != null)
            {
                tmp.font = numberFont;
            }
            tmp.fontStyle = FontStyles.Bold;
            tmp.alignment = TextAlignmentOptions.Center;
            tmp.textWrappingMode = TextWrappingModes.NoWrap;
            tmp.sortingOrder = sortingOrder;

            return go.AddComponent<FloatingNumber>();
        }

        // ----- искры -----

        private void Sparks(ParticleSystem prefab, Vector3 at, int count, float speed)
        {
            // Prefab sparks spawn as authored, and the count and speed arguments apply only to
            // code-built ones.
            ParticleSystem ps = prefab != null
                ? Instantiate(prefab, at, Quaternion.identity)
                : CreateSparks(at, count, speed);
            // Null comes back only from CreateSparks when no material could be found, and then no
            // sparks are shown.
            if (ps == null)
            {
                return;
            }

            ParticleSystem.MainModule main = ps.main;
            // This is set for prefab and code-built systems alike, so every burst destroys its own
            // GameObject once its particles are gone.
            main.stopAction = ParticleSystemStopAction.Destroy;
            ps.Play();
        }

        private ParticleSystem CreateSparks(Vector3 at, int count, float speed)
        {
            Material material = SparkMaterial();
            if (material == null)
            {
                return null;
            }

            GameObject go = new GameObject("Sparks")
            {
                transform = { position = at },
            };

            ParticleSystem ps = go.AddComponent<ParticleSystem>();
            // A freshly added particle system can start playing by itself, and Unity refuses some
            // changes, such as the duration, while a system is playing, so it is stopped and
            // cleared before it is configured.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            // Один короткий разовый всплеск — дальше система уничтожает сама себя.
            ParticleSystem.MainModule main = ps.main;
            main.duration = 0.3f;
            main.loop = false;
            main.playOnAwake = false;
            main.startLifetime = new ParticleSystem.MinMaxCurve(0.25f, 0.5f);
            main.startSpeed = new ParticleSystem.MinMaxCurve(speed * 0.5f, speed);
            main.startSize = new ParticleSystem.MinMaxCurve(0.06f, 0.14f);
            main.startColor = sparkColor;
            main.gravityModifier = 0.6f;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            // The cap equals the burst size, for example 14 for a hit, so exactly one burst fits.
            main.maxParticles = count;

            ParticleSystem.EmissionModule emission = ps.emission;
            // There is no continuous emission: every particle comes from the single burst at time
            // 0, whose count is cast to short for the Burst constructor.
            emission.rateOverTime = 0f;
            emission.SetBursts(new[] { new ParticleSystem.Burst(0f, (short)count) });

            ParticleSystem.ShapeModule shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Circle;
            shape.radius = 0.2f;

            // Искры гаснут и уменьшаются к концу жизни.
            ParticleSystem.ColorOverLifetimeModule colorOverLifetime = ps.colorOverLifetime;
            colorOverLifetime.enabled = true;
            Gradient fade = new Gradient();
            fade.SetKeys(
                new[] { new GradientColorKey(sparkColor, 0f), new GradientColorKey(sparkFadeColor, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            colorOverLifetime.color = fade;

            ParticleSystem.SizeOverLifetimeModule sizeOverLifetime = ps.sizeOverLifetime;
            sizeOverLifetime.enabled = true;
            // The size multiplier falls linearly from 1 at birth to 0 at death.
            sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, AnimationCurve.Linear(0f, 1f, 1f, 0f));

            ParticleSystemRenderer rendererComponent = go.GetComponent<ParticleSystemRenderer>();
            // The material is never null here, because CreateSparks returns early without one.
            rendererComponent.sharedMaterial = material;
            rendererComponent.sortingOrder = sortingOrder;

            return ps;
        }

        /// <summary>
        /// Материал искр — тот же, что у спрайтов героя.
        /// </summary>
        private Material SparkMaterial()
        {
            if (_sparkMaterial != null)
            {
                return _sparkMaterial;
            }

            SpriteRenderer heroRenderer = _hero != null ? _hero.GetComponentInChildren<SpriteRenderer>() : null;
            if (heroRenderer != null && heroRenderer.sharedMaterial != null)
            {
                // This reuses the hero's own shared material rather than a copy, so the sparks are
                // lit the same way as the hero's sprites.
                return _sparkMaterial = heroRenderer.sharedMaterial;
            }

            Shader shader = Shader.Find("Universal Render Pipeline/2D/Sprite-Lit-Default");
            // When the shader can't be found, nothing is cached, so the next call tries again and
            // this burst shows nothing.
            return shader != null ? _sparkMaterial = new Material(shader) : null;
        }
    }
}

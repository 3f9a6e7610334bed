/*
 * Shows one enemy in the room and relays clicks on it. Setup stores the config and hides the
 * target highlight. BindCombat later attaches the combat model and an optional damage preview.
 * Each Refresh then copies HP and the next move's label into the texts, or hides the object once
 * the enemy is dead. Clicked fires from the pointer click handler, and PlayHit plays a short color
 * flash and shake on the body sprite.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Core.Combat;
using Infrastructure.Configs;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Gameplay.Dungeon.Characters
{
    public class EnemyView : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Color hitColor = Color.white;
        [SerializeField, Min(0f)] private float hitFlashSeconds = 0.15f;
        [Tooltip("Насколько дёргается спрайт при попадании (единицы мира)")]
        [SerializeField, Min(0f)] private float hitShake = 0.08f;

        [Tooltip("Текст HP, например «20 / 20» (TextMeshPro или TextMeshProUGUI)")]
        [SerializeField] private TMPro.TMP_Text hpText;
        [Tooltip("Текст намерения над врагом: «Удар 7», «Заряжает удар», «Кража 3»")]
        [SerializeField] private TMPro.TMP_Text intentText;
        [Tooltip("Объект-подсветка выбранной цели (рамка, стрелка); включается, когда враг выбран")]
        [SerializeField] private GameObject targetHighlight;
        [Header("Попадание")]
        [Tooltip("Спрайт тела — мигает при попадании (если пусто — первый SpriteRenderer в префабе)")]
        [SerializeField] private SpriteRenderer body;

        public EnemyConfig Config { get; private set; }
        public Enemy Model { get; private set; }

        public event Action<EnemyView> Clicked;

        /// <summary>
        /// Model stays null until BindCombat, so Refresh does nothing before then.
        /// </summary>
        public void Setup(EnemyConfig config)
        {
            Config = config;
            SetTargeted(false);
        }

        /// <summary>Расчёт урона атаки для подписи намерения; если не задан — берётся
        /// значение самого хода.</summary>
        private Func<EnemyMove, int> _attackPreview;

        /// <summary>
        /// Calls Refresh at once so the texts match the model as soon as combat begins.
        /// </summary>
        public void BindCombat(Enemy model, Func<EnemyMove, int> attackPreview)
        {
            Model = model;
            _attackPreview = attackPreview;
            Refresh();
        }

        /// <summary>Подгоняет HP и намерение под текущее состояние модели.</summary>
        public void Refresh()
        {
            if (Model == null)
                return;

            // Мёртвый враг исчезает.
            if (Model.IsDead)
            {
                // After deactivation PlayHit returns early, since isActiveAndEnabled turns false.
                gameObject.SetActive(false);
                return;
            }

            if (hpText != null)
                hpText.text = $"{Model.Hp} / {Model.Definition.MaxHp}";
            if (intentText != null)
                intentText.text = IntentLabel(Model.Intent);
        }

        public void SetTargeted(bool targeted)
        {
            if (targetHighlight != null)
                targetHighlight.SetActive(targeted);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked?.Invoke(this);
        }

        /// <summary>Вспышка + короткая дрожь на удар по врагу.</summary>
        public void PlayHit()
        {
            if (body == null)
                body = GetComponentInChildren<SpriteRenderer>();
            // Unity cannot start a coroutine on an inactive object, hence the isActiveAndEnabled
            // check.
            if (body == null || !isActiveAndEnabled)
                return;

            // Only one flash runs at a time. A new hit replaces the one already playing and keeps
            // its original color and position, not the tinted and shaken ones.
            if (_hitRoutine != null)
                StopCoroutine(_hitRoutine);
            else
            {
                _baseColor = body.color;
                _basePosition = body.transform.localPosition;
            }
            _hitRoutine = StartCoroutine(HitRoutine());
        }

        private Coroutine _hitRoutine;
        private Color _baseColor;
        private Vector3 _basePosition;

        private IEnumerator HitRoutine()
        {
            // Unscaled time keeps the flash running when Time.timeScale is zero. With 0.15 s and a
            // 0.08 shake, at t = 0.075 fade is 0.5: the color is halfway to hitColor and the
            // offset lies within 0.04 units.
            for (float t = 0; t < hitFlashSeconds; t += Time.unscaledDeltaTime)
            {
                float fade = 1f - t / hitFlashSeconds;
                body.color = Color.Lerp(_baseColor, hitColor, fade);
                body.transform.localPosition = _basePosition + (Vector3)(UnityEngine.Random.insideUnitCircle * (hitShake * fade));
                yield return null;
            }

            body.color = _baseColor;
            body.transform.localPosition = _basePosition;
            // Clearing the handle marks the view idle, so the next hit captures the rest pose
            // again.
            _hitRoutine = null;
        }

        private string IntentLabel(EnemyMove move)
        {
            switch (move.Type)
            {
                case EnemyMoveType.Attack:
                    // When a preview is given, it computes the shown damage from the move;
                    // otherwise the move's raw Value is shown.
                    int damage = _attackPreview != null ? _attackPreview(move) : move.Value;
                    return $"Удар {damage}";
                case EnemyMoveType.Charge:
                    return "Заряжает удар";
                case EnemyMoveType.Steal:
                    return $"Кража {move.Value}";
                default:
                    // Move types without a case get an empty label.
                    return "";
            }
        }
    }
}

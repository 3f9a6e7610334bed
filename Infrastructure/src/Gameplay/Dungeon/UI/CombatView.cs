/*
 * Builds the combat screen from data on each Show. It destroys the previous buttons and cards,
 * then creates Strike on key 1, Defend on key 2, one button per skill from key 3 upward, and one
 * card per enemy. Button and card clicks are re-raised as events, which the combat logic
 * subscribes to. The combat logic then calls SetInteractable, RefreshEnemies, SetTarget and SetLog
 * to redraw. Skill names and effect texts come from caller-supplied functions, so the view holds
 * no skill wording of its own.
 */
using System;
using System.Collections.Generic;
using Core.Combat;
using Infrastructure.Configs;
using TMPro;
using UnityEngine;

namespace Gameplay.Dungeon.UI
{
    /// <summary>
    ///     Экран боя: панель действий слева, карточки врагов справа. Создаёт кнопки и карточки и передаёт их нажатия
    ///     наружу событиями.
    /// </summary>
    public class CombatView : MonoBehaviour
    {
        [Header("Слева: действия")]
        [Tooltip("Префаб кнопки действия с компонентом CombatSkillButton")]
        [SerializeField] private CombatSkillButton actionButtonPrefab;

        [Tooltip("Контейнер с Grid Layout Group — сюда лягут Удар, Защита и приёмы")]
        [SerializeField] private Transform actionsGrid;

        [Header("Справа: враги")]
        [Tooltip("Префаб карточки врага с компонентом EnemyCard")]
        [SerializeField] private EnemyCard enemyCardPrefab;

        [Tooltip("Контейнер с Vertical Layout Group — сюда лягут карточки")]
        [SerializeField] private Transform enemyCards;

        [Tooltip("Строка о том, что произошло за ход (необязательно)")]
        [SerializeField] private TMP_Text logText;

        /// <summary>
        /// These lists hold the instances created by the last Show. The next Show destroys them,
        /// and the refresh methods reach the buttons and cards through them.
        /// </summary>
        private readonly List<CombatSkillButton> _buttons = new List<CombatSkillButton>();
        private readonly List<EnemyCard> _cards = new List<EnemyCard>();

        public event Action StrikeClicked;
        public event Action DefendClicked;
        public event Action<SkillSlot> SkillClicked;
        /// <summary>
        /// Carries the enemy rather than the card, so subscribers never touch UI objects.
        /// </summary>
        public event Action<Enemy> EnemyCardClicked;

        public void Show(IReadOnlyList<SkillSlot> skills, Func<SkillSlot, string> skillName,
                         Func<SkillSlot, string> skillEffect, string strikeEffect, string defendEffect,
                         IReadOnlyList<Enemy> enemies,
                         Func<Enemy, EnemyConfig> configOf, Func<Enemy, string> intentName)
        {
            BuildActions(skills, skillName, skillEffect, strikeEffect, defendEffect);
            // Cards are built after the actions, and the log is cleared so text from a previous
            // fight does not carry over.
            BuildCards(enemies, configOf, intentName);
            SetLog("");
            SetInteractable(true);
            // The screen is activated only after everything is built and enabled.
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetInteractable(bool value)
        {
            // Each button still applies its own cooldown check, so passing true does not enable a
            // skill that is recharging.
            foreach (CombatSkillButton button in _buttons)
            {
                button.Refresh(value);
            }
        }

        /// <summary>Перерисовывает карточки после ударов (урон, состояние).</summary>
        public void RefreshEnemies()
        {
            foreach (EnemyCard card in _cards)
            {
                card.Refresh();
            }
        }

        /// <summary>Обводит плашкой карточку, по которой сейчас бьют Удар или приём (или снимает выделение).</summary>
        public void SetTarget(Enemy target)
        {
            foreach (EnemyCard card in _cards)
            {
                // Passing null matches no card and so clears the highlight everywhere.
                card.SetTargeted(card.Enemy == target);
            }
        }

        public void SetLog(string text)
        {
            if (logText != null)
            {
                logText.text = text;
            }
        }

        private void BuildActions(IReadOnlyList<SkillSlot> skills, Func<SkillSlot, string> skillName,
                                  Func<SkillSlot, string> skillEffect, string strikeEffect, string defendEffect)
        {
            // Old buttons are cleared before the prefab check, so a missing prefab leaves an empty
            // panel rather than stale buttons.
            Clear(_buttons);
            if (actionButtonPrefab == null)
            {
                Debug.LogError("CombatView: не назначен Action Button Prefab.", this);
                return;
            }
            // Without an assigned grid, buttons are parented to this object.
            Transform parent = actionsGrid != null ? actionsGrid : transform;

            var strike = Instantiate(actionButtonPrefab, parent);
            strike.SetupBasic("Удар", 1, () => StrikeClicked?.Invoke(), strikeEffect);
            _buttons.Add(strike);

            var defend = Instantiate(actionButtonPrefab, parent);
            defend.SetupBasic("Защита", 2, () => DefendClicked?.Invoke(), defendEffect);
            _buttons.Add(defend);

            for (var i = 0; i < skills.Count; i++)
            {
                var button = Instantiate(actionButtonPrefab, parent);
                // The hotkey is the skill index plus three; for example, the third skill (index 2)
                // gets 5. The number is only shown, and nothing here caps it.
                button.Setup(skills[i], skillName(skills[i]), i + 3,
                    slot => SkillClicked?.Invoke(slot), skillEffect(skills[i]));
                _buttons.Add(button);
            }
        }

        private void BuildCards(IReadOnlyList<Enemy> enemies, Func<Enemy, EnemyConfig> configOf,
                                Func<Enemy, string> intentName)
        {
            Clear(_cards);
            if (enemyCardPrefab == null)
            {
                Debug.LogError("CombatView: не назначен Enemy Card Prefab.", this);
                return;
            }
            Transform parent = enemyCards != null ? enemyCards : transform;
            foreach (Enemy enemy in enemies)
            {
                var card = Instantiate(enemyCardPrefab, parent);
                card.Setup(enemy, enemy.Definition.Name, configOf(enemy), intentName);
                // The handler is attached to a freshly created card, and it is destroyed together
                // with that card on the next rebuild.
                card.Clicked += c => EnemyCardClicked?.Invoke(c.Enemy);
                _cards.Add(card);
            }
        }

        private static void Clear<T>(List<T> items) where T : Component
        {
            foreach (T item in items)
            {
                // The null check skips objects already destroyed elsewhere. Destroy takes effect
                // at the end of the frame, but the list is emptied immediately.
                if (item != null)
                {
                    Destroy(item.gameObject);
                }
            }
            items.Clear();
        }
    }
}

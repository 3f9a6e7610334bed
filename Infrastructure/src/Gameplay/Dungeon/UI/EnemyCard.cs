/*
 * Shows one enemy and reports clicks on it as target selection. Setup stores the enemy and the
 * intent-name function, wires the button to raise Clicked with this card, fills in the name and
 * the moves, clears the highlight, and then calls Refresh. The owner calls Refresh after each
 * exchange. It hides the card of a dead enemy, and otherwise syncs the HP bar, the HP number and
 * the next-turn intent. Moves appear either as rows cloned from a hidden template or as a single
 * text from the config. A missing HP number is created at runtime over the bar.
 */
using System;
using System.Collections.Generic;
using Core.Combat;
using Infrastructure.Configs;
using Infrastructure.Services.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace Gameplay.Dungeon.UI
{
    /// <summary>
    ///     Карточка врага: имя, приёмы (строками или одним текстом), намерение на следующий ход и HP. По клику
    ///     сообщает, что враг выбран целью.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class EnemyCard : MonoBehaviour
    {
        [Header("Тексты (все необязательные)")]
        [SerializeField] private TMP_Text nameText;

        [Tooltip("Список приёмов одним текстом (если нет образца строки)")]
        [FormerlySerializedAs("descriptionText")]
        [SerializeField] private TMP_Text movesText;

        [Tooltip("«След. ход — Слабый удар»")]
        [SerializeField] private TMP_Text intentText;

        [Tooltip("«20 / 20»")]
        [SerializeField] private TMP_Text hpText;

        [Header("Полоска HP")]
        [Tooltip("UI Slider: заполнение = текущее HP / максимальное. Кликать по нему нельзя")]
        [SerializeField] private Slider hpSlider;

        [Tooltip("Рамка выбранной цели: включается на карточке врага, по которому сейчас бьют Удар и приёмы")]
        [SerializeField] private GameObject targetHighlight;

        [Header("Приёмы строками (необязательно)")]
        [Tooltip("Куда класть строки приёмов")]
        [SerializeField] private RectTransform _movesList;

        [Tooltip("Образец строки: дети Name, Value, Icon. Копируется на каждый приём (сам скрыт)")]
        [SerializeField] private GameObject _moveRowTemplate;

        private readonly List<GameObject> _rows = new List<GameObject>();
        /// <summary>
        /// Kept for Refresh, because the intent changes from turn to turn and is asked for again
        /// each time.
        /// </summary>
        private Func<Enemy, string> _intentName;

        public Enemy Enemy { get; private set; }

        /// <summary>По карточке кликнули: враг выбран для целевых действий.</summary>
        public event Action<EnemyCard> Clicked;

        public void Setup(Enemy enemy, string displayName, EnemyConfig config, Func<Enemy, string> intentName)
        {
            Enemy = enemy;
            _intentName = intentName;
            // The GameObject is renamed "Card_" plus the display name, which makes cards
            // distinguishable in the hierarchy.
            name = "Card_" + displayName;
            Button button = GetComponent<Button>();
            OwnClickSound.Mark(button, true);
            // Removing earlier listeners keeps a repeated Setup from raising Clicked twice.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() => Clicked?.Invoke(this));
            if (nameText != null)
            {
                nameText.text = displayName;
            }
            // Новый макет: приёмы строками с иконками. Старый: общий текст под именем.
            if (_movesList != null && _moveRowTemplate != null)
            {
                // The row layout is chosen only when both the list container and the row template
                // are assigned. Otherwise the code falls back to the single text field.
                BuildMoves(config);
            }
            else if (movesText != null)
            {
                movesText.text = config != null ? config.MovesDescription() : "";
            }
            // A new card always starts unselected.
            SetTargeted(false);
            Refresh();
        }

        public void Refresh()
        {
            if (Enemy == null)
            {
                return;
            }
            if (Enemy.IsDead)
            {
                // Nothing here ever reactivates the card, so it stays hidden once the enemy is
                // dead.
                gameObject.SetActive(false);
                return;
            }

            // Слайдер — полоска HP: заполнен по доле от максимума, всегда только для просмотра.
            if (hpSlider != null)
            {
                // Each refresh reapplies read-only mode and the range. For example, 12 HP of 20
                // fills 60% of the bar.
                hpSlider.interactable = false;
                hpSlider.minValue = 0f;
                hpSlider.maxValue = Enemy.Definition.MaxHp;
                hpSlider.value = Enemy.Hp;
            }
            // Цифра «текущее / максимум»; если в префабе её нет, она создаётся поверх полоски.
            EnsureHpText();
            if (hpText != null)
            {
                hpText.text = $"{Enemy.Hp} / {Enemy.Definition.MaxHp}";
            }
            if (intentText != null)
            {
                intentText.text = "След. ход — " + _intentName?.Invoke(Enemy);
            }
        }

        /// <summary>
        ///     Цифра HP, если в префабе её не подключили: создаётся поверх заливки полоски, берёт шрифт имени врага
        ///     и сама подгоняет размер под полоску.
        /// </summary>
        private void EnsureHpText()
        {
            // A text is created only when there is a slider to sit on. Without a slider and
            // without a prefab text, no HP number is shown.
            if (hpText == null && hpSlider != null)
            {
                var textObject = new GameObject("HpText", typeof(RectTransform));
                var rect = (RectTransform)textObject.transform;
                rect.SetParent(hpSlider.transform, false);
                rect.anchorMin = Vector2.zero;
                rect.anchorMax = Vector2.one;
                // Stretched anchors with zero offsets make the text cover the whole slider
                // rectangle.
                rect.offsetMin = rect.offsetMax = Vector2.zero;
                rect.SetAsLastSibling(); // поверх заливки полоски
                var text = textObject.AddComponent<TextMeshProUGUI>();
                if (nameText != null)
                {
                    text.font = nameText.font;
                }
                text.alignment = TextAlignmentOptions.Center;
                text.enableAutoSizing = true;
                text.fontSizeMin = 8f;
                // Auto-sizing runs from 8 up to 80% of the name font. A name at size 30 gives a
                // maximum of 24, and a card with no name text uses 18.
                text.fontSizeMax = nameText != null ? nameText.fontSize * 0.8f : 18f;
                // Keeps the overlay from catching pointer events over the bar.
                text.raycastTarget = false;
                hpText = text;
            }
            if (hpText != null)
            {
                // The colour is forced to white on every call, including for a text assigned in
                // the prefab.
                hpText.color = Color.white;
            }
        }

        /// <summary>Включает или убирает плашку выделенной цели на этой карточке.</summary>
        public void SetTargeted(bool targeted)
        {
            if (targetHighlight != null)
            {
                targetHighlight.SetActive(targeted);
            }
        }

        /// <summary>Раскладывает приёмы врага строками с иконками урона или статуса.</summary>
        private void BuildMoves(EnemyConfig config)
        {
            // Rows from an earlier Setup are destroyed so a rebuild does not duplicate them.
            foreach (GameObject row in _rows)
            {
                Destroy(row);
            }
            _rows.Clear();
            if (config == null)
            {
                return;
            }
            foreach (EnemyConfig.MoveLine line in config.MoveLines())
            {
                GameObject row = Instantiate(_moveRowTemplate, _movesList);
                row.name = "Move";
                // The template itself is hidden, so each clone has to be switched on.
                row.SetActive(true);
                // Children are looked up by the names Name, Value and Icon, and any child that is
                // missing is simply skipped.
                TMP_Text nameLabel = row.transform.Find("Name")?.GetComponent<TMP_Text>();
                TMP_Text valueLabel = row.transform.Find("Value")?.GetComponent<TMP_Text>();
                Transform icon = row.transform.Find("Icon");
                if (nameLabel != null)
                {
                    nameLabel.text = line.Name;
                }
                if (valueLabel != null)
                {
                    // A flame loss of 3 shows "−3" with the fire icon. A move without a loss shows
                    // its note, or nothing, and hides the icon.
                    valueLabel.text = line.FlameLoss > 0 ? $"−{line.FlameLoss}" : line.Note ?? "";
                }
                if (icon != null)
                {
                    icon.gameObject.SetActive(line.FlameLoss > 0);
                }
                _rows.Add(row);
            }
        }
    }
}

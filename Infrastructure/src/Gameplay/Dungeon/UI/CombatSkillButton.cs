/*
 * Drives one action button on the combat panel. Setup binds a skill slot and SetupBasic binds an
 * always-ready action with no slot. Both go through Bind to write the label, the hotkey digit and
 * the click handler, and then call Refresh. The owner calls Refresh again later, combining a
 * general on/off flag with the slot's own readiness and redrawing the cooldown. Every visual
 * element is optional. An assigned chip takes priority over the plain text field, and without an
 * effect field the effect is folded into the name as a smaller tinted second line.
 */
using System;
using Core.Combat;
using Infrastructure.Services.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Gameplay.Dungeon.UI
{
    /// <summary>
    ///     Кнопка действия: основная атака, защита или вызванный приём. Показывает название и цифру клавиши и наглядным
    ///     образом доступность и перезарядку (тускнеет, пока приём перезаряжается, и показывает оставшиеся ходы).
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class CombatSkillButton : MonoBehaviour
    {
        [Tooltip("Название; если нет отдельного текста клавиши — «[3] Мощный удар»")]
        [SerializeField] private TMP_Text nameText;

        [Tooltip("«Стоимость: 8» (если нет чипа с огоньком)")]
        [SerializeField] private TMP_Text costText;

        [Tooltip("«Перезарядка: 2» (если нет чипа с часами)")]
        [SerializeField] private TMP_Text cooldownText;

        [Tooltip("Что делает действие, коротко: «25 урона», «14 всем». Если пусто — пишется второй строкой под названием")]
        [SerializeField] private TMP_Text effectText;

        [Header("Чипы (необязательные)")]
        [Tooltip("Цифра клавиши в углу")]
        [SerializeField] private TMP_Text _hotkeyText;

        [Tooltip("Чип с огоньком: цена в пламени")]
        [SerializeField] private GameObject _costChip;

        [SerializeField] private TMP_Text _costValue;

        [Tooltip("Чип с часами: виден, пока приём перезаряжается")]
        [SerializeField] private GameObject _cooldownChip;

        [SerializeField] private TMP_Text _cooldownValue;
        [SerializeField] private Color effectColor = new Color32(168, 159, 145, 255);
        private Button _button;

        /// <summary>
        /// Refresh treats a null slot as always ready and skips all cooldown drawing for it.
        /// </summary>
        private SkillSlot _slot; // null - основная атака

        public void Setup(SkillSlot slot, string displayName, int hotkey, Action<SkillSlot> onClick, string effect = null)
        {
            _slot = slot;
            // The click handler passes the slot stored on this button to the caller's callback, so
            // one shared callback can serve every skill button.
            Bind(displayName, hotkey, () => onClick(_slot), effect);
            // Цена действия: чип с огоньком; тот же текст — если чипа нет.
            int cost = slot.Definition.FlameCost;
            if (_costChip != null)
            {
                // Free skills hide the chip. For example, a cost of 8 shows the chip with "8", and
                // a cost of 0 hides it.
                _costChip.SetActive(cost > 0);
                if (_costValue != null)
                {
                    _costValue.text = cost.ToString();
                }
            }
            else if (costText != null)
            {
                costText.text = cost > 0 ? $"Стоимость: {cost}" : "";
            }
            // Cooldown visibility is left entirely to Refresh, so the first Refresh here also
            // draws the cooldown state.
            Refresh(true);
        }

        /// <summary>Основная атака и Защита: всегда готовы, без стоимости и перезарядки.</summary>
        public void SetupBasic(string displayName, int hotkey, Action onClick, string effect = null)
        {
            _slot = null;
            Bind(displayName, hotkey, onClick, effect);
            if (_costChip != null)
            {
                _costChip.SetActive(false);
            }
            if (_cooldownChip != null)
            {
                _cooldownChip.SetActive(false);
            }
            if (costText != null)
            {
                costText.text = "";
            }
            if (cooldownText != null)
            {
                cooldownText.text = "";
            }
            Refresh(true);
        }

        /// <summary>Доступность с точки зрения боя: общая (например, ход врага) и личная (перезарядка).</summary>
        public void Refresh(bool interactable)
        {
            if (_button == null)
            {
                return;
            }
            // The button is enabled only when both conditions hold. With true passed but a slot
            // still cooling down, the button stays disabled; with false, every button is disabled.
            _button.interactable = interactable && (_slot == null || _slot.IsReady);
            if (_slot == null)
            {
                return;
            }

            // A once-per-combat skill that has been used keeps its chip visible even when
            // CooldownLeft is 0. It shows a dash, or the "until the end of combat" text, instead
            // of a number.
            bool done = _slot.Definition.OncePerCombat && _slot.UsedThisCombat;
            if (_cooldownChip != null)
            {
                _cooldownChip.SetActive(done || _slot.CooldownLeft > 0);
                if (_cooldownValue != null)
                {
                    _cooldownValue.text = done ? "—" : _slot.CooldownLeft.ToString();
                }
            }
            else if (cooldownText != null)
            {
                cooldownText.text = done
                    ? "Перезарядка: до конца боя"
                    : _slot.CooldownLeft > 0 ? $"Перезарядка: {_slot.CooldownLeft}" : "";
            }
        }

        private void Bind(string displayName, int hotkey, Action onClick, string effect)
        {
            if (effectText != null)
            {
                effectText.text = effect ?? "";
            }
            else if (!string.IsNullOrEmpty(effect))
            {
                // ToHtmlStringRGB returns six hex digits without '#' and drops alpha, hence the
                // '#' added in the tag.
                string tint = ColorUtility.ToHtmlStringRGB(effectColor);
                displayName = $"{displayName}\n<size=65%><color=#{tint}>{effect}</color></size>";
            }

            // The button is only fetched here, so a Refresh before the first Setup returns early
            // with nothing to update.
            _button = GetComponent<Button>();
            OwnClickSound.Mark(_button, true);
            // Clearing listeners first means a repeated Setup replaces the handler instead of
            // stacking a second one.
            _button.onClick.RemoveAllListeners();
            _button.onClick.AddListener(() => onClick());

            // With a hotkey chip the digit goes there and the name stays plain. Otherwise the
            // digit is prefixed, as in "[3] name".
            if (_hotkeyText != null)
            {
                _hotkeyText.text = hotkey.ToString();
                if (nameText != null)
                {
                    nameText.text = displayName;
                }
            }
            else if (nameText != null)
            {
                nameText.text = $"[{hotkey}] {displayName}";
            }
        }
    }
}

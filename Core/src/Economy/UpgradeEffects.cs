using System;
using System.Collections.Generic;
using System.Linq;
using Core.Combat;

namespace Core.Economy
{
    /// <summary>
    /// Эффекты купленных улучшений. Уровни приходят снаружи,
    /// цены и эффекты — из `UpgradeDefinition`.
    /// </summary>
    public sealed class UpgradeEffects
    {
        private readonly Dictionary<UpgradeId, UpgradeDefinition> _definitions;
        private readonly Func<UpgradeId, int> _level;

        public UpgradeEffects(IEnumerable<UpgradeDefinition> definitions, Func<UpgradeId, int> level)
        {
            // ToDictionary throws on a repeated id, so each UpgradeId may appear only once among
            // the definitions.
            _definitions = definitions.ToDictionary(definition => definition.Id);
            _level = level;
        }

        /// <summary>Суммарный эффект улучшения: уровень × эффект за уровень. Нет в дереве — ноль.</summary>
        public float Total(UpgradeId id)
        {
            // The level comes from the callback unchecked against MaxLevel. Level 3 of Lantern
            // gives 3 × 0.5 = 1.5.
            return _definitions.TryGetValue(id, out var definition) ? _level(id) * definition.EffectPerLevel : 0f;
        }

        /// <summary>Запас стартового пламени у очага.</summary>
        public int StartFlame(int baseFlame) => baseFlame + (int)Total(UpgradeId.Reserve);

        /// <summary>Пассивный доход дровосеков, углей в минуту.</summary>
        public float EmbersPerMinute => Total(UpgradeId.Woodcutter);

        /// <summary>Прибавка за клик по очагу.</summary>
        public int HearthClickBonus => (int)Total(UpgradeId.Hearth);

        /// <summary>Число слотов умений с учётом пояса.</summary>
        public int SkillSlots(int baseSlots) => baseSlots + (int)Total(UpgradeId.Belt);

        /// <summary>Переносит улучшения в настройки баланса забега.</summary>
        public void ApplyTo(BalanceSettings balance)
        {
            // These lines change the settings object itself; apply once per fresh BalanceSettings.
            balance.StartFlame = StartFlame(balance.StartFlame);
            balance.RestHeal += (int)Total(UpgradeId.Rest);
            // Lantern 3 takes 1.5 off 2 per depth, leaving 0.5. The clamp keeps the cost from
            // going below zero.
            balance.ReturnCostPerDepth = Math.Max(0f, balance.ReturnCostPerDepth - Total(UpgradeId.Lantern));
            balance.ChestBonus += Total(UpgradeId.Key);
        }

        /// <summary>Переносит улучшения меча и щита в настройки боя.</summary>
        public void ApplyTo(CombatSettings combat)
        {
            var swordBonus = (int)Total(UpgradeId.Sword);
            // The multiplier is scaled before StrikeDamage changes, using the old value as the
            // divisor. Strike 5 with sword 2 scales skills by 7/5 = 1.4.
            combat.SkillDamageMultiplier *= (float)(combat.StrikeDamage + swordBonus) / combat.StrikeDamage;
            combat.StrikeDamage += swordBonus;
            // Defense reduction is capped at 0.9 however many Shield levels stack.
            combat.DefenseReduction = Math.Min(0.9f, combat.DefenseReduction + Total(UpgradeId.Shield));
        }
    }
}

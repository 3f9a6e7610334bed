/*
 * A ScriptableObject of balance numbers for flame, loot, rests, the end of a run, the village
 * hearth and combat. ToSettings and ToCombatSettings copy the values into the plain
 * BalanceSettings and CombatSettings objects, so Core code does not depend on the Unity asset. The
 * two hearth fields are not copied by either method.
 */
using Core.Combat;
using Core.Economy;
using UnityEngine;

namespace Infrastructure.Configs
{
    /// <summary>
    /// Числа баланса: пламя, уголь, множители добычи, бой.
    /// Код берёт значения отсюда.
    /// </summary>
    [CreateAssetMenu(fileName = "BalanceConfig", menuName = "Configs/Balance Config")]
    public class BalanceConfig : ScriptableObject
    {
        [Header("Пламя")]
        [Min(1)] public int StartFlame = 100;
        [Tooltip("Переход по коридору (n1)")]
        [Min(0)] public int CorridorCost = 3;
        [Min(0)] public int TrapDamage = 10;
        /// <summary>
        /// This is a fraction, not a flame amount. By the tooltip, the defaults give 0.30 × 100 =
        /// 30 flame.
        /// </summary>
        [Tooltip("Порог низкого огня (n2), доля от стартового пламени")]
        [Range(0f, 1f)] public float LowFlameThreshold = 0.30f;

        [Header("Добыча")]
        [Min(0)] public int ChestEmbers = 30;
        [Min(0)] public int BossEmbers = 60;
        /// <summary>
        /// Using the tooltip's formula with the default 0.25, depth 3 gives 1 + 0.25 × 2 = 1.5
        /// times the loot.
        /// </summary>
        [Tooltip("Множитель добычи: 1 + это значение × (глубина − 1)")]
        [Min(0)] public float LootMultiplierPerDepth = 0.25f;

        [Header("Привал")]
        [Min(0)] public int RestHeal = 35;
        [Min(0)] public int RestCost = 15;

        [Header("Конец забега")]
        [Tooltip("Цена возврата: пламени за каждую глубину")]
        [Min(0)] public int ReturnCostPerDepth = 2;
        [Tooltip("Доля добычи, которая теряется при смерти")]
        [Range(0f, 1f)] public float DeathLootLoss = 0.5f;

        [Header("Деревня")]
        [Tooltip("Углей за один клик по очагу")]
        [Min(0)] public int HearthClickEmbers = 1;
        [Tooltip("Сколько кликов по очагу дают угли за один визит (15 углей за визит — приложение А)")]
        [Min(0)] public int HearthClicksPerVisit = 15;

        [Header("Бой")]
        [Min(0)] public int StrikeDamage = 10;
        [Tooltip("Защита: на сколько уменьшается входящий урон")]
        [Range(0f, 1f)] public float DefenseReduction = 0.5f;
        [Tooltip("Низкий огонь (n3): враги бьют сильнее на эту долю")]
        [Min(0)] public float LowFlameEnemyBonus = 0.25f;

        /// <summary>
        /// Builds a new object on every call. Edits made to the asset afterwards do not reach
        /// settings that were already created.
        /// </summary>
        public BalanceSettings ToSettings()
        {
            return new BalanceSettings
            {
                StartFlame = StartFlame,
                CorridorCost = CorridorCost,
                TrapDamage = TrapDamage,
                LowFlameThreshold = LowFlameThreshold,
                ChestEmbers = ChestEmbers,
                BossEmbers = BossEmbers,
                LootMultiplierPerDepth = LootMultiplierPerDepth,
                RestHeal = RestHeal,
                RestCost = RestCost,
                ReturnCostPerDepth = ReturnCostPerDepth,
                DeathLootLoss = DeathLootLoss
            };
        }

        /// <summary>
        /// Copies only the three combat fields. The low-flame threshold that decides when
        /// LowFlameEnemyBonus applies travels in BalanceSettings instead.
        /// </summary>
        public CombatSettings ToCombatSettings()
        {
            return new CombatSettings
            {
                StrikeDamage = StrikeDamage,
                DefenseReduction = DefenseReduction,
                LowFlameEnemyBonus = LowFlameEnemyBonus
            };
        }
    }
}

using System;

namespace Core.Economy
{
    /// <summary>
    /// Настройки баланса забега.
    /// </summary>
    public sealed class BalanceSettings
    {
        /// <summary>
        /// Starting flame before upgrades. ApplyTo raises this field in place, so applying it twice
        /// to the same object adds the Reserve bonus twice.
        /// </summary>
        public int StartFlame = 100;

        /// <summary>Цена шага в ещё не посещённый узел этажа.</summary>
        public int CorridorCost = 3;

        /// <summary>Сколько пламени снимает шип на входе.</summary>
        public int TrapDamage = 10;

        /// <summary>Доля от стартового пламени, ниже которой оно считается гаснущим.</summary>
        public float LowFlameThreshold = 0.3f;

        /// <summary>Бонус к трофеям этажа за каждый пройденный этаж: ×(1 + L·(глубина−1)).</summary>
        public float LootMultiplierPerDepth = 0.25f;

        /// <summary>Базовые угли за сундук (до множителя этажа).</summary>
        public int ChestEmbers = 30;

        /// <summary>Базовые угли за этаж босса.</summary>
        public int BossEmbers = 60;

        /// <summary>На сколько отдых восстанавливает пламя.</summary>
        public int RestHeal = 35;

        /// <summary>
        /// Embers paid to rest. Resting is refused while the run's loot is below this, so resting
        /// never drives loot negative.
        /// </summary>
        public int RestCost = 15;
        /// <summary>
        /// Flame per depth to walk home: at 2 per depth, returning from depth 3 costs 6.
        /// </summary>
        public float ReturnCostPerDepth = 2f;

        /// <summary>Доля трофеев, которая сгорает при смерти.</summary>
        public float DeathLootLoss = 0.5f;

        /// <summary>
        /// Extra share of chest embers, zero by default. 0.4 makes a chest pay ×1.4. Key upgrades
        /// add to it.
        /// </summary>
        public float ChestBonus;

        /// <summary>Множитель трофеев на глубине <paramref name="depth"/>.</summary>
        public float LootMultiplier(int depth) => 1f + LootMultiplierPerDepth * (depth - 1);

        /// <summary>Округление до целого, половины — от нуля.</summary>
        public static int Round(float value) => (int)Math.Round(value, MidpointRounding.AwayFromZero);
    }
}

/*
 * Describes one purchasable upgrade as fixed price and effect numbers, and supplies the built-in
 * catalogue. PriceOfLevel multiplies BasePrice by PriceGrowth once for each level above 1 and
 * rounds halves away from zero through BalanceSettings.Round. DesignDocument builds a fresh array
 * of definitions on every call.
 */
using System;
using System.Collections.Generic;

namespace Core.Economy
{
    /// <summary>Описание одного улучшения в костре. Дерево в игре — несколько этих записей.</summary>
    public sealed class UpgradeDefinition
    {
        public UpgradeDefinition(UpgradeId id, int basePrice, int maxLevel, float priceGrowth, float effectPerLevel)
        {
            Id = id;
            BasePrice = basePrice;
            MaxLevel = maxLevel;
            PriceGrowth = priceGrowth;
            EffectPerLevel = effectPerLevel;
        }

        public UpgradeId Id { get; }
        public int BasePrice { get; }
        public int MaxLevel { get; }
        public float PriceGrowth { get; }
        public float EffectPerLevel { get; }

        public int PriceOfLevel(int level)
        {
            // Only levels 1 through MaxLevel have a price; level 0 or anything past the cap
            // throws.
            if (level < 1 || level > MaxLevel) throw new ArgumentOutOfRangeException(nameof(level));
            // For Hearth (20, ×1.4), levels 1, 2 and 3 cost 20, 28 and 39.2→39. For Belt (90, ×2),
            // levels 1 and 2 cost 90 and 180.
            return BalanceSettings.Round(BasePrice * (float)Math.Pow(PriceGrowth, level - 1));
        }

        /// <summary>
        /// Улучшения из дизайн-документа. Эффект — за уровень.
        /// </summary>
        public static IReadOnlyList<UpgradeDefinition> DesignDocument()
        {
            // EffectPerLevel is multiplied by the owned level elsewhere, so each entry's unit
            // depends on the upgrade that reads it.
            return new[]
            {
                new UpgradeDefinition(UpgradeId.Hearth,      basePrice: 20,  maxLevel: 3, priceGrowth: 1.4f, effectPerLevel: 1f),
                new UpgradeDefinition(UpgradeId.Woodcutter,  basePrice: 50,  maxLevel: 5, priceGrowth: 1.4f, effectPerLevel: 4f),
                new UpgradeDefinition(UpgradeId.Sword,       basePrice: 40,  maxLevel: 5, priceGrowth: 1.4f, effectPerLevel: 1f),
                new UpgradeDefinition(UpgradeId.Shield,      basePrice: 100, maxLevel: 3, priceGrowth: 1.4f, effectPerLevel: 0.15f),
                new UpgradeDefinition(UpgradeId.Reserve,     basePrice: 50,  maxLevel: 5, priceGrowth: 1.4f, effectPerLevel: 10f),
                new UpgradeDefinition(UpgradeId.Rest,        basePrice: 80,  maxLevel: 3, priceGrowth: 1.4f, effectPerLevel: 5f),
                new UpgradeDefinition(UpgradeId.Lantern,     basePrice: 120, maxLevel: 3, priceGrowth: 1.4f, effectPerLevel: 0.5f),
                new UpgradeDefinition(UpgradeId.Key,         basePrice: 90,  maxLevel: 3, priceGrowth: 1.4f, effectPerLevel: 0.2f),
                new UpgradeDefinition(UpgradeId.Belt,        basePrice: 90,  maxLevel: 2, priceGrowth: 2f,   effectPerLevel: 1f),
            };
        }
    }
}

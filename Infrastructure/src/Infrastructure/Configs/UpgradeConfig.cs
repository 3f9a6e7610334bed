/*
 * Editor-created upgrade table: the base number of skill slots, plus one entry per upgrade with
 * name, description, base price, maximum level, price growth and effect per level. New assets get
 * entries built from UpgradeDefinition.DesignDocument, with names and descriptions joined in by
 * id. ToDefinitions turns the edited entries into UpgradeDefinition objects in list order. Find
 * returns the first entry with an id, or null.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Economy;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "UpgradeConfig", menuName = "Configs/Upgrade Config")]
    public class UpgradeConfig : ScriptableObject
    {
        [Header("Слоты приёмов")]
        [Tooltip("Слотов на старте (Мощный удар + 1 свободный)")]
        [Min(1)]
        public int BaseSkillSlots = 2;

        public List<Entry> Upgrades = DesignDocumentEntries();

        public IReadOnlyList<UpgradeDefinition> ToDefinitions() =>
            Upgrades.Select(e => new UpgradeDefinition(e.Id, e.BasePrice, e.MaxLevel, e.PriceGrowth, e.EffectPerLevel)).ToList();

        public Entry Find(UpgradeId id) => Upgrades.FirstOrDefault(e => e.Id == id);

        [System.Serializable]
        public class Entry
        {
            public UpgradeId Id;
            public string DisplayName;
            [TextArea] public string Description;
            [Min(0)] public int BasePrice;
            /// <summary>
            /// The defaults of 1 here and 1.4 for growth apply only to entries added in the
            /// inspector; the design-document entries overwrite both.
            /// </summary>
            [Min(1)] public int MaxLevel = 1;
            [Min(1)]
            [Tooltip("Рост цены за уровень: 1,4; у Пояса 2")]
            public float PriceGrowth = 1.4f;
            [Tooltip("Эффект одного уровня: +10 пламени, +1 урона, 0,15 защиты и т.д.")]
            public float EffectPerLevel;
        }

        /// <summary>Стартовый набор улучшений из дизайн-документа.</summary>
        private static List<Entry> DesignDocumentEntries()
        {
            // The keys must cover every id from DesignDocument; otherwise building the defaults
            // throws KeyNotFoundException.
            var texts = new Dictionary<UpgradeId, (string name, string desc)>
            {
                [UpgradeId.Hearth] = ("Очаг", "+1 уголь за каждый клик по очагу"),
                [UpgradeId.Woodcutter] = ("Дровосек", "+4 угля в минуту за уровень"),
                [UpgradeId.Sword] = ("Меч", "+1 к удару (усиливает и приёмы)"),
                [UpgradeId.Shield] = ("Щит", "+15% защиты (макс. 90%)"),
                [UpgradeId.Reserve] = ("Запас", "+10 стартового пламени"),
                [UpgradeId.Rest] = ("Привал", "+5 лечения на привале"),
                [UpgradeId.Lantern] = ("Фонарь", "−0,5 пламени за каждую глубину при возврате"),
                [UpgradeId.Key] = ("Ключ", "+20% углей из сундуков"),
                [UpgradeId.Belt] = ("Пояс", "+1 слот приёма (до 4)")
            };

            return UpgradeDefinition.DesignDocument()
                .Select(d => new Entry
                {
                    Id = d.Id,
                    DisplayName = texts[d.Id].name,
                    Description = texts[d.Id].desc,
                    BasePrice = d.BasePrice,
                    MaxLevel = d.MaxLevel,
                    PriceGrowth = d.PriceGrowth,
                    EffectPerLevel = d.EffectPerLevel
                })
                .ToList();
        }
    }
}

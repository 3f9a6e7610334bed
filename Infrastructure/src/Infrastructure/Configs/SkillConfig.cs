/*
 * Editor-created skill table: the starting skill, plus one entry per skill with its display text,
 * mentor price and combat numbers. New assets build the list from the combat definitions in
 * SkillDefinition.DesignDocument, joined by id with a local table of names, descriptions and
 * prices. Entry.ToDefinition turns an edited entry back into a SkillDefinition. Find returns the
 * first entry with a given id, or null.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using UnityEngine;

namespace Infrastructure.Configs
{
    [CreateAssetMenu(fileName = "SkillConfig", menuName = "Configs/Skill Config")]
    public class SkillConfig : ScriptableObject
    {
        [Tooltip("Приём, известный с начала; в новой игре он уже стоит в билде")]
        public SkillId StartingSkill = SkillId.PowerStrike;

        public List<Entry> Skills = DesignDocumentEntries();

        [System.Serializable]
        public class Entry
        {
            public SkillId Id;
            public string DisplayName;
            [TextArea] public string Description;
            [Tooltip("Цена в углях у наставника; 0 — известен с начала")]
            [Min(0)] public int Price;

            public SkillEffect Effect;
            [Min(0)] public int FlameCost;
            [Tooltip("Через сколько ходов можно снова; 0 — без перезарядки")]
            [Min(0)] public int Cooldown;
            [Tooltip("Урон при уроне удара 10 (растёт с «Мечом»)")]
            [Min(0)] public int Damage;
            [Tooltip("Лечение пламени (не растёт с «Мечом»)")]
            [Min(0)] public int Heal;
            public bool OncePerCombat;
            [Tooltip("Только для Добивания: цель погибает, если у неё осталось столько % здоровья или меньше")]
            [Range(0, 100)]
            [UnityEngine.Serialization.FormerlySerializedAs("FinisherThreshold")]
            public int FinisherHpPercent;

            /// <summary>
            /// Arguments are passed in constructor order: id, effect, flame cost, cooldown, damage,
            /// heal, once-per-combat, finisher percent. The name, description and price stay in the
            /// config.
            /// </summary>
            public SkillDefinition ToDefinition() =>
                new SkillDefinition(Id, Effect, FlameCost, Cooldown, Damage, Heal, OncePerCombat, FinisherHpPercent);
        }

        public Entry Find(SkillId id) => Skills.FirstOrDefault(e => e.Id == id);

        /// <summary>Приёмы по таблице дизайн-документа: текст, цена и поведение — отсюда.</summary>
        private static List<Entry> DesignDocumentEntries()
        {
            // Every id that DesignDocument yields needs a key here; otherwise the indexer throws
            // KeyNotFoundException while the default list is built.
            var texts = new Dictionary<SkillId, (string name, string desc, int price)>
            {
                [SkillId.PowerStrike] = ("Мощный удар", "25 урона одной цели", 0),
                [SkillId.Flash] = ("Вспышка", "14 урона всем врагам", 50),
                [SkillId.FlameBite] = ("Укус пламени", "15 урона одной цели и +5 пламени", 55),
                [SkillId.Stun] = ("Оглушение", "8 урона; цель пропускает действие в этом ходу", 70),
                [SkillId.Counter] = ("Контрудар", "Как Защита, и каждый напавший враг получает 12 урона", 65),
                [SkillId.Sacrifice] = ("Жертвенный огонь", "45 урона одной цели", 90),
                [SkillId.Finisher] = ("Добивание", "10 урона. Если у цели осталось 30% здоровья или меньше — она погибает", 50),
                [SkillId.Kindle] = ("Раздуть пламя", "Восстанавливает 15 пламени, тратит ход; один раз за бой", 65)
            };

            // Combat values are copied straight from each definition. The descriptions above quote
            // numbers such as 25 damage that are not read from it, so the two must be kept in step
            // by hand.
            return SkillDefinition.DesignDocument()
                .Select(d => new Entry
                {
                    Id = d.Id,
                    DisplayName = texts[d.Id].name,
                    Description = texts[d.Id].desc,
                    Price = texts[d.Id].price,
                    Effect = d.Effect,
                    FlameCost = d.FlameCost,
                    Cooldown = d.Cooldown,
                    Damage = d.Damage,
                    Heal = d.Heal,
                    OncePerCombat = d.OncePerCombat,
                    FinisherHpPercent = d.FinisherHpPercent
                })
                .ToList();
        }
    }
}

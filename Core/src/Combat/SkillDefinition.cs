/*
 * Describes one combat skill as read-only data and builds the set of eight skills, with a new
 * array on each call. Combat reads these values through a SkillSlot: it pays FlameCost, starts
 * Cooldown, picks the action by Effect and adds Heal.
 */
using System.Collections.Generic;

namespace Core.Combat
{
    /// <summary>
    /// Definicja skilla bojowego. Wartości liczbowe to demo.
    ///
    /// Definição de um skill de combate. Valores numéricos são demo.
    /// </summary>
    public sealed class SkillDefinition
    {
        /// <summary>
        /// Stores each argument as given; by default a skill has no heal, no once-per-combat limit
        /// and a finisher threshold of 0.
        /// </summary>
        public SkillDefinition(
            SkillId id,
            SkillEffect effect,
            int flameCost,
            int cooldown,
            int damage,
            int heal = 0,
            bool oncePerCombat = false,
            int finisherHpPercent = 0)
        {
            Id = id;
            Effect = effect;
            FlameCost = flameCost;
            Cooldown = cooldown;
            Damage = damage;
            Heal = heal;
            OncePerCombat = oncePerCombat;
            FinisherHpPercent = finisherHpPercent;
        }

        public SkillId Id { get; }
        public SkillEffect Effect { get; }
        /// <summary>Koszt w Ogniu skilla / Custo em Fogo do skill.</summary>
        public int FlameCost { get; }
        public int Cooldown { get; }
        public int Damage { get; }
        /// <summary>
        /// Applied after any effect, not only Heal, so FlameBite both deals damage and restores 5.
        /// </summary>
        public int Heal { get; }
        /// <summary>
        /// SkillSlot.IsReady stays false after the first use in a combat, even when the cooldown is
        /// over.
        /// </summary>
        public bool OncePerCombat { get; }
        /// <summary>
        /// Uses integer division, so a 45 HP enemy at 30% gives 1350 / 100 = 13.
        /// </summary>
        public int FinisherHpPercent { get; }

        /// <summary>Próg egzekucji w HP / Limiar de execução em HP.</summary>
        public int FinisherThresholdFor(int maxHp) => maxHp * FinisherHpPercent / 100;

        /// <summary>
        /// UseSkill rejects these effects without a live target; AllEnemies, Counter and Heal
        /// ignore the target.
        /// </summary>
        public bool NeedsTarget => Effect == SkillEffect.SingleTarget
            || Effect == SkillEffect.Stun
            || Effect == SkillEffect.Finisher;

        /// <summary>
        /// 8 skilli bojowych.
        /// /
        /// 8 skills de combate.
        /// </summary>
        public static IReadOnlyList<SkillDefinition> DesignDocument() => new[]
        {
            new SkillDefinition(SkillId.PowerStrike, SkillEffect.SingleTarget,  8, 0, 25),
            new SkillDefinition(SkillId.Flash,       SkillEffect.AllEnemies,   10, 2, 14),
            new SkillDefinition(SkillId.FlameBite,   SkillEffect.SingleTarget,  3, 4, 15, heal: 5),
            new SkillDefinition(SkillId.Stun,        SkillEffect.Stun,          9, 3,  8),
            new SkillDefinition(SkillId.Counter,     SkillEffect.Counter,       5, 2, 12),
            new SkillDefinition(SkillId.Sacrifice,   SkillEffect.SingleTarget, 18, 4, 45),
            new SkillDefinition(
                SkillId.Finisher, SkillEffect.Finisher, 3, 2, 10, finisherHpPercent: 30),
            new SkillDefinition(SkillId.Kindle,     SkillEffect.Heal,           0, 0,  0, heal: 15,
                oncePerCombat: true),
        };
    }
}

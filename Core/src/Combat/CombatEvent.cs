/*
 * An immutable value that carries one combat occurrence to the presentation layer: its kind, plus
 * an optional enemy, amount, ember count and skill.
 */
namespace Core.Combat
{
    /// <summary>
    /// Событие боя для слоя представления.
    /// </summary>
    public readonly struct CombatEvent
    {
        /// <summary>
        /// Every argument except the type is optional, so an event that does not use a field leaves
        /// it null or zero.
        /// </summary>
        public CombatEvent(CombatEventType type, Enemy enemy = null, int amount = 0, int embers = 0, SkillDefinition skill = null)
        {
            Type = type;
            Enemy = enemy;
            Amount = amount;
            Embers = embers;
            Skill = skill;
        }

        public CombatEventType Type { get; }
        public Enemy Enemy { get; }
        public int Amount { get; }
        public int Embers { get; }
        public SkillDefinition Skill { get; }
    }
}

namespace Core.Combat
{
    /// <summary>
    /// Efekt skilla.
    /// /
    /// Efeito do skill.
    /// </summary>
    public enum SkillEffect
    {
        SingleTarget,
        AllEnemies,
        Stun,
        Counter,
        Finisher,
        /// <summary>
        /// Heal does nothing in the effect switch. Healing comes from the Heal amount, which any
        /// effect may carry.
        /// </summary>
        Heal
    }

    /// <summary>Akcja bazowa. / Ação base.</summary>
    public enum HeroAction
    {
        Strike,
        /// <summary>
        /// Combat treats every action other than Strike as Defend.
        /// </summary>
        Defend
    }

    /// <summary>Jeden z ośmiu skilli. / Um dos oito skills.</summary>
    public enum SkillId
    {
        PowerStrike,
        Flash,
        FlameBite,
        Stun,
        Counter,
        Sacrifice,
        Finisher,
        Kindle
    }
}

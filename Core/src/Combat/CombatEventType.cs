namespace Core.Combat
{
    /// <summary>Rodzaj zdarzenia walki. / Tipo de evento do combate.</summary>
    public enum CombatEventType
    {
        HeroHit,
        HeroDefended,
        HeroHealed,
        SkillUsed,
        EnemyStunned,
        /// <summary>
        /// EnemyKilled carries the flame reward and the coal count as its two numbers.
        /// </summary>
        EnemyKilled,
        EnemyAttacked,
        EnemyCharged,
        EnemyStole,
        EnemySkipped,
        CounterHit
    }

    /// <summary>Wynik walki. / Resultado do combate.</summary>
    public enum CombatOutcome
    {
        /// <summary>
        /// InProgress is the zero value, so a new Combat starts in progress.
        /// </summary>
        InProgress,
        Victory,
        HeroDied
    }
}

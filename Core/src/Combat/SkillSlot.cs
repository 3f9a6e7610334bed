namespace Core.Combat
{
    /// <summary>
    /// Slot w pasku akcji — definicja plus cooldown.
    ///
    /// Slot de ação na barra — definição + cooldown.
    /// </summary>
    public sealed class SkillSlot
    {
        internal SkillSlot(SkillDefinition definition, int index)
        {
            Definition = definition;
            Index = index;
        }

        public SkillDefinition Definition { get; }
        public int Index { get; }
        public int CooldownLeft { get; internal set; }
        public bool UsedThisCombat { get; internal set; }
        /// <summary>
        /// A slot is ready once its cooldown is spent and, for once-per-fight skills, before its
        /// first use. Slots are rebuilt for each fight.
        /// </summary>
        public bool IsReady => CooldownLeft <= 0
            && !(Definition.OncePerCombat && UsedThisCombat);
    }
}

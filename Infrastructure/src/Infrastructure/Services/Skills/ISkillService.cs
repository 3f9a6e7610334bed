/*
 * Manages skills outside combat: the catalogue of skill entries, buying and learning, and a
 * loadout of equipped skills alongside a Slots count. It raises Changed for listeners.
 */
using System;
using System.Collections.Generic;
using Core.Combat;
using Core.Economy;
using Infrastructure.Configs;
using Infrastructure.Services.Progress;
using Zenject;

namespace Infrastructure.Services.Skills
{
    /// <summary>
    /// Навыки вне боя: покупка навыков и набор слотов, с которым идут в бой.
    /// </summary>
    public interface ISkillService
    {
        IReadOnlyList<SkillConfig.Entry> All { get; }
        SkillConfig.Entry Info(SkillId id);

        bool IsStarting(SkillId id);
        bool IsLearned(SkillId id);
        bool CanBuy(SkillId id);
        bool TryBuy(SkillId id);

        int Slots { get; }
        IReadOnlyList<SkillId> Loadout { get; }
        bool IsEquipped(SkillId id);
        bool HasFreeSlot { get; }
        bool ToggleEquipped(SkillId id);

        /// <summary>
        /// Returns the loadout as Core.Combat SkillDefinition objects for use in a fight.
        /// </summary>
        IReadOnlyList<SkillDefinition> LoadoutDefinitions();

        event Action Changed;
    }
}

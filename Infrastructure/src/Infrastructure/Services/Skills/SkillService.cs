/*
 * Tracks which combat skills the player has bought and which are equipped, storing both as
 * skill-name strings in the save's progress lists. Purchases spend embers through the progress
 * service. The slot count comes from the upgrade service, capped at MaxSlots, and upgrade changes
 * are re-raised as this service's Changed event. The stored loadout list is treated as raw input:
 * every read filters it down to learned, parseable, unique entries within the slot count. The
 * starting skill is inserted once, on first access. Each successful purchase or toggle saves
 * immediately and then raises Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using Infrastructure.Configs;
using Infrastructure.Services.Progress;
using Infrastructure.Services.SaveLoad;
using Infrastructure.Services.Upgrades;

namespace Infrastructure.Services.Skills
{
    /// <summary>
    /// Приёмы на искры. Покупка — в Save.Progress.LearnedSkills, колода — в Save.Progress.Loadout.
    /// </summary>
    public class SkillService : ISkillService
    {
        private const int MaxSlots = 4;

        private readonly ISaveService _save;
        private readonly IProgressService _progress;
        private readonly IUpgradeService _upgrades;
        private readonly SkillConfig _config;

        public SkillService(
            ISaveService save,
            IProgressService progress,
            IUpgradeService upgrades,
            SkillConfig config
        )
        {
            _save = save;
            _progress = progress;
            _upgrades = upgrades;
            _config = config;

            // Slots depends on upgrades, so forwarding this event lets listeners refresh when the
            // slot count may have changed.
            _upgrades.Changed += () => Changed?.Invoke();
        }

        public event Action Changed;

        public IReadOnlyList<SkillConfig.Entry> All => _config.Skills;

        public SkillConfig.Entry Info(SkillId id) => _config.Find(id);

        private List<string> Learned => _save.Data.Progress.LearnedSkills;
        private List<string> Equipped => _save.Data.Progress.Loadout;

        public bool IsStarting(SkillId id) => id == _config.StartingSkill;
        /// <summary>
        /// The starting skill counts as learned without being stored in LearnedSkills.
        /// </summary>
        public bool IsLearned(SkillId id) => IsStarting(id) || Learned.Contains(id.ToString());

        public bool CanBuy(SkillId id)
        {
            SkillConfig.Entry entry = Info(id);
            return entry != null && !IsLearned(id) && _progress.Embers >= entry.Price;
        }

        public bool TryBuy(SkillId id)
        {
            // TrySpend must still succeed after CanBuy, so a failed spend leaves the learned list
            // untouched.
            if (!CanBuy(id) || !_progress.TrySpend(Info(id).Price))
            {
                return false;
            }

            Learned.Add(id.ToString());
            _save.Save();
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Example: with 6 slots from upgrades the cap gives 4; with 2 it gives 2.
        /// </summary>
        public int Slots => Math.Min(MaxSlots, _upgrades.SkillSlots);

        /// <summary>
        /// Колода по порядку сохранённых записей, не больше числа слотов;
        /// битые, неизученные и повторные записи молча выпадают.
        /// </summary>
        public IReadOnlyList<SkillId> Loadout
        {
            get
            {
                EnsureDefaultLoadout();

                var result = new List<SkillId>();
                foreach (string name in Equipped)
                {
                    // The limit is checked first, so with 2 slots and stored A, B, C (all learned
                    // and distinct), only A and B come back.
                    if (result.Count >= Slots)
                    {
                        break;
                    }

                    if (Enum.TryParse(name, out SkillId id) && IsLearned(id) && !result.Contains(id))
                    {
                        result.Add(id);
                    }
                }

                return result;
            }
        }

        public bool IsEquipped(SkillId id) => Loadout.Contains(id);

        public bool HasFreeSlot => Loadout.Count < Slots;

        public bool ToggleEquipped(SkillId id)
        {
            if (!IsLearned(id))
            {
                return false;
            }

            EnsureDefaultLoadout();
            string entry = id.ToString();

            if (IsEquipped(id))
            {
                Equipped.Remove(entry);
            }
            else
            {
                // HasFreeSlot counts only filtered entries, so junk strings in the stored list do
                // not take up a slot.
                if (!HasFreeSlot)
                {
                    return false;
                }

                // Removing before adding clears a leftover copy, so the skill sits once, at the
                // end of the list.
                Equipped.Remove(entry);
                Equipped.Add(entry);
            }

            _save.Save();
            Changed?.Invoke();
            return true;
        }

        // Первый вход: стартовый приём встаёт в билд, колода отмечается как инициализированная и сохраняется.
        private void EnsureDefaultLoadout()
        {
            ProgressData progress = _save.Data.Progress;
            if (progress.LoadoutInitialized)
            {
                return;
            }

            // The starting skill goes to the front only if absent. The flag makes this run once
            // per progress, so a player who unequips it later is not forced to re-equip it;
            // ResetProgress clears the flag.
            if (!Equipped.Contains(_config.StartingSkill.ToString()))
                Equipped.Insert(0, _config.StartingSkill.ToString());
            progress.LoadoutInitialized = true;
            _save.Save();
        }

        /// <summary>Определения приёмов — только то, что в боевом наборе.</summary>
        public IReadOnlyList<SkillDefinition> LoadoutDefinitions() =>
            Loadout
                .Select(Info)
                .Where(e => e != null)
                .Select(e => e.ToDefinition())
                .ToList();
    }
}

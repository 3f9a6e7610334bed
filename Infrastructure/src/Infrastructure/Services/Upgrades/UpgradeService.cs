/*
 * Buys upgrade levels with embers and stores each level in the save's progress as an id string and
 * a count. Definitions from the config are indexed by id once, in the constructor. UpgradeEffects
 * receives them together with GetLevel, so effects can read the current saved levels. An upgrade
 * with no saved entry is at level 0. An id with no definition has max level 0, so it counts as
 * maxed and cannot be bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Economy;
using Infrastructure.Configs;
using Infrastructure.Services.Progress;
using Infrastructure.Services.SaveLoad;

namespace Infrastructure.Services.Upgrades
{
    /// <summary>
    /// Прокачка улучшений на искры. Уровни лежат в Save.Progress, эффекты — рантайм Core.Economy.UpgradeEffects.
    /// </summary>
    public class UpgradeService : IUpgradeService
    {
        private readonly ISaveService _save;
        private readonly IProgressService _progress;
        private readonly UpgradeConfig _config;
        private readonly Dictionary<UpgradeId, UpgradeDefinition> _definitions;

        public UpgradeService(
            ISaveService save,
            IProgressService progress,
            UpgradeConfig config
        )
        {
            _save = save;
            _progress = progress;
            _config = config;
            // ToDictionary throws if the config defines the same id twice.
            _definitions = config.ToDefinitions().ToDictionary(d => d.Id);
            Effects = new UpgradeEffects(_definitions.Values, GetLevel);
        }

        public event Action Changed;

        public UpgradeEffects Effects { get; }

        public int SkillSlots => Effects.SkillSlots(_config.BaseSkillSlots);

        public int GetLevel(UpgradeId id) => Find(id)?.Level ?? 0;

        public int MaxLevel(UpgradeId id) =>
            _definitions.TryGetValue(id, out UpgradeDefinition d) ? d.MaxLevel : 0;

        public bool IsMaxed(UpgradeId id) => GetLevel(id) >= MaxLevel(id);

        public int NextPrice(UpgradeId id) =>
            IsMaxed(id) ? -1 : _definitions[id].PriceOfLevel(GetLevel(id) + 1);

        public bool CanBuy(UpgradeId id) => !IsMaxed(id) && _progress.Embers >= NextPrice(id);

        public bool TryBuy(UpgradeId id)
        {
            if (!CanBuy(id) || !_progress.TrySpend(NextPrice(id)))
            {
                return false;
            }

            UpgradeLevel entry = Find(id);
            // An entry is created only on the first purchase, so a new entry goes from 0 to level
            // 1.
            if (entry == null)
            {
                entry = new UpgradeLevel { Id = id.ToString() };
                _save.Data.Progress.Upgrades.Add(entry);
            }

            entry.Level++;
            _save.Save();
            Changed?.Invoke();
            return true;
        }

        /// <summary>Описание для вкладки (название, описание, формула, цены по уровням).</summary>
        public UpgradeConfig.Entry Info(UpgradeId id) => _config.Find(id);

        private UpgradeLevel Find(UpgradeId id)
        {
            string key = id.ToString();
            return _save.Data.Progress.Upgrades.FirstOrDefault(u => u.Id == key);
        }
    }
}

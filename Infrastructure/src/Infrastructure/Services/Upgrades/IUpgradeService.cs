/*
 * Upgrade shop contract. For each UpgradeId it gives the level, maximum, next price and a purchase
 * call. Overall it exposes the combined UpgradeEffects and the skill slot count.
 */
using System;
using Core.Economy;
using Infrastructure.Configs;

namespace Infrastructure.Services.Upgrades
{
    public interface IUpgradeService
    {
        int GetLevel(UpgradeId id);
        int MaxLevel(UpgradeId id);
        bool IsMaxed(UpgradeId id);

        int NextPrice(UpgradeId id);
        bool CanBuy(UpgradeId id);
        bool TryBuy(UpgradeId id);

        UpgradeConfig.Entry Info(UpgradeId id);
        UpgradeEffects Effects { get; }
        int SkillSlots { get; }

        event Action Changed;
    }
}

/*
 * Identifies each tutorial tip that ITutorialService shows and completes, covering the village,
 * the dungeon map, fights and room types.
 */
namespace Infrastructure.Configs
{
    /// <summary>Обучающие подсказки.</summary>
    public enum TutorialTip
    {
        VillageIntro,
        LoadoutIntro,
        UpgradeAffordable,
        AfterFirstDeath,
        MapIntro,
        FirstFight,
        FirstCharge,
        FirstSteal,
        FirstChest,
        FirstTrap,
        FirstRest,
        FirstStairs,
        FlameBar,
        FightActions,
        HearthClick
    }
}

using Core.Dungeon;
using Core.Economy;
using Xunit;

namespace Game.Tests.Core
{
    public class DungeonRunTests
    {
        [Fact]
        public void NewNodeCostsCorridorAndVisitedNodeIsFree()
        {
            var (run, room) = CoreTestRuns.NextTo(RoomType.Fight);
            // Entering an unvisited node costs the corridor, 3 by default, while going back to a
            // visited node is free.
            Assert.Equal(3, run.MoveCost(room));
            Assert.True(run.MoveTo(room));
            Assert.Equal(97, run.Flame);
            Assert.Equal(0, run.MoveCost(run.Floor.Entrance));
            Assert.True(run.MoveTo(run.Floor.Entrance));
            Assert.Equal(97, run.Flame);
            Assert.False(run.MoveTo(run.Current), "не сосед");
        }

        [Fact]
        public void ChestPaysEmbersWithKeyBonusOnce()
        {
            var (run, chest) = CoreTestRuns.NextTo(RoomType.Chest, new BalanceSettings { ChestBonus = 0.2f });
            run.MoveTo(chest);
            Assert.True(run.ResolveRoom());
            // The chest pays 30 by default, as the death test below shows, and ChestBonus 0.2
            // makes it 30 × 1.2 = 36.
            Assert.Equal(36, run.Loot);
            Assert.False(run.ResolveRoom());
            Assert.Equal(1, run.RoomsCleared);
        }

        [Fact]
        public void TrapBurnsFlameAndCanKill()
        {
            var (run, trap) = CoreTestRuns.NextTo(RoomType.Trap);
            run.MoveTo(trap);
            run.ResolveRoom();
            // 87 = 100 − 3 for the corridor − 10 for the trap.
            Assert.Equal(87, run.Flame);

            var (dying, deadly) = CoreTestRuns.NextTo(RoomType.Trap, null, 13);
            dying.MoveTo(deadly);
            // At 13 flame, the corridor leaves 10 and the trap takes the rest. The trap still
            // counts as a cleared room.
            dying.ResolveRoom();
            Assert.Equal(RunStatus.Dead, dying.Status);
            Assert.Equal(1, dying.Result.RoomsCleared);
        }

        [Fact]
        public void RestNeedsEmbersHealsToCapAndSkipClearsTheRoom()
        {
            var (poor, fire) = CoreTestRuns.NextTo(RoomType.Rest);
            poor.MoveTo(fire);
            // The rest is refused because this run has no embers yet.
            Assert.False(poor.Rest());

            var (run, rest) = CoreTestRuns.NextTo(RoomType.Rest, new BalanceSettings { RestCost = 0, CorridorCost = 50 });
            run.MoveTo(rest);
            Assert.True(run.Rest());
            // CorridorCost 50 leaves 50 flame, so the heal has room, and RestCost 0 lets it go
            // ahead without embers.
            Assert.Equal(85, run.Flame);

            // Skipping still clears the fire, so neither Rest nor SkipRest is accepted afterwards.
            Assert.True(poor.SkipRest());
            Assert.Equal(97, poor.Flame);
            Assert.False(poor.Rest());
            Assert.False(poor.SkipRest());
        }

        [Fact]
        public void StairsLeadDeeperAndReturnCostGrowsWithDepth()
        {
            var run = CoreTestRuns.New(7);
            // Seed 7 starts away from the stairs, so descending is refused there.
            Assert.False(run.Descend());
            run = CoreTestRuns.AtStairs(new BalanceSettings { ReturnCostPerDepth = 2.5f });
            // At 2.5 per depth, depth 1 gives 2 (2.5 → 2) and depth 2 gives 5.
            Assert.Equal(2, run.ReturnCost);
            Assert.True(run.Descend());
            Assert.Equal(2, run.Depth);
            Assert.Same(run.Floor.Entrance, run.Current);
            Assert.Equal(5, run.ReturnCost);

            var flame = run.Flame;
            run.ReturnToHearth();
            Assert.Equal(RunStatus.Returned, run.Status);
            Assert.Equal(flame - 5, run.Result.FlameLeft);
        }

        [Fact]
        public void DeathOnTheWayHomeBurnsHalfTheLoot()
        {
            var (run, chest) = CoreTestRuns.NextTo(RoomType.Chest, null, 5);
            RunResult result = null;
            run.Finished += r => result = r;
            run.MoveTo(chest);
            run.ResolveRoom();
            run.ReturnToHearth();

            // With too little flame for the way home, the run dies and half of the 30 embers burn,
            // leaving 15 kept.
            Assert.Equal(RunStatus.Dead, result.Status);
            Assert.Equal(30, result.EmbersCollected);
            Assert.Equal(15, result.EmbersKept);
            Assert.Equal(15, result.EmbersLost);
            Assert.Equal(0, result.FlameLeft);
        }

        [Fact]
        public void BossWinEndsRunAsVictoryKeepingAllLoot()
        {
            var run = CoreTestRuns.AtBoss();
            Assert.True(run.IsBossDepth);
            // On the boss depth an ordinary fight win is refused. Only WinBoss ends the run,
            // keeping all 60 embers and allowing no further moves.
            Assert.False(run.WinFight(5, 5));
            Assert.True(run.WinBoss());
            Assert.Equal(RunStatus.Victory, run.Status);
            Assert.Equal(60, run.Result.EmbersKept);
            Assert.False(run.MoveTo(run.Floor.Entrance));
        }

        [Fact]
        public void InvulnerableRunSpendsNoFlame()
        {
            var (run, trap) = CoreTestRuns.NextTo(RoomType.Trap, null, 1);
            run.Invulnerable = true;
            run.MoveTo(trap);
            run.ResolveRoom();
            run.ReturnToHearth();
            Assert.Equal(RunStatus.Returned, run.Status);
            // On an invulnerable run, the corridor, the trap and the return all leave the single
            // point of flame untouched.
            Assert.Equal(1, run.Flame);
        }
    }
}

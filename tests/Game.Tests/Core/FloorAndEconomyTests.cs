using System;
using System.Linq;
using Core.Combat;
using Core.Dungeon;
using Core.Economy;
using Xunit;

namespace Game.Tests.Core
{
    public class FloorGeneratorTests
    {
        [Fact]
        public void BadSettingsAreRefused()
        {
            Assert.Throws<ArgumentException>(() => new FloorGenerator(new FloorGenerationSettings { MinRooms = 0 }));
            Assert.Throws<ArgumentException>(() => new FloorGenerator(new FloorGenerationSettings { MinRooms = 3, MaxRooms = 2 }));
            // MinStairsDistance 6 is refused when the other settings are left at their defaults.
            Assert.Throws<ArgumentException>(() => new FloorGenerator(new FloorGenerationSettings { MinStairsDistance = 6 }));
            Assert.Throws<ArgumentException>(() => new FloorGenerator(new FloorGenerationSettings { BossDepth = 0 }));
            Assert.Throws<ArgumentException>(() => new FloorGenerator(new FloorGenerationSettings { FightWeight = 0, ChestWeight = 0, RestWeight = 0, TrapWeight = 0 }));
            // Depths start at 1, so depth 0 throws.
            Assert.Throws<ArgumentOutOfRangeException>(() => new FloorGenerator(new FloorGenerationSettings()).Generate(0, 1));
        }

        [Fact]
        public void FloorsKeepStairsDistanceCapsAndAFight()
        {
            // Fights have zero weight and traps a cap of 0, yet every floor must still hold a
            // fight and no trap.
            var generator = new FloorGenerator(new FloorGenerationSettings
            {
                MinStairsDistance = 3, FightWeight = 0, ChestWeight = 1, TrapWeight = 1, MaxChests = 1, MaxTraps = 0,
            });
            for (var seed = 0; seed < 200; seed++)
            {
                var floor = generator.Generate(2, seed);
                var rooms = floor.Nodes.Where(n => n.IsRoom).ToList();
                Assert.True(floor.Distance(floor.Entrance, floor.Exit) >= 3);
                Assert.True(floor.HasStairs);
                Assert.True(rooms.Count(n => n.Type == RoomType.Chest) <= 1);
                Assert.DoesNotContain(rooms, n => n.Type == RoomType.Trap);
                Assert.Contains(rooms, n => n.Type == RoomType.Fight);
                Assert.All(floor.Path, n => Assert.True(n.IsOnPath));
            }
        }

        [Fact]
        public void SameSeedGivesSameFloorAndBossDepthGivesBossRoom()
        {
            var generator = new FloorGenerator(new FloorGenerationSettings { BossDepth = 3 });
            // The shape covers each node's layer, row and neighbours, so equal strings mean the
            // same floor.
            string Shape(Floor f) => string.Join(",", f.Nodes.Select(n => $"{n}:{n.Layer}:{n.Row}:{string.Join("/", n.Neighbours.Select(x => x.Id))}"));
            Assert.Equal(Shape(generator.Generate(1, 42)), Shape(generator.Generate(1, 42)));

            // Depth 4 lies past BossDepth 3 and still gives a boss floor: two nodes, with the exit
            // as the boss room.
            var boss = generator.Generate(4, 42);
            Assert.True(boss.IsBossFloor);
            Assert.Equal(2, boss.Nodes.Count);
            Assert.Equal(RoomType.Boss, boss.Exit.Type);
        }

        [Fact]
        public void EncounterPickIsStablePerNodeAndEmptyOptionsGiveNone()
        {
            var run = CoreTestRuns.New(5);
            var node = run.Current.Neighbours[0];
            var index = EncounterPicker.PickIndex(4, run.Floor, node);
            Assert.InRange(index, 0, 3);
            // The pick depends only on the floor and the node, so a fresh run with seed 5 picks
            // the same index. With no options the pick is -1.
            Assert.Equal(index, EncounterPicker.PickIndex(4, CoreTestRuns.New(5).Floor, node));
            Assert.Equal(-1, EncounterPicker.PickIndex(0, run.Floor, node));

            var (fightRun, fight) = CoreTestRuns.NextTo(RoomType.Fight);
            Assert.True(EncounterPicker.HasEnemies(fight));
            // The run's starting node has no enemies.
            Assert.False(EncounterPicker.HasEnemies(fightRun.Current));
        }
    }

    public class EconomyTests
    {
        [Fact]
        public void PriceGrowsByLevelWithinMax()
        {
            var lantern = UpgradeDefinition.DesignDocument().Single(d => d.Id == UpgradeId.Woodcutter);
            // Each level costs 1.4 times the last: 50, 70, 98. Levels 0 and 6 throw.
            Assert.Equal(new[] { 50, 70, 98 }, new[] { 1, 2, 3 }.Select(lantern.PriceOfLevel));
            Assert.Throws<ArgumentOutOfRangeException>(() => lantern.PriceOfLevel(6));
            Assert.Throws<ArgumentOutOfRangeException>(() => lantern.PriceOfLevel(0));
        }

        [Fact]
        public void UpgradesApplyToRunAndCombatSettings()
        {
            var effects = new UpgradeEffects(UpgradeDefinition.DesignDocument(), id => 3);
            var balance = new BalanceSettings();
            effects.ApplyTo(balance);
            Assert.Equal(130, balance.StartFlame);
            Assert.Equal(50, balance.RestHeal);
            Assert.Equal(0.5f, balance.ReturnCostPerDepth, 3);
            Assert.Equal(0.6f, balance.ChestBonus, 3);
            Assert.Equal(12f, effects.EmbersPerMinute);
            // With every upgrade at level 3, a base of 2 skill slots becomes 5.
            Assert.Equal(5, effects.SkillSlots(2));

            var combat = new CombatSettings { StrikeDamage = 5 };
            new UpgradeEffects(UpgradeDefinition.DesignDocument(), id => id == UpgradeId.Sword ? 2 : 5).ApplyTo(combat);
            // Sword at level 2 raises StrikeDamage from 5 to 7, one point per level.
            Assert.Equal(7, combat.StrikeDamage);
            Assert.Equal(1.4f, combat.SkillDamageMultiplier, 3);
            Assert.Equal(0.9f, combat.DefenseReduction, 3);
        }

        [Fact]
        public void IdleIncomeCarriesItsRemainderAndIgnoresABackwardClock()
        {
            var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // 2.5 minutes at 1 per minute pay 2, and the tick moves only 2 minutes, so the half
            // minute carries over.
            Assert.Equal(2, IdleIncome.Collect(start, start.AddMinutes(2.5), 1f, out var tick));
            Assert.Equal(start.AddMinutes(2), tick);
            // The carried half minute plus the next half pays 1 more at minute 3.
            Assert.Equal(1, IdleIncome.Collect(tick, start.AddMinutes(3), 1f, out tick));
            // A clock earlier than the tick pays nothing and keeps the tick.
            Assert.Equal(0, IdleIncome.Collect(tick, start, 1f, out var kept));
            Assert.Equal(tick, kept);
            // A rate of 0 pays nothing.
            Assert.Equal(0, IdleIncome.Collect(start, start.AddHours(1), 0f, out _));
        }
    }
}

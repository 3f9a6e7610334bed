using System;
using System.Linq;
using Core.Dungeon;
using Core.Economy;

namespace Game.Tests.Core
{
    /// <summary>Забеги для тестов правил: первый сид, у входа которого есть нужная комната.</summary>
    internal static class CoreTestRuns
    {
        public static DungeonRun New(int seed = 1, BalanceSettings balance = null, FloorGenerationSettings settings = null, int flame = 100)
            => new DungeonRun(new FloorGenerator(settings ?? new FloorGenerationSettings()), balance ?? new BalanceSettings(), seed, flame);

        public static (DungeonRun run, FloorNode room) NextTo(RoomType type, BalanceSettings balance = null, int flame = 100)
        {
            // Seeds are tried in order from 0 to 999, so a call always returns the same seed. If
            // no seed has such a neighbour, the call throws.
            for (var seed = 0; seed < 1000; seed++)
            {
                var run = New(seed, balance, null, flame);
                var room = run.Current.Neighbours.FirstOrDefault(n => n.Type == type);
                if (room != null) return (run, room);
            }
            throw new InvalidOperationException("Нет такого этажа: " + type);
        }

        public static DungeonRun AtStairs(BalanceSettings balance = null)
        {
            var run = New(7, balance);
            // Walks the marked path of seed 7 until the stairs, stopping early if a move is
            // refused.
            while (!run.IsAtStairs && run.MoveTo(run.NextOnPath())) { }
            return run;
        }

        public static DungeonRun AtBoss(int flame = 100)
        {
            // BossDepth 1 makes the very first floor the boss floor, whose exit is the boss room.
            var run = New(3, null, new FloorGenerationSettings { BossDepth = 1 }, flame);
            run.MoveTo(run.Floor.Exit);
            return run;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using Core.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Dungeon.Rooms;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Progress;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class DungeonTests
    {
        /// <summary>Floors whose rooms are all of one type, but the one fight every floor has.</summary>
        private static DungeonScene Only(RoomType type)
        {
            var scene = new DungeonScene();
            var floors = scene.Floors;
            floors.FightWeight = type == RoomType.Fight ? 1 : 0;
            floors.ChestWeight = type == RoomType.Chest ? 1 : 0;
            floors.RestWeight = type == RoomType.Rest ? 1 : 0;
            floors.TrapWeight = type == RoomType.Trap ? 1 : 0;
            floors.MaxChests = floors.MaxRests = floors.MaxTraps = -1;
            return scene;
        }

        [Fact]
        public void MapMovesToNeighboursForFlameAndRefusesOtherClicks()
        {
            var scene = Only(RoomType.Chest);
            scene.Balance.StartFlame = 20;
            scene.Balance.CorridorCost = 8;
            var said = new List<string>();
            using var game = scene.Boot(r => r.Current.Neighbours.Count(n => n.Type == RoomType.Chest) > 1).Game;
            const string lowFlame = "«Темнота подходит ближе. Она любопытна».";
            game.Resolve<INarrator>().Spoke += line => { if (line.Text == lowFlame) said.Add(line.Text); };
            var run = scene.Run;
            var entrance = run.Current;
            Assert.StartsWith("20<", scene.Flame.text);
            Assert.Equal("Глубина 1", scene.Depth.text);

            scene.Click(entrance);
            Assert.Same(entrance, run.Current);
            var chest = scene.Neighbour(RoomType.Chest);
            scene.Click(chest);
            Assert.Same(chest, run.Current);
            Assert.StartsWith("12<", scene.Flame.text);
            Assert.Empty(said);

            Object.FindAnyObjectByType<ChestView>().Click();
            scene.Click(entrance);
            Assert.Same(chest, run.Current);
            game.Frames(40);
            Assert.Equal("30", scene.Embers.text);

            scene.Click(entrance);
            Assert.Same(entrance, run.Current);
            Assert.Equal(12, run.Flame);
            scene.Click(entrance.Neighbours.Last(n => n.Type == RoomType.Chest));
            Assert.Equal(4, run.Flame);
            Assert.Equal(new[] { lowFlame }, said);
            scene.Click(entrance);
            Assert.Same(entrance, run.Current);
            Assert.Single(said);
        }

        [Fact]
        public void TrapsHurtAndRestHealsForItsCostOrIsSkipped()
        {
            var traps = Only(RoomType.Trap);
            using (var game = traps.Boot(RoomType.Trap).Game)
            {
                traps.Click(traps.Neighbour(RoomType.Trap));
                game.Frames();
                Assert.Equal(100 - 3 - 10, traps.Run.Flame);
                Assert.Equal(1, traps.Run.RoomsCleared);
            }

            var rests = Only(RoomType.Rest);
            rests.Balance.CorridorCost = 40;
            using (var game = rests.Boot(RoomType.Rest).Game)
            {
                var run = rests.Run;
                rests.Click(rests.Neighbour(RoomType.Rest));
                Assert.True(rests.Rest.activeSelf);
                Assert.False(rests.Rest.transform.Find("Rest").GetComponent<Button>().interactable);
                rests.Rest.transform.Find("Skip").GetComponent<Button>().Click();
                Assert.True(run.Current.IsCleared);
                Assert.Equal(60, run.Flame);
            }

            rests = Only(RoomType.Rest);
            rests.Balance.CorridorCost = 40;
            rests.Balance.RestCost = 0;
            using (var game = rests.Boot(RoomType.Rest).Game)
            {
                rests.Click(rests.Neighbour(RoomType.Rest));
                rests.Rest.transform.Find("Rest").GetComponent<Button>().Click();
                Assert.Equal(95, rests.Run.Flame);
                Assert.False(rests.Rest.activeSelf);
            }
        }

        [Fact]
        public void StairsLeadDeeperOrHomeForTheReturnCost()
        {
            var scene = new DungeonScene();
            scene.Game.Config.OneHitKill = true;
            scene.Floors.MinRooms = scene.Floors.MaxRooms = 1;
            scene.Floors.MinStairsDistance = 1;
            using var game = scene.Boot().Game;
            var run = scene.Run;
            foreach (var step in run.Floor.Path.Skip(1))
            {
                scene.Click(step);
                Assert.True(scene.FightOut());
            }
            Assert.True(scene.Stairs.activeSelf);
            scene.Stairs.transform.Find("Deeper").GetComponent<Button>().Click();
            game.Frames();
            Assert.Equal(2, run.Depth);
            Assert.Equal("Глубина 2", scene.Depth.text);

            foreach (var step in run.Floor.Path.Skip(1))
            {
                scene.Click(step);
                Assert.True(scene.FightOut());
            }
            var flame = run.Flame;
            var loot = run.Loot;
            scene.Stairs.transform.Find("Return").GetComponent<Button>().Click();
            Assert.Equal(RunStatus.Returned, game.Resolve<Infrastructure.Services.Run.IRunService>().LastResult.Status);
            Assert.Equal(flame - 4, game.Resolve<Infrastructure.Services.Run.IRunService>().LastResult.FlameLeft);
            Assert.True(game.Resolve<GameStateMachine>().IsIn<VillageState>());
            game.Frames(3);
            Assert.Equal("Game", SceneManager.GetActiveScene().name);
            Assert.Equal(loot, game.Resolve<IProgressService>().Embers);
        }

        [Fact]
        public void FightsByKeysButtonsAndTargetsWithEnemyTurnsAfterTheDelay()
        {
            var scene = Only(RoomType.Fight);
            using var game = scene.Boot(RoomType.Fight).Game;
            var save = game.Resolve<Infrastructure.Services.SaveLoad.ISaveService>();
            save.Data.Progress.LearnedSkills.Add("Flash");
            game.Resolve<Infrastructure.Services.Skills.ISkillService>().ToggleEquipped(global::Core.Combat.SkillId.Flash);
            var run = scene.Run;

            scene.Click(scene.Neighbour(RoomType.Fight));
            Assert.True(scene.Combat.IsActive);
            Assert.False(scene.MapContent.gameObject.activeInHierarchy);
            var enemies = Object.FindObjectsByType<EnemyView>(FindObjectsSortMode.None);
            var biter = enemies.Single(e => e.name == "Кусака");
            var thief = enemies.Single(e => e.name == "Вор");
            thief.Click();
            scene.Cards.GetComponentsInChildren<Gameplay.Dungeon.UI.EnemyCard>().Single(c => c.Enemy == biter.Model).GetComponent<Button>().Click();

            scene.Press("1", 1);
            Assert.Equal(10, biter.Model.Hp);
            Assert.Equal(97, run.Flame);
            game.Frames(60);
            Assert.Equal(89, run.Flame);

            scene.Action("[4] Вспышка").Click();
            game.Frames(60);
            Assert.True(biter.Model.IsDead);
            Assert.Equal(16, thief.Model.Hp);
            Assert.Equal(85, run.Flame);
            Assert.Equal(5, run.Loot);

            scene.Press("4");
            Assert.Equal(85, run.Flame);
            Assert.Equal(16, thief.Model.Hp);
            scene.Press("2");
            Assert.Equal(81, run.Flame);

            scene.Press("3");
            Assert.False(scene.Combat.IsActive);
            Assert.Equal(79, run.Flame);
            Assert.Equal(10, run.Loot);
            Assert.True(run.Current.IsCleared);
            Assert.True(scene.MapContent.gameObject.activeInHierarchy);
        }

        [Fact]
        public void BeatingTheBossWinsTheRunAndZeroFlameEndsItInDeath()
        {
            var boss = new DungeonScene();
            boss.Floors.BossDepth = 1;
            boss.Game.Config.OneHitKill = true;
            using (var game = boss.Boot().Game)
            {
                boss.Click(boss.Neighbour(RoomType.Boss));
                Assert.True(boss.FightOut());
                Assert.Equal(RunStatus.Victory, game.Resolve<Infrastructure.Services.Run.IRunService>().LastResult.Status);
                Assert.True(game.Resolve<IProgressService>().BossDefeated);
                Assert.Equal(60, game.Resolve<IProgressService>().Embers);
                Assert.True(game.Resolve<GameStateMachine>().IsIn<VillageState>());
            }

            var dying = Only(RoomType.Fight);
            dying.Balance.StartFlame = 8;
            using (var game = dying.Boot(RoomType.Fight).Game)
            {
                dying.Click(dying.Neighbour(RoomType.Fight));
                dying.Press("1");
                Assert.Equal(RunStatus.Dead, game.Resolve<Infrastructure.Services.Run.IRunService>().LastResult.Status);
                Assert.False(dying.Fighting);
                Assert.True(game.Resolve<GameStateMachine>().IsIn<VillageState>());
            }
        }
    }
}

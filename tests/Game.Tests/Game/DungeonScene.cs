using System.Collections.Generic;
using System.Linq;
using Core.Combat;
using Core.Dungeon;
using Gameplay.Dungeon;
using Gameplay.Dungeon.Characters;
using Gameplay.Dungeon.Map;
using Gameplay.Dungeon.Rooms;
using Gameplay.Dungeon.UI;
using Infrastructure.Configs;
using Infrastructure.Services.Run;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    /// <summary>
    /// The Dungeon scene as a player meets it: controller, HUD, map, stairs and rest panels, combat
    /// with its view, a room spawner; room, enemy and hero prefabs in their configs.
    /// </summary>
    internal sealed class DungeonScene
    {
        public readonly TestGame Game = new TestGame();
        public TextMeshProUGUI Flame, Embers, Depth, Hint, Log;
        public Transform MapContent, Actions, Cards;
        public GameObject Stairs, Rest;
        public DungeonConfig Floors => Game.Asset<DungeonConfig>();
        public BalanceConfig Balance => Game.Asset<BalanceConfig>();

        /// <summary>Enemies of every fight: a biter (20 HP, attacks 5) and a thief (30 HP: steal 3, charge, attack 8).</summary>
        public DungeonScene()
        {
            Game.Scene("Dungeon", BuildScene);
            var enemy = Prefab<EnemyView>("Enemy");
            enemy.GetComponent<EnemyView>().Set("hpText", Build.Text("Hp", enemy.transform));
            var biter = Enemy("Кусака", 20, enemy, new EnemyConfig.Move { Type = EnemyMoveType.Attack, Value = 5 });
            var thief = Enemy("Вор", 30, enemy, new EnemyConfig.Move { Type = EnemyMoveType.Steal, Value = 3 },
                new EnemyConfig.Move { Type = EnemyMoveType.Charge }, new EnemyConfig.Move { Type = EnemyMoveType.Attack, Value = 8 });
            Game.Asset<EncounterTable>().Depths.Add(new EncounterTable.DepthEncounters
            {
                Depth = 1, Groups = { new EncounterTable.EnemyGroup { Enemies = { biter, thief } } },
            });
            Game.Asset<HeroConfig>().Prefab = Prefab<HeroView>("Hero").GetComponent<HeroView>();

            var rooms = Game.Asset<RoomsConfig>();
            rooms.FightRoom = Room(RoomType.Fight);
            rooms.TrapRoom = Room(RoomType.Trap);
            rooms.ChestRoom = Room(RoomType.Chest);
            Build.Object("Chest", rooms.ChestRoom.transform, typeof(ChestView));
            rooms.RestRoom = Room(RoomType.Rest);
            Build.Object("Fire", rooms.RestRoom.transform, typeof(CampfireView));
        }

        private static GameObject Prefab<T>(string name) where T : Component => Build.Prefab(name, typeof(T));

        private static EnemyConfig Enemy(string name, int hp, GameObject prefab, params EnemyConfig.Move[] pattern)
        {
            var config = ScriptableObject.CreateInstance<EnemyConfig>();
            config.DisplayName = name;
            config.MaxHp = hp;
            config.Pattern = pattern.ToList();
            config.Prefab = prefab.GetComponent<EnemyView>();
            return config;
        }

        private static RoomView Room(RoomType type)
        {
            var room = Prefab<RoomView>("Room" + type);
            var spawns = new List<Transform> { Build.Object("Spawn1", room.transform).transform, Build.Object("Spawn2", room.transform).transform };
            return room.GetComponent<RoomView>().Set("type", type).Set("enemySpawns", spawns)
                .Set("playerSpawn", Build.Object("Player", room.transform).transform);
        }

        private void BuildScene()
        {
            var node = Build.Prefab("Node", typeof(MapNodeView));
            var edge = Build.Prefab("Edge", typeof(MapEdgeView));
            var action = Build.Prefab("Action", typeof(CombatSkillButton));
            action.GetComponent<CombatSkillButton>().Set("nameText", Build.Text("Name", action.transform));
            var card = Build.Prefab("Card", typeof(EnemyCard));

            var camera = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            Build.Object("Rooms", null, typeof(RoomSpawner));
            var canvas = Build.Object("DungeonCanvas", null, typeof(Canvas)).transform;
            Hint = Build.Text("Hint", canvas);

            var hud = Build.Add<RunHud>("Hud", canvas);
            hud.Set("flameText", Flame = Build.Text("Flame", hud.transform)).Set("embersText", Embers = Build.Text("Embers", hud.transform))
                .Set("depthText", Depth = Build.Text("Depth", hud.transform));
            var map = Build.Add<FloorMapView>("Map", canvas);
            MapContent = Build.Object("Content", map.transform).transform;
            map.Set("nodePrefab", node.GetComponent<MapNodeView>()).Set("edgePrefab", edge.GetComponent<MapEdgeView>()).Set("content", MapContent);

            Stairs = Build.Object("Stairs", canvas, typeof(StairsPanel));
            Stairs.GetComponent<StairsPanel>().Set("deeperButton", Build.Button("Deeper", Stairs.transform))
                .Set("returnButton", Build.Button("Return", Stairs.transform));
            Rest = Build.Object("Rest", canvas, typeof(RestPanel));
            Rest.GetComponent<RestPanel>().Set("restButton", Build.Button("Rest", Rest.transform))
                .Set("skipButton", Build.Button("Skip", Rest.transform));

            var view = Build.Add<CombatView>("Combat", canvas);
            Actions = Build.Object("Actions", view.transform).transform;
            Cards = Build.Object("Cards", view.transform).transform;
            view.Set("actionButtonPrefab", action.GetComponent<CombatSkillButton>()).Set("actionsGrid", Actions)
                .Set("enemyCardPrefab", card.GetComponent<EnemyCard>()).Set("enemyCards", Cards).Set("logText", Log = Build.Text("Log", view.transform));
            var combat = canvas.gameObject.AddComponent<CombatController>().Set("view", view);

            canvas.gameObject.AddComponent<DungeonController>().Set("hud", hud).Set("map", map).Set("stairsPanel", Stairs.GetComponent<StairsPanel>())
                .Set("restPanel", Rest.GetComponent<RestPanel>()).Set("combat", combat).Set("hintText", Hint);
        }

        public DungeonScene Boot(RoomType nextTo) => Boot(run => run.Current.Neighbours.Any(n => n.Type == nextTo));

        /// <summary>Boots into the dungeon; a run that does not fit <paramref name="until"/> is drawn again.</summary>
        public DungeonScene Boot(System.Func<DungeonRun, bool> until = null)
        {
            Game.Boot("Dungeon");
            if (until != null) Draw(Game, until);
            Game.Frames();
            return this;
        }

        /// <summary>Draws runs until one fits <paramref name="until"/>; fails after 500 draws.</summary>
        public static DungeonRun Draw(TestGame game, System.Func<DungeonRun, bool> until)
        {
            var runs = game.Resolve<IRunService>();
            for (var i = 0; i < 500 && !until(runs.Current); i++) runs.StartRun();
            Assert.True(until(runs.Current), "no drawn run fits");
            return runs.Current;
        }

        public DungeonRun Run => Game.Resolve<IRunService>().Current;
        public CombatController Combat => Object.FindAnyObjectByType<CombatController>();
        public bool Fighting => Combat != null && Combat.IsActive;

        /// <summary>Clicks the map node of <paramref name="node"/>, as the player does.</summary>
        public void Click(FloorNode node)
        {
            MapContent.GetComponentsInChildren<MapNodeView>(true).Last(v => v.Node == node).Click();
            Game.Frames();
        }

        /// <summary>Strikes until the fight is over, at most 20 times; false if it is not.</summary>
        public bool FightOut()
        {
            for (var i = 0; i < 20 && Fighting; i++) Press("1");
            return !Fighting;
        }

        public FloorNode Neighbour(RoomType type) => Run.Current.Neighbours.First(n => n.Type == type);

        /// <summary>The action buttons of the fight now shown, by their label start ("[1] Удар").</summary>
        public Button Action(string label)
            => Actions.GetComponentsInChildren<CombatSkillButton>().Last(b => b.transform.Find("Name").GetComponent<TMP_Text>().text.StartsWith(label)).GetComponent<Button>();

        public void Press(string key, int frames = 60)
        {
            Game.Press(key);
            Game.Frames(frames);
        }
    }
}

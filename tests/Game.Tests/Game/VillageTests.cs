/*
 * Drives the village end to end on a canvas built in code, covering embers and idle income, hearth
 * clicks limited per visit, upgrades, the skill shop and loadout, the run result, the epilogue and
 * the ending comic. BuildVillage wires each panel's serialized fields to texts and buttons the
 * test keeps. Village boots the game with that canvas and a starting ember count. Each test then
 * clicks buttons, advances frames and reads back what the views wrote. The fields are reassigned
 * on every BuildVillage, so they always point at the latest booted scene.
 */
using System.Linq;
using Core.Combat;
using Core.Dungeon;
using Core.Economy;
using Gameplay.Village;
using Infrastructure.Configs;
using Infrastructure.Services.Income;
using Infrastructure.Services.Progress;
using Infrastructure.Services.Run;
using Infrastructure.Services.SaveLoad;
using Infrastructure.Services.Skills;
using Infrastructure.Services.Upgrades;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class VillageTests
    {
        private TextMeshProUGUI _embers, _income, _clicksLeft, _resultBody, _slots;
        private Button _startRun, _hearth, _descend, _closeResult;
        private Transform _upgrades, _shop, _learned, _fire;
        private GameObject _result, _loadout, _epilogue;

        /// <summary>The village canvas: view, hearth, upgrades, skill shop, loadout, result and epilogue panels.</summary>
        private void BuildVillage()
        {
            // Card and upgrade prefabs are built first so the shop, loadout and upgrades panels
            // can clone them; their child texts are named Name/Status and Level/Price, which the
            // tests later reach with Find.
            var card = Build.Prefab("Card", typeof(SkillCard));
            card.GetComponent<SkillCard>().Set("nameText", Build.Text("Name", card.transform)).Set("statusText", Build.Text("Status", card.transform));
            var upgrade = Build.Prefab("Upgrade", typeof(UpgradeButton));
            upgrade.GetComponent<UpgradeButton>().Set("levelText", Build.Text("Level", upgrade.transform)).Set("priceText", Build.Text("Price", upgrade.transform));

            // VillageView is added to this canvas last, after every panel it references exists.
            var canvas = Build.Object("VillageCanvas", null, typeof(Canvas)).transform;
            _embers = Build.Text("Embers", canvas);
            _income = Build.Text("Income", canvas);
            _startRun = Build.Button("StartRun", canvas);

            _hearth = Build.Button("Hearth", canvas);
            _clicksLeft = Build.Text("ClicksLeft", _hearth.transform);
            // The clicks-left text sits under the hearth button, so the button's own label reports
            // the remaining clicks and the end-of-visit message.
            _hearth.gameObject.AddComponent<HearthButton>().Set("clicksLeftText", _clicksLeft);
            _fire = Build.Object("Fire", canvas, typeof(HearthFire)).transform;

            _upgrades = Build.Object("Upgrades", canvas).transform;
            _upgrades.gameObject.AddComponent<UpgradesPanel>().Set("buttonPrefab", upgrade.GetComponent<UpgradeButton>());
            _shop = Build.Object("Shop", canvas).transform;
            _shop.gameObject.AddComponent<SkillShopPanel>().Set("cardPrefab", card.GetComponent<SkillCard>());

            _loadout = Build.Object("Loadout", canvas);
            _learned = Build.Object("Learned", _loadout.transform).transform;
            _slots = Build.Text("Slots", _loadout.transform);
            _descend = Build.Button("Descend", _loadout.transform);
            _loadout.AddComponent<LoadoutPanel>().Set("cardPrefab", card.GetComponent<SkillCard>()).Set("learnedContainer", _learned)
                .Set("slotsText", _slots).Set("descendButton", _descend);

            _result = Build.Object("Result", canvas);
            _resultBody = Build.Text("Body", _result.transform);
            _closeResult = Build.Button("Close", _result.transform);
            _result.AddComponent<RunResultPanel>().Set("bodyText", _resultBody).Set("closeButton", _closeResult);

            _epilogue = Build.Object("Epilogue", canvas);
            _epilogue.AddComponent<EpiloguePanel>().Set("closeButton", Build.Button("Close", _epilogue.transform));
            // Result and epilogue panels start hidden; tests read activeSelf to see whether the
            // village chose to show them.
            _epilogue.SetActive(false);
            _result.SetActive(false);

            canvas.gameObject.AddComponent<VillageView>().Set("embersText", _embers).Set("incomeText", _income)
                .Set("startRunButton", _startRun).Set("resultPanel", _result.GetComponent<RunResultPanel>())
                .Set("loadoutPanel", _loadout.GetComponent<LoadoutPanel>()).Set("epiloguePanel", _epilogue.GetComponent<EpiloguePanel>());
        }

        private TestGame Village(string launch = "Game", int embers = 0, DungeonScene dungeon = null)
        {
            // When a DungeonScene is given, its TestGame is reused, so that helper and the village
            // canvas belong to the same booted game.
            var game = (dungeon?.Game ?? new TestGame()).Scene("Game", BuildVillage);
            // Sounds.Config is what lets tests read the last played effect through Sounds.LastSfx.
            game.Configs.Add(Sounds.Config());
            game.Configs.Add(Build.Narrator());
            game.Boot(launch);
            // Embers are granted after Boot through the progress service, and one frame runs
            // before the test starts asserting.
            game.Resolve<IProgressService>().AddEmbers(embers);
            game.Frames();
            return game;
        }

        /// <summary>
        /// Panels name their spawned children Upgrade_&lt;id&gt; and Skill_&lt;id&gt;_&lt;mode&gt;,
        /// where mode is Shop or Loadout, so buttons are found by name.
        /// </summary>
        private Button UpgradeOf(UpgradeId id) => _upgrades.Find("Upgrade_" + id).GetComponent<Button>();
        private Button CardOf(Transform parent, SkillId id, string mode) => parent.Find($"Skill_{id}_{mode}").GetComponent<Button>();

        [Fact]
        public void VillageShowsEmbersPaysIncomeAndLimitsHearthClicksPerVisit()
        {
            using var game = Village(embers: 50);
            Assert.Equal("50", _embers.text);
            Assert.Equal("+0 в минуту", _income.text);
            // Woodcutter is bought from the starting 50, and 61 frames pass before the income text
            // is checked again.
            UpgradeOf(UpgradeId.Woodcutter).onClick.Invoke();
            game.Frames(61);
            Assert.Equal("+4 в минуту", _income.text);

            // Three 10-second frames of income show 1 ember, and a fourth shows 2.
            game.Frames(3, 10f);
            Assert.Equal("1", _embers.text);
            game.Frames(1, 10f);
            Assert.Equal("2", _embers.text);

            Assert.Equal("Раздуть очаг (15)", _clicksLeft.text);
            // No frames run between clicks, so 15 clicks taking the count from 2 to 17 means one
            // ember per click.
            for (var i = 0; i < 15; i++) _hearth.onClick.Invoke();
            Assert.Equal("HearthClick", Sounds.LastSfx());
            Assert.Equal("17", _embers.text);
            Assert.False(_hearth.interactable);
            Assert.Equal("Очаг горит ровно", _clicksLeft.text);
            // A sixteenth click is refused: Denied plays and the balance stays at 17.
            _hearth.onClick.Invoke();
            Assert.Equal("Denied", Sounds.LastSfx());
            Assert.Equal(17, game.Resolve<IProgressService>().Embers);

            game.Frames(60);
            Assert.True(_fire.localScale.x > 1.5f);

            // Entering the dungeon refills the clicks to 15, which is what makes the limit per
            // visit.
            game.Resolve<GameStateMachine>().Enter<DungeonState>();
            game.Frames(3);
            Assert.Equal(15, game.Resolve<IIdleIncomeService>().ClicksLeft);
        }

        [Fact]
        public void UpgradesAreBoughtForEmbersUpToTheirMaxAndReachTheRun()
        {
            var dungeon = new DungeonScene();
            using var game = Village(embers: 1000, dungeon: dungeon);
            // Nine upgrade buttons exist. Reserve costs 50 (1000 to 950), its next price reads 70
            // and its level reads 1 of 5.
            Assert.Equal(9, _upgrades.childCount);
            var reserve = UpgradeOf(UpgradeId.Reserve);
            reserve.onClick.Invoke();
            Assert.Equal("UpgradeBought", Sounds.LastSfx());
            Assert.Equal(950, game.Resolve<IProgressService>().Embers);
            Assert.Equal("70 углей", reserve.transform.Find("Price").GetComponent<TMP_Text>().text);
            Assert.Equal("1 / 5", reserve.transform.Find("Level").GetComponent<TMP_Text>().text);

            // Belt costs 90 and then 180 and is maxed after two buys, so the third click is
            // denied. That leaves 950 - 90 - 180 = 680, and the skill slots rise to 4.
            var belt = UpgradeOf(UpgradeId.Belt);
            belt.onClick.Invoke();
            belt.onClick.Invoke();
            Assert.Equal("Макс.", belt.transform.Find("Price").GetComponent<TMP_Text>().text);
            Assert.False(belt.interactable);
            belt.onClick.Invoke();
            Assert.Equal("Denied", Sounds.LastSfx());
            Assert.Equal(950 - 90 - 180, game.Resolve<IProgressService>().Embers);
            Assert.Equal(4, game.Resolve<ISkillService>().Slots);

            foreach (var id in new[] { UpgradeId.Rest, UpgradeId.Lantern, UpgradeId.Key, UpgradeId.Sword, UpgradeId.Shield })
                UpgradeOf(id).onClick.Invoke();
            // The Belt entry in save.json under the game's DataPath shows that purchases are
            // written to the save.
            Assert.Contains("\"Id\": \"Belt\"", System.IO.File.ReadAllText(System.IO.Path.Combine(game.DataPath, "save.json")));
            game.Resolve<IRunService>().StartRun();
            // Draw yields a run whose first room touches a fight room, so the later fight click
            // has a target. With these upgrades the run starts with Flame 110 and RestHeal 40.
            var run = DungeonScene.Draw(game, r => r.Current.Neighbours.Any(n => n.Type == RoomType.Fight));
            Assert.Equal(110, run.Flame);
            Assert.Equal(40, run.RestHeal);
            game.Resolve<GameStateMachine>().Enter<DungeonState>();
            game.Frames(3);
            dungeon.Click(dungeon.Neighbour(RoomType.Fight));
            dungeon.Press("1", 1);
            // Damage is summed over all enemies as MaxHp minus Hp after pressing skill key 1 once.
            Assert.Equal(11, Object.FindObjectsByType<Gameplay.Dungeon.Characters.EnemyView>(FindObjectsSortMode.None).Sum(e => e.Model.Definition.MaxHp - e.Model.Hp));
            game.Resolve<GameStateMachine>().Enter<VillageState>();
            game.Frames(3);

            var poor = UpgradeOf(UpgradeId.Hearth);
            // Spending the whole balance leaves nothing, so buying Hearth is denied and its level
            // stays at 0.
            game.Resolve<IProgressService>().TrySpend(game.Resolve<IProgressService>().Embers);
            poor.onClick.Invoke();
            Assert.Equal("Denied", Sounds.LastSfx());
            Assert.Equal(0, game.Resolve<IUpgradeService>().GetLevel(UpgradeId.Hearth));
        }

        [Fact]
        public void SkillsAreBoughtAndEquippedWithinTheSlotsThenTheRunDescends()
        {
            using var game = Village(embers: 200);
            var skills = game.Resolve<ISkillService>();
            // The shop shows eight cards, and Flash plus Stun cost 120 together (200 to 80).
            Assert.Equal(8, _shop.childCount);
            CardOf(_shop, SkillId.Flash, "Shop").onClick.Invoke();
            CardOf(_shop, SkillId.Stun, "Shop").onClick.Invoke();
            Assert.Equal(80, game.Resolve<IProgressService>().Embers);
            Assert.True(skills.IsLearned(SkillId.Stun));
            Assert.Contains("Flash", game.Resolve<ISaveService>().Data.Progress.LearnedSkills);
            Assert.Equal("Изучен", CardOf(_shop, SkillId.Flash, "Shop").transform.Find("Status").GetComponent<TMP_Text>().text);

            // Start Run opens the loadout rather than the dungeon. The learned list holds
            // PowerStrike plus the two bought skills, and one of two slots is filled, by
            // PowerStrike.
            _startRun.onClick.Invoke();
            Assert.True(_loadout.activeSelf);
            Assert.Equal(3, _learned.childCount);
            Assert.Equal("Приёмы 1/2: Мощный удар, пусто", _slots.text);
            // Flash fills the empty slot, so Stun is refused and its card disabled while both
            // slots are full.
            CardOf(_learned, SkillId.Flash, "Loadout").onClick.Invoke();
            CardOf(_learned, SkillId.Stun, "Loadout").onClick.Invoke();
            Assert.Equal(new[] { SkillId.PowerStrike, SkillId.Flash }, skills.Loadout);
            Assert.False(CardOf(_learned, SkillId.Stun, "Loadout").interactable);

            // Removing PowerStrike shifts Flash to the first slot, and Stun is appended after it.
            CardOf(_learned, SkillId.PowerStrike, "Loadout").onClick.Invoke();
            CardOf(_learned, SkillId.Stun, "Loadout").onClick.Invoke();
            Assert.Equal(new[] { SkillId.Flash, SkillId.Stun }, skills.Loadout);

            // Descend switches state at once, while the scene change needs the frames that follow.
            _descend.onClick.Invoke();
            Assert.True(game.Resolve<GameStateMachine>().IsIn<DungeonState>());
            game.Frames(3);
            Assert.Equal("Dungeon", SceneManager.GetActiveScene().name);
            Assert.NotNull(game.Resolve<IRunService>().Current);
            Assert.Equal(new[] { SkillId.Flash, SkillId.Stun }, skills.LoadoutDefinitions().Select(d => d.Id));
        }

        [Fact]
        public void RunEndShowsItsResultOnceKeepsEmbersAndAddsTheDeathTip()
        {
            // Launching in the dungeon gives a live run, and Draw picks one with a chest next to
            // the start room.
            using var game = Village("Dungeon");
            var run = DungeonScene.Draw(game, r => r.Current.Neighbours.Any(n => n.Type == RoomType.Chest));
            run.MoveTo(run.Current.Neighbours.First(n => n.Type == RoomType.Chest));
            run.ResolveRoom();
            // Abandoning after the chest records 30 embers collected, while only 15 stay in
            // progress.
            run.Abandon();
            var result = game.Resolve<IRunService>().LastResult;
            Assert.Equal(30, result.EmbersCollected);
            Assert.Equal(15, game.Resolve<IProgressService>().Embers);

            // The result panel appears on return, but the AfterFirstDeath tip is recorded only
            // when the panel is closed.
            game.Resolve<GameStateMachine>().Enter<VillageState>();
            game.Frames(3);
            Assert.True(_result.activeSelf);
            Assert.Contains($"Глубина: 1\nКомнат пройдено: {result.RoomsCleared}\nУглей добыто: {result.EmbersCollected}\n" +
                            $"Потеряно при смерти: {result.EmbersLost}\n", _resultBody.text);
            Assert.DoesNotContain("AfterFirstDeath", game.Resolve<ISaveService>().Data.Progress.SeenTips);
            _closeResult.onClick.Invoke();
            Assert.False(_result.activeSelf);
            Assert.Contains("AfterFirstDeath", game.Resolve<ISaveService>().Data.Progress.SeenTips);

            // After this round trip with the boss marked defeated, the result is not shown again
            // and the epilogue appears instead; closing it sets EpilogueSeen.
            game.Resolve<GameStateMachine>().Enter<DungeonState>();
            game.Frames(3);
            game.Resolve<IProgressService>().MarkBossDefeated();
            game.Resolve<GameStateMachine>().Enter<VillageState>();
            game.Frames(3);
            Assert.False(_result.activeSelf);
            Assert.True(_epilogue.activeSelf);
            _epilogue.transform.Find("Close").GetComponent<Button>().onClick.Invoke();
            Assert.True(game.Resolve<IProgressService>().EpilogueSeen);
        }

        [Fact]
        public void EndingComicPlaysOnceAfterTheFirstBossVictory()
        {
            // This test builds its own TestGame with one comic config and no sound or narrator
            // configs, and boots in the main menu.
            var game = new TestGame().Scene("Game", BuildVillage);
            game.Configs.Add(Build.Comics(1));
            using (game.Boot("MainMenu"))
            {
                var progress = game.Resolve<IProgressService>();
                var comics = game.Resolve<Infrastructure.Services.Comics.IComicService>();
                progress.MarkBossDefeated();
                game.Resolve<GameStateMachine>().Enter<VillageState>();
                game.Frames(3);
                Assert.True(comics.IsPlaying);
                // Escape skips the comic, which also marks the epilogue as seen, so the epilogue
                // panel stays hidden.
                game.Press("escape");
                game.Frames(3);
                Assert.False(comics.IsPlaying);
                Assert.True(progress.EpilogueSeen);
                Assert.False(_epilogue.activeSelf);

                // Another dungeon and village round trip must not start the comic again.
                game.Resolve<GameStateMachine>().Enter<DungeonState>();
                game.Frames(3);
                game.Resolve<GameStateMachine>().Enter<VillageState>();
                game.Frames(3);
                Assert.False(comics.IsPlaying);
            }
        }
    }
}

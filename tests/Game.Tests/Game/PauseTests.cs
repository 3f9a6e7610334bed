/*
 * Boots a game with a hand-built pause menu prefab. The tests check that escape moves between the
 * playing state and PauseState, that Time.timeScale is zeroed and then restored, and that the
 * pause panels and buttons switch as expected. Buttons are fired through onClick, found by child
 * name under the PauseMenuView in the scene.
 */
using Core.Dungeon;
using Gameplay.UI;
using Infrastructure.Services.Run;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests.Game
{
    public class PauseTests
    {
        private static TestGame Paused(string scene)
        {
            var game = new TestGame();
            // The child names Panel and Settings, and the button names under them, are what the
            // Menu and Click helpers look up.
            var view = Build.Prefab("PauseMenu", typeof(Canvas), typeof(PauseMenuView));
            var panel = Build.Object("Panel", view.transform);
            var settings = Build.Object("Settings", view.transform);
            settings.AddComponent<SettingsScreenUI>();
            view.GetComponent<PauseMenuView>().Set("panel", panel).Set("settingsPanel", settings)
                .Set("continueButton", Build.Button("Continue", panel.transform))
                .Set("settingsButton", Build.Button("SettingsButton", panel.transform))
                .Set("exitButton", Build.Button("Exit", panel.transform))
                .Set("settingsBackButton", Build.Button("Back", settings.transform));
            // This is set before Boot so the booted game uses this prefab.
            game.Config.PauseMenuPrefab = view.GetComponent<PauseMenuView>();
            return game.Boot(scene);
        }

        private static GameObject Menu(string child) => GameObject.FindAnyObjectByType<PauseMenuView>().transform.Find(child).gameObject;
        /// <summary>
        /// Takes a path of exactly two names, a child of the view and a button under it, and
        /// invokes that button's onClick directly.
        /// </summary>
        private static void Click(string path) => Menu(path.Split('/')[0]).transform.Find(path.Split('/')[1]).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void EscapePausesTheVillageAndReturnsWithTheOldTimeScale()
        {
            using var game = Paused("Game");
            var states = game.Resolve<GameStateMachine>();
            // A non-default scale means the check after resuming proves the old value comes back,
            // rather than a reset to 1.
            Time.timeScale = 0.5f;
            game.Press("escape");
            Assert.True(states.IsIn<PauseState>());
            Assert.Equal(0f, Time.timeScale);
            Assert.True(Menu("Panel").activeSelf);

            Click("Panel/SettingsButton");
            Assert.True(Menu("Settings").activeSelf);
            Assert.False(Menu("Panel").activeSelf);
            Click("Settings/Back");
            Assert.True(Menu("Panel").activeSelf);

            game.Press("escape");
            Assert.True(states.IsIn<VillageState>());
            Assert.Equal(0.5f, Time.timeScale);
            Assert.False(Menu("Panel").activeSelf);

            // Pausing again and choosing Continue resumes the same way escape does.
            game.Press("escape");
            Click("Panel/Continue");
            Assert.True(states.IsIn<VillageState>());
        }

        [Fact]
        public void ExitFromADungeonPauseAbandonsTheRun()
        {
            using var game = Paused("Dungeon");
            var run = game.Resolve<IRunService>().Current;
            game.Press("escape");
            // Exit from a dungeon pause marks the current run Dead, goes to MainMenuState and
            // resets timeScale to 1. The scene itself changes only after frames have run.
            Click("Panel/Exit");

            Assert.Equal(RunStatus.Dead, run.Status);
            Assert.True(game.Resolve<GameStateMachine>().IsIn<MainMenuState>());
            Assert.Equal(1f, Time.timeScale);
            game.Frames(2);
            Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void NoPauseDuringASceneTransition()
        {
            using var game = Paused("Game");
            var states = game.Resolve<GameStateMachine>();
            // Enter starts a scene transition. An escape in the same frame is ignored, and after
            // one frame the same key pauses.
            states.Enter<DungeonState>();
            game.Press("escape");
            Assert.True(states.IsIn<DungeonState>());
            game.Frames();
            game.Press("escape");
            Assert.True(states.IsIn<PauseState>());
        }
    }
}

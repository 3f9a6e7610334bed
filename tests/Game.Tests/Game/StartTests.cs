/*
 * Boots the game once per launch scene and checks that the launch scene alone picks the first
 * state: the main menu starts no run, while the dungeon starts one and becomes the active scene.
 */
using Infrastructure.Services.Run;
using Infrastructure.StateMachine;
using Infrastructure.StateMachine.States;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests.Game
{
    public class StartTests
    {
        [Fact]
        public void LaunchSceneChoosesTheFirstState()
        {
            using (var game = new TestGame().Boot("MainMenu"))
            {
                Assert.True(game.Resolve<GameStateMachine>().IsIn<MainMenuState>());
                Assert.Null(game.Resolve<IRunService>().Current);
            }

            // A fresh TestGame gets its own save folder, and disposing the first one shut the
            // engine down before this boot.
            using (var game = new TestGame().Boot("Dungeon"))
            {
                Assert.True(game.Resolve<GameStateMachine>().IsIn<DungeonState>());
                Assert.NotNull(game.Resolve<IRunService>().Current);
                Assert.Equal("Dungeon", SceneManager.GetActiveScene().name);
            }
        }
    }
}

/*
 * Enters the dungeon scene, first starting a run if none is in progress. The narrator is
 * interrupted only when coming from another scene. Booting straight into the dungeon, or
 * re-entering it while already there, does not cut off narration that is playing.
 */
using Infrastructure.Configs;
using Infrastructure.Services.Narrator;
using Infrastructure.Services.Run;
using Infrastructure.Services.SceneLoading;
using UnityEngine.SceneManagement;

namespace Infrastructure.StateMachine.States
{
    public class DungeonState : SceneState
    {
        private readonly GameConfig _config;
        private readonly IRunService _runs;
        private readonly INarrator _narrator;

        public DungeonState(
            ISceneLoader sceneLoader,
            GameConfig config,
            IRunService runs,
            INarrator narrator
        ) : base(sceneLoader)
        {
            _config = config;
            _runs = runs;
            _narrator = narrator;
        }

        protected override string SceneName => _config.DungeonScene;

        public override void Enter()
        {
            if (SceneManager.GetActiveScene().name != SceneName)
            {
                _narrator.Interrupt();
            }

            if (_runs.Current == null)
            {
                _runs.StartRun();
            }

            base.Enter();
        }
    }
}

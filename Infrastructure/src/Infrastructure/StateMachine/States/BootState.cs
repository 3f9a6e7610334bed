/*
 * Chooses the first real state from the scene the game was launched in, comparing the active
 * scene's name with the three scene names in the config. Because the matched scene is already
 * active, SceneLoader finds it current and skips the reload. Any other scene is kept with no state
 * change, so the machine stays in BootState.
 */
using Infrastructure.Configs;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Infrastructure.StateMachine.States
{
    public class BootState : IState
    {
        private readonly GameStateMachine _stateMachine;
        private readonly GameConfig _config;

        public BootState(GameStateMachine stateMachine, GameConfig config)
        {
            _stateMachine = stateMachine;
            _config = config;
        }

        public void Enter()
        {
            string sceneName = SceneManager.GetActiveScene().name;

            if (sceneName == _config.GameScene)
            {
                _stateMachine.Enter<VillageState>();
            }
            else if (sceneName == _config.DungeonScene)
            {
                _stateMachine.Enter<DungeonState>();
            }
            else if (sceneName == _config.MainMenuScene)
            {
                _stateMachine.Enter<MainMenuState>();
            }
            else
            {
                Debug.Log(
                    $"[BootState] Запуск со сцены {sceneName}: остаёмся в ней (режим отладки)."
                );
            }
        }

        public void Exit()
        {
        }
    }
}

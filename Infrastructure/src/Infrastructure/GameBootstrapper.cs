/*
 * Starts the game when Zenject initializes it, by entering BootState through the injected state
 * machine; BootState then picks the scene-specific state.
 */
using Infrastructure.StateMachine;
using Zenject;

namespace Infrastructure
{
    public class GameBootstrapper : IInitializable
    {
        private readonly GameStateMachine _stateMachine;

        public GameBootstrapper(GameStateMachine stateMachine)
        {
            _stateMachine = stateMachine;
        }

        public void Initialize() => _stateMachine.Enter<StateMachine.States.BootState>();
    }
}

/*
 * Runs a single active game state and switches between states by type. Each state type is created
 * through the Zenject container on its first entry and then cached, so later entries reuse the
 * same instance and its fields. A switch exits the old state, records and announces the new one,
 * and only then calls its Enter. As a result, StateChanged listeners see the new state before its
 * Enter runs.
 */
using System;
using System.Collections.Generic;
using Zenject;

namespace Infrastructure.StateMachine
{
    public class GameStateMachine
    {
        private readonly Dictionary<Type, IExitableState> _states = new Dictionary<Type, IExitableState>();
        private readonly DiContainer _container;

        public IExitableState ActiveState { get; private set; }
        public event Action<IExitableState> StateChanged;

        public GameStateMachine(DiContainer container)
        {
            _container = container;
        }

        public void Enter<TState>() where TState : class, IState
        {
            ChangeState<TState>().Enter();
        }

        public void Enter<TState, TPayload>(TPayload payload) where TState : class, IPayloadState<TPayload>
        {
            ChangeState<TState>().Enter(payload);
        }

        public bool IsIn<TState>() where TState : IExitableState => ActiveState is TState;

        private TState ChangeState<TState>() where TState : class, IExitableState
        {
            // Re-entering the active type also runs Exit and then Enter on the same cached
            // instance.
            ActiveState?.Exit();

            TState state = GetState<TState>();
            ActiveState = state;
            UnityEngine.Debug.Log($"[GameStateMachine] → {typeof(TState).Name}");
            StateChanged?.Invoke(state);

            return state;
        }

        private TState GetState<TState>() where TState : class, IExitableState
        {
            if (_states.TryGetValue(typeof(TState), out IExitableState existing))
            {
                return (TState)existing;
            }

            TState state = _container.Instantiate<TState>();
            _states[typeof(TState)] = state;
            return state;
        }
    }
}

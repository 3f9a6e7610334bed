/*
 * State machine contracts: every state has Exit, and a state enters either with no data (IState)
 * or with a payload (IPayloadState, contravariant in TPayload).
 */
using Infrastructure.Services.Progress;
using Infrastructure.Services.Run;
using Infrastructure.Services.Upgrades;

namespace Infrastructure.StateMachine
{
    public interface IExitableState
    {
        public void Exit();
    }
    
    public interface IState : IExitableState
    {
        public void Enter();
    }

    public interface IPayloadState<in TPayload> : IExitableState
    {
        public void Enter(TPayload payload);
    }
}

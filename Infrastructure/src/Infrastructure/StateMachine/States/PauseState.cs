/*
 * Freezes game time on entry and restores the scale it found on exit, so a slowed scale survives
 * pausing.
 */
using UnityEngine;

namespace Infrastructure.StateMachine.States
{
    public class PauseState : IState
    {
        private float _previousTimeScale = 1f;

        public void Enter()
        {
            _previousTimeScale = Time.timeScale;
            Time.timeScale = 0f;
        }

        public void Exit()
        {
            Time.timeScale = _previousTimeScale;
        }
    }
}

/*
 * On each Tick from Zenject, a pause press reported by the input service toggles the pause
 * service; the handler reads and stores nothing else.
 */
using Infrastructure.Services.Input;
using Infrastructure.Services.Pause;
using Zenject;

namespace Gameplay
{
    public class PauseInputHandler : ITickable
    {
        private readonly IInputService _input;
        private readonly IPauseService _pause;

        public PauseInputHandler(IInputService input, IPauseService pause)
        {
            _input = input;
            _pause = pause;
        }

        public void Tick()
        {
            if (_input.PausePressed)
                _pause.Toggle();
        }
    }
}

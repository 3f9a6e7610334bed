/*
 * Reads player input from the project-wide Input System actions: Initialize looks up the Player
 * actions once and enables the asset, and Dispose disables it. Each accessor returns zero or false
 * when its action is missing or the asset is unassigned, so callers need no null checks. Pause and
 * back are read directly from the current keyboard and gamepad devices rather than from actions.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Zenject;

namespace Infrastructure.Services.Input
{
    /// <summary>Обёртка над Input System: действия Player/* из project-wide actions и кнопки паузы/назад.</summary>
    public class InputService : IInputService, IInitializable, System.IDisposable
    {
        private InputActionAsset _actions;
        private InputAction _move, _look, _attack, _interact, _jump;

        public Vector2 Move => Read(_move);
        public Vector2 Look => Read(_look);
        public bool AttackPressed => Pressed(_attack);
        public bool InteractPressed => Pressed(_interact);
        public bool JumpPressed => Pressed(_jump);

        // Esc на клавиатуре или Start на геймпаде
        public bool PausePressed
        {
            get
            {
                Keyboard keyboard = Keyboard.current;
                Gamepad gamepad = Gamepad.current;
                return (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
                    || (gamepad != null && gamepad.startButton.wasPressedThisFrame);
            }
        }

        // Пауза или B на геймпаде
        public bool BackPressed
        {
            get
            {
                Gamepad gamepad = Gamepad.current;
                // Back includes everything that counts as pause, so Esc or Start triggers it as
                // well as B.
                return PausePressed || (gamepad != null && gamepad.buttonEast.wasPressedThisFrame);
            }
        }

        public void Initialize()
        {
            _actions = InputSystem.actions;
            if (_actions == null)
            {
                Debug.LogError("InputService: не назначены project-wide actions (Project Settings → Input System).");
                return;
            }

            // With false, FindAction returns null instead of throwing when an action is missing;
            // Read and Pressed then yield zero or false.
            _move = _actions.FindAction("Player/Move", false);
            _look = _actions.FindAction("Player/Look", false);
            _attack = _actions.FindAction("Player/Attack", false);
            _interact = _actions.FindAction("Player/Interact", false);
            _jump = _actions.FindAction("Player/Jump", false);

            _actions.Enable();
        }

        public void Dispose() => _actions?.Disable();

        /// <summary>
        /// Returns null both before Initialize and when the action is not found.
        /// </summary>
        public InputAction GetAction(string nameOrPath) => _actions?.FindAction(nameOrPath, false);

        private static Vector2 Read(InputAction action) => action == null ? Vector2.zero : action.ReadValue<Vector2>();

        private static bool Pressed(InputAction action) => action != null && action.WasPressedThisFrame();
    }
}

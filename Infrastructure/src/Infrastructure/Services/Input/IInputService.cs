using UnityEngine;
using UnityEngine.InputSystem;

namespace Infrastructure.Services.Input
{
    public interface IInputService
    {
        /// <summary>Движение персонажа.</summary>
        Vector2 Move { get; }
        /// <summary>Куда смотрит камера.</summary>
        Vector2 Look { get; }

        /// <summary>
        /// The Pressed flags are plain bools. GetAction gives access to anything beyond them.
        /// </summary>
        bool AttackPressed { get; }
        bool InteractPressed { get; }
        bool JumpPressed { get; }
        bool PausePressed { get; }
        bool BackPressed { get; }

        /// <summary>Действие ввода по имени или по полному пути.</summary>
        InputAction GetAction(string nameOrPath);
    }
}

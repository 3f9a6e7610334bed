// Stand-in for the Input System package (not its code): a keyboard, mouse and gamepad whose
// controls the host presses for exactly one frame (Press makes wasPressedThisFrame true during the
// next frame), and project-wide actions, which the host leaves unset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private int _pressedFrame = -1;

        /// <summary>The host's press: down for the next frame only.</summary>
        public void Press() => _pressedFrame = Time.frameCount + 1;
        /// <summary>
        /// Only wasPressedThisFrame exists: there is no isPressed or wasReleasedThisFrame, and a
        /// press never lasts past its one frame, unlike a held key in the package.
        /// </summary>
        public bool wasPressedThisFrame => _pressedFrame == Time.frameCount;
    }

    public sealed class KeyControl : ButtonControl { }

    public sealed class Vector2Control
    {
        private Vector2 _value;
        /// <summary>The host's value for this control.</summary>
        public void Set(Vector2 value) => _value = value;
        public Vector2 ReadValue() => _value;
    }
}

namespace UnityEngine.InputSystem
{
    using UnityEngine.InputSystem.Controls;

    public sealed class Keyboard
    {
        /// <summary>
        /// Never null here; in the package current is null while no keyboard is present.
        /// </summary>
        public static Keyboard current { get; internal set; } = new Keyboard();
        public KeyControl escapeKey { get; } = new KeyControl();
        public KeyControl enterKey { get; } = new KeyControl();
        public KeyControl numpadEnterKey { get; } = new KeyControl();
        public KeyControl spaceKey { get; } = new KeyControl();
        public KeyControl upArrowKey { get; } = new KeyControl();
        public KeyControl downArrowKey { get; } = new KeyControl();
        public KeyControl wKey { get; } = new KeyControl();
        public KeyControl sKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        public KeyControl digit4Key { get; } = new KeyControl();
        public KeyControl digit5Key { get; } = new KeyControl();
        public KeyControl digit6Key { get; } = new KeyControl();
    }

    public sealed class Mouse
    {
        public static Mouse current { get; internal set; } = new Mouse();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public Vector2Control position { get; } = new Vector2Control();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    public sealed class Gamepad
    {
        public static Gamepad current { get; internal set; } = new Gamepad();
        public ButtonControl startButton { get; } = new ButtonControl();
        public ButtonControl buttonEast { get; } = new ButtonControl();
    }

    public sealed class InputAction
    {
        public string name { get; }
        public ButtonControl button { get; } = new ButtonControl();
        public Vector2Control vector { get; } = new Vector2Control();
        public bool enabled { get; internal set; }
        /// <summary>
        /// A value of another type gives default here, where the package throws for a type its
        /// control cannot read.
        /// </summary>
        public T ReadValue<T>() where T : struct => vector.ReadValue() is T value && enabled ? value : default;
        public bool WasPressedThisFrame() => enabled && button.wasPressedThisFrame;
    }

    /// <summary>Actions by "Map/Name", found by the whole path or by the name alone.</summary>
    public sealed class InputActionAsset : ScriptableObject
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = _actions.FirstOrDefault(a => a.name == actionNameOrId || a.name.EndsWith("/" + actionNameOrId));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}'");
            return found;
        }

        public void Enable() { foreach (var action in _actions) action.enabled = true; }
        public void Disable() { foreach (var action in _actions) action.enabled = false; }
    }

    public static class InputSystem
    {
        public static InputActionAsset actions { get; set; }

        internal static void ResetState()
        {
            actions = null;
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            Gamepad.current = new Gamepad();
        }
    }
}

// Stand-in for the Input System package (UnityEngine.InputSystem, .Controls, .UI): there are no
// devices, so Keyboard.current and Mouse.current are null and every input action reads idle.
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    /// <summary>Bindings are accepted and ignored: no device can drive them.</summary>
    public class InputAction
    {
        /// <summary>
        /// Every argument is dropped, whereas Unity keeps the name, type and initial binding on the
        /// action.
        /// </summary>
        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null) { }

        public void Enable() { }
        public bool IsPressed() => false;
        public bool WasPressedThisFrame() => false;
        public TValue ReadValue<TValue>() where TValue : struct => default;

        public void AddBinding(string path, string interactions = null, string processors = null, string groups = null) { }

        public CompositeSyntax AddCompositeBinding(string composite, string interactions = null, string processors = null)
            => new CompositeSyntax();

        public struct CompositeSyntax
        {
            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null) => this;
        }
    }

    public abstract class InputControl<TValue> where TValue : struct
    {
        public TValue ReadValue() => default;
    }

    public class InputDevice { }

    public class Pointer : InputDevice
    {
        public Vector2Control delta { get; } = new Vector2Control();
    }

    public class Mouse : Pointer
    {
        public static Mouse current => null;

        public ButtonControl rightButton { get; } = new ButtonControl();
        public Vector2Control scroll { get; } = new Vector2Control();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current => null;

        public ButtonControl f3Key { get; } = new ButtonControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl<float>
    {
        public bool isPressed => false;
        public bool wasPressedThisFrame => false;
    }

    public class Vector2Control : InputControl<Vector2> { }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule { }
}

/*
 * Builds the game's input actions in code and exposes them as static properties that callers poll,
 * covering keyboard, mouse and gamepad. Each accessor first calls Ensure, which creates and
 * enables every action on first use, so no separate setup call is needed. Blocked is shared state:
 * while it is set, movement, look, zoom, interact, sprint, ability and emote reads return neutral
 * values. Pause and chat still report presses while Blocked is set. Press queries use
 * WasPressedThisFrame, so a press is seen only by code that polls during that frame.
 */
using LastLie.Data;
using UnityEngine;
using UnityEngine.InputSystem;

namespace LastLie.Players
{
    public static class GameInput
    {
        private static InputAction _move;
        private static InputAction _interact;
        private static InputAction _sprint;
        private static InputAction _look;
        private static InputAction _pause;
        private static InputAction _chat;
        private static readonly InputAction[] _abilities = new InputAction[4];
        private static readonly InputAction[] _emotes = new InputAction[3];

        public static bool Blocked { get; set; }

        /// <summary>
        /// Creates every action on the first call. _move is assigned first, so a non-null _move
        /// marks that this has already run.
        /// </summary>
        private static void Ensure()
        {
            if (_move != null) { return; }

            _move = new InputAction("Move", InputActionType.Value);
            // Two composites (WASD and the arrow keys) and the left stick all feed the same
            // Vector2 value.
            _move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/w").With("Down", "<Keyboard>/s")
                .With("Left", "<Keyboard>/a").With("Right", "<Keyboard>/d");
            _move.AddCompositeBinding("2DVector")
                .With("Up", "<Keyboard>/upArrow").With("Down", "<Keyboard>/downArrow")
                .With("Left", "<Keyboard>/leftArrow").With("Right", "<Keyboard>/rightArrow");
            _move.AddBinding("<Gamepad>/leftStick");

            _interact = new InputAction("Interact", InputActionType.Button);
            _interact.AddBinding("<Keyboard>/e");
            _interact.AddBinding("<Gamepad>/buttonSouth");

            _sprint = new InputAction("Sprint", InputActionType.Button);
            _sprint.AddBinding("<Keyboard>/leftShift");
            _sprint.AddBinding("<Gamepad>/leftStickPress");

            // Look has only a gamepad binding; LookDelta reads mouse look directly from the mouse
            // device.
            _look = new InputAction("Look", InputActionType.Value);
            _look.AddBinding("<Gamepad>/rightStick");

            _pause = new InputAction("Pause", InputActionType.Button);
            _pause.AddBinding("<Keyboard>/escape");
            _pause.AddBinding("<Gamepad>/start");

            _chat = new InputAction("Chat", InputActionType.Button);
            _chat.AddBinding("<Keyboard>/enter");
            _chat.AddBinding("<Keyboard>/numpadEnter");

            // Index i pairs a number key with a d-pad direction: ability 0 is key 1 or d-pad up,
            // and ability 3 is key 4 or d-pad left.
            string[] keys = { "<Keyboard>/1", "<Keyboard>/2", "<Keyboard>/3", "<Keyboard>/4" };
            string[] pad = { "<Gamepad>/dpad/up", "<Gamepad>/dpad/right", "<Gamepad>/dpad/down", "<Gamepad>/dpad/left" };
            for (int i = 0; i < _abilities.Length; i++)
            {
                _abilities[i] = new InputAction("Ability" + (i + 1), InputActionType.Button);
                _abilities[i].AddBinding(keys[i]);
                _abilities[i].AddBinding(pad[i]);
                _abilities[i].Enable();
            }

            // emotes on separate keys (G H J)
            var emoteKeys = new[] { "<Keyboard>/g", "<Keyboard>/h", "<Keyboard>/j" };
            for (int i = 0; i < _emotes.Length; i++)
            {
                _emotes[i] = new InputAction("Emote" + (i + 1), InputActionType.Button);
                _emotes[i].AddBinding(emoteKeys[i]);
                _emotes[i].Enable();
            }

            _move.Enable(); _interact.Enable(); _sprint.Enable(); _look.Enable(); _pause.Enable(); _chat.Enable();
        }

        public static Vector2 Move
        {
            get
            {
                Ensure();
                // Clamping to length 1 limits diagonal keyboard input. For example, W plus D gives
                // (1,1), which becomes about (0.71,0.71), no faster than a full stick push.
                return Blocked ? Vector2.zero : Vector2.ClampMagnitude(_move.ReadValue<Vector2>(), 1f);
            }
        }
        public static bool InteractHeld { get { Ensure(); return !Blocked && _interact.IsPressed(); } }
        public static bool SprintPressed { get { Ensure(); return !Blocked && _sprint.WasPressedThisFrame(); } }
        /// <summary>
        /// Pause and chat skip the Blocked check, so they still report presses while gameplay input
        /// is blocked.
        /// </summary>
        public static bool PausePressed { get { Ensure(); return _pause.WasPressedThisFrame(); } }
        public static bool ChatPressed { get { Ensure(); return _chat.WasPressedThisFrame(); } }
        /// <summary>
        /// An out-of-range index returns false instead of throwing.
        /// </summary>
        public static bool AbilityPressed(int index) { Ensure(); return !Blocked && index >= 0 && index < _abilities.Length && _abilities[index].WasPressedThisFrame(); }
        /// <summary>
        /// Returns the lowest index of an emote pressed this frame, or -1 when none is pressed or
        /// input is blocked.
        /// </summary>
        public static int EmotePressed()
        {
            Ensure();
            if (Blocked) { return -1; }
            for (int i = 0; i < _emotes.Length; i++)
            {
                if (_emotes[i].WasPressedThisFrame()) { return i; }
            }

            return -1;
        }

        public static Vector2 LookDelta
        {
            get
            {
                Ensure();
                if (Blocked) { return Vector2.zero; }
                var mouse = UnityEngine.InputSystem.Mouse.current;
                // While the right mouse button is held, the mouse delta scaled by 0.1 replaces the
                // stick. It is not multiplied by frame time, because the delta already measures
                // this frame's motion.
                if (mouse != null && mouse.rightButton.isPressed)
                {
                    return mouse.delta.ReadValue() * 0.1f;
                }

                // Stick input is scaled by frame time times 120, so full deflection gives 120
                // units per second; at 60 fps that is 2 units per frame.
                return _look.ReadValue<Vector2>() * (Time.deltaTime * 120f);
            }
        }

        public static float Zoom
        {
            get
            {
                Ensure();
                if (Blocked) { return 0f; }
                var mouse = UnityEngine.InputSystem.Mouse.current;
                // Only the vertical scroll axis is used, clamped to -1..1. Without a mouse, zoom
                // is 0.
                return mouse == null ? 0f : Mathf.Clamp(mouse.scroll.ReadValue().y, -1f, 1f);
            }
        }
    }
}

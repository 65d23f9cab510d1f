// Stand-in for the Unity engine's input system, not the engine: the keyboard that the player presses.
namespace UnityEngine.InputSystem
{
    public class InputAction { }

    public class Keyboard
    {
        public static Keyboard current { get; } = new();
        public Controls.KeyControl escapeKey { get; } = new();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class KeyControl
    {
        /// <summary>Set by the player for one frame.</summary>
        public bool wasPressedThisFrame { get; internal set; }
    }
}

// Stand-in for the Input System's Gamepad: the controller's buttons.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Gamepad
    {
        public static readonly Gamepad current = new Gamepad();

        public readonly ButtonControl aButton = new ButtonControl(), bButton = new ButtonControl();
    }
}

// Stand-in for the Input System's Keyboard.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        /// <summary>
        /// Never null here; in the Input System, current is null when no keyboard is present.
        /// </summary>
        public static readonly Keyboard current = new Keyboard();

        public readonly ButtonControl enterKey = new ButtonControl(), escapeKey = new ButtonControl(),
            qKey = new ButtonControl(), ctrlKey = new ButtonControl();
    }
}

// Stand-in for the Input System's ButtonControl; the start and the tests press it between frames.
namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        private int changedFrame = -1;

        public bool isPressed { get; private set; }

        public bool wasPressedThisFrame => isPressed && changedFrame == Time.frameCount;

        public bool wasReleasedThisFrame => !isPressed && changedFrame == Time.frameCount;

        public void Set(bool pressed)
        {
            if (pressed != isPressed)
            {
                isPressed = pressed;
                changedFrame = Time.frameCount;
            }
        }
    }
}

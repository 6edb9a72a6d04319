/*
 * Each frame, turns presses of the gamepad's A and B buttons into ButtonEvent notifications
 * through EventManager; both checks run, so one frame can raise two.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    private void Update()
    {
        if (Gamepad.current.aButton.wasPressedThisFrame)
        {
            EventManager.GetInstance().EventListener(EventType.ButtonEvent, this, new InputButtonArgs { key = InputKey.A });
        }
        if (Gamepad.current.bButton.wasPressedThisFrame)
        {
            EventManager.GetInstance().EventListener(EventType.ButtonEvent, this, new InputButtonArgs { key = InputKey.B });
        }
    }
}

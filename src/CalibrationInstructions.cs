/*
 * Moves from the calibration instructions to the main panel when controller A or Enter is pressed;
 * the button handler is registered only while the object is enabled.
 */
using UnityEngine;
using UnityEngine.InputSystem;


public class CalibrationInstructions : MonoBehaviour
{
    private void OnEnable()
    {
        EventManager.GetInstance().AddListener(EventType.ButtonEvent, ButtonClick);
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs eventData = (InputButtonArgs)args;
        switch (eventData.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
                break;
        }
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener(EventType.ButtonEvent, ButtonClick);
    }

    private void Update()
    {
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(TobiiManager.Panel.PANEL);
            return;
        }
        // Escape is only logged; it neither changes panel nor quits.
        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            PiLog.i(this, "key escape pressed");
            return;
        }
    }
}

/*
 * Event data of a ButtonEvent: which gamepad button was pressed.
 */
using System;

public class InputButtonArgs : EventArgs
{
    public InputKey key;
}

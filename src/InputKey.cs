/// <summary>
/// The gamepad buttons that InputManager reports as ButtonEvent keys.
/// </summary>
public enum InputKey
{
    A,
    B
}

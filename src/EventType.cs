/// <summary>
/// Kinds of event that EventManager keys its listener lists by.
/// </summary>
public enum EventType
{
    ButtonEvent,
    TobiiWearableSubscribe,
    TobiiGazePoint,
    TobiiAdvanceData
}

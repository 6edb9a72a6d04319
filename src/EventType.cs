public enum EventType
{
    ButtonEvent,
    TobiiWearableSubscribe,
    TobiiGazePoint,
    TpbiiAdvanceData
}

/*
 * Event data carrying one foveated gaze sample for TobiiGazePoint listeners.
 */
using System;
using Tobii.StreamEngine;

public class TobiiGazePointArgs : EventArgs
{
    public tobii_wearable_foveated_gaze_t data;
}

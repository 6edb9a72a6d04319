/*
 * Event data carrying one advanced wearable sample for TobiiAdvanceData listeners.
 */
using System;
using Tobii.StreamEngine;

public class TobiiAdvanceDataArgs : EventArgs
{
    public tobii_wearable_advanced_data_t data;
}

/*
 * Event data carrying one consumer sample for TobiiWearableSubscribe listeners.
 */
using System;
using Tobii.StreamEngine;

public class TobiiWearableSubscribeArgs : EventArgs
{
    public tobii_wearable_consumer_data_t data;
}

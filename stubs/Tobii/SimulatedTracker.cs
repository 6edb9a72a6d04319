// The Tobii stand-in's own entry: one simulated wearable tracker, fed samples and dropped or restored
// by the start and the tests. Interop works on its state.
using System.Collections.Generic;
using System.Threading;

namespace Tobii.StreamEngine
{
    public static class SimulatedTracker
    {
        public const string Url = "simulated://wearable";

        public static bool Connected = true;

        internal static readonly Queue<tobii_wearable_consumer_data_t> samples = new Queue<tobii_wearable_consumer_data_t>();
        internal static tobii_wearable_consumer_data_callback_t consumerData;
        internal static tobii_wearable_foveated_gaze_callback_t foveatedGaze;
        internal static List<TobiiVector3> calibrationPoints;

        public static tobii_lens_configuration_t LensConfiguration { get; internal set; }

        // Queues one sample for the next tobii_device_process_callbacks.
        public static void Feed(tobii_wearable_consumer_data_t sample)
        {
            lock (samples)
            {
                samples.Enqueue(sample);
                Monitor.PulseAll(samples);
            }
        }
    }
}

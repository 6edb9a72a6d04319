// The Tobii stand-in's own entry: one simulated wearable tracker, fed samples and dropped or restored
// by the start and the tests. Interop works on its state.
using System.Collections.Generic;
using System.Threading;

namespace Tobii.StreamEngine
{
    public static class SimulatedTracker
    {
        public const string Url = "simulated://wearable";

        internal static readonly Queue<tobii_wearable_consumer_data_t> samples = new Queue<tobii_wearable_consumer_data_t>();
        internal static tobii_wearable_consumer_data_callback_t consumerData;
        internal static tobii_wearable_foveated_gaze_callback_t foveatedGaze;
        internal static List<TobiiVector3> calibrationPoints;
        private static bool connected = true;

        public static tobii_lens_configuration_t LensConfiguration { get; internal set; }

        public static bool Connected
        {
            get => connected;
            set
            {
                connected = value;
                Feed(null);
            }
        }

        // Queues one sample for the next tobii_device_process_callbacks; null only wakes the waiter.
        public static void Feed(tobii_wearable_consumer_data_t? sample)
        {
            lock (samples)
            {
                if (sample.HasValue)
                {
                    samples.Enqueue(sample.Value);
                }
                Monitor.PulseAll(samples);
            }
        }
    }
}

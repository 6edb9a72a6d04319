// Stand-in for Tobii Stream Engine's C# Interop, over the one tracker that SimulatedTracker simulates.
using System;
using System.Collections.Generic;
using System.Threading;
using static Tobii.StreamEngine.SimulatedTracker;
using static Tobii.StreamEngine.tobii_error_t;

namespace Tobii.StreamEngine
{
    public static class Interop
    {
        public enum tobii_field_of_use_t
        {
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE = 1,
            TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_TRUE = 2
        }

        public delegate void tobii_log_func_t(IntPtr log_context, tobii_log_level_t level, string text);

        private static long handles;
        private static tobii_custom_log_t log;

        public static string tobii_error_message(tobii_error_t error) => error.ToString();

        public static tobii_error_t tobii_api_create(out IntPtr api, tobii_custom_log_t custom_log)
        {
            log = custom_log;
            api = new IntPtr(Interlocked.Increment(ref handles));
            return TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// Frees nothing here, whereas Stream Engine releases the API context and its resources.
        /// </summary>
        public static tobii_error_t tobii_api_destroy(IntPtr api) => TOBII_ERROR_NO_ERROR;

        public static tobii_error_t tobii_enumerate_local_device_urls_internal(IntPtr api, tobii_device_url_receiver_t receiver, IntPtr user_data)
        {
            if (Connected)
            {
                receiver(Url, user_data);
            }
            return TOBII_ERROR_NO_ERROR;
        }

        // Every key is refused, so the device runs with no licensed feature.
        public static tobii_error_t tobii_device_create_ex(IntPtr api, string url, tobii_field_of_use_t field_of_use,
            string[] license_keys, List<tobii_license_validation_result_t> license_results, out IntPtr device)
        {
            device = IntPtr.Zero;
            if (!Connected || url != Url)
            {
                return TOBII_ERROR_CONNECTION_FAILED;
            }
            foreach (string key in license_keys)
            {
                license_results.Add(tobii_license_validation_result_t.TOBII_LICENSE_VALIDATION_RESULT_TAMPERED);
            }
            lock (samples)
            {
                samples.Clear();
            }
            calibrationPoints = null;
            device = new IntPtr(Interlocked.Increment(ref handles));
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_device_reconnect(IntPtr device) => Connected ? TOBII_ERROR_NO_ERROR : TOBII_ERROR_CONNECTION_FAILED;

        public static tobii_error_t tobii_device_destroy(IntPtr device)
        {
            consumerData = null;
            foveatedGaze = null;
            return TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// The devices array is ignored, and the wait lasts at most 100 ms; any queued sample, from
        /// any device, ends it early.
        /// </summary>
        public static tobii_error_t tobii_wait_for_callbacks(IntPtr[] devices)
        {
            lock (samples)
            {
                if (samples.Count == 0)
                {
                    Monitor.Wait(samples, 100);
                }
                return samples.Count > 0 ? TOBII_ERROR_NO_ERROR : TOBII_ERROR_TIMED_OUT;
            }
        }

        // Hands the queued samples to the subscribed callbacks on the calling thread.
        public static tobii_error_t tobii_device_process_callbacks(IntPtr device)
        {
            if (!Connected)
            {
                log.log_func?.Invoke(log.log_context, tobii_log_level_t.TOBII_LOG_LEVEL_WARN, "connection lost");
                return TOBII_ERROR_CONNECTION_FAILED;
            }
            tobii_wearable_consumer_data_t[] batch;
            lock (samples)
            {
                batch = samples.ToArray();
                samples.Clear();
            }
            foreach (var sample in batch)
            {
                var data = sample;
                consumerData?.Invoke(ref data, IntPtr.Zero);
                // Each consumer sample also yields one foveated gaze sample with the same
                // direction, whereas a real device delivers the two streams independently.
                var gaze = new tobii_wearable_foveated_gaze_t
                {
                    gaze_direction_combined_validity = sample.gaze_direction_combined_validity,
                    gaze_direction_combined_normalized_xyz = sample.gaze_direction_combined_normalized_xyz
                };
                foveatedGaze?.Invoke(ref gaze, IntPtr.Zero);
            }
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_wearable_consumer_data_subscribe(IntPtr device, tobii_wearable_consumer_data_callback_t callback)
        {
            consumerData = callback;
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_wearable_consumer_data_unsubscribe(IntPtr device)
        {
            consumerData = null;
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_wearable_foveated_gaze_subscribe(IntPtr device, tobii_wearable_foveated_gaze_callback_t callback)
        {
            foveatedGaze = callback;
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_wearable_foveated_gaze_unsubscribe(IntPtr device)
        {
            foveatedGaze = null;
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_wearable_advanced_data_subscribe(IntPtr device, tobii_wearable_advanced_data_callback_t callback) =>
            TOBII_ERROR_INSUFFICIENT_LICENSE;

        public static tobii_error_t tobii_wearable_advanced_data_unsubscribe(IntPtr device) => TOBII_ERROR_INSUFFICIENT_LICENSE;

        /// <summary>
        /// Always writable here, whereas a real device reports whether it accepts a lens
        /// configuration.
        /// </summary>
        public static tobii_error_t tobii_lens_configuration_writable(IntPtr device, out tobii_lens_configuration_writable_t writable)
        {
            writable = tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE;
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_set_lens_configuration(IntPtr device, ref tobii_lens_configuration_t configuration)
        {
            LensConfiguration = configuration;
            Console.WriteLine("lens configuration: left x " + configuration.left_xyz.x + ", right x " + configuration.right_xyz.x);
            return TOBII_ERROR_NO_ERROR;
        }

        /// <summary>
        /// enabled_eye is ignored here, whereas Stream Engine calibrates only the eyes it names.
        /// </summary>
        public static tobii_error_t tobii_calibration_start(IntPtr device, tobii_enabled_eye_t enabled_eye)
        {
            if (calibrationPoints != null)
            {
                return TOBII_ERROR_CALIBRATION_ALREADY_STARTED;
            }
            calibrationPoints = new List<TobiiVector3>();
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_calibration_collect_data_3d(IntPtr device, float x, float y, float z)
        {
            if (calibrationPoints == null)
            {
                return TOBII_ERROR_CALIBRATION_NOT_STARTED;
            }
            calibrationPoints.Add(new TobiiVector3 { x = x, y = y, z = z });
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_calibration_compute_and_apply(IntPtr device)
        {
            if (calibrationPoints == null)
            {
                return TOBII_ERROR_CALIBRATION_NOT_STARTED;
            }
            // Nothing is computed: here only an empty point set fails, whatever the points are,
            // whereas Stream Engine can fail on poor samples.
            if (calibrationPoints.Count == 0)
            {
                return TOBII_ERROR_OPERATION_FAILED;
            }
            Console.WriteLine("calibration applied from " + calibrationPoints.Count + " points");
            return TOBII_ERROR_NO_ERROR;
        }

        public static tobii_error_t tobii_calibration_stop(IntPtr device)
        {
            if (calibrationPoints == null)
            {
                return TOBII_ERROR_CALIBRATION_NOT_STARTED;
            }
            calibrationPoints = null;
            return TOBII_ERROR_NO_ERROR;
        }
    }
}

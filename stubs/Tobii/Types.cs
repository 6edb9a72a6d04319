// Stand-in for the types of Tobii Stream Engine's C# Interop that TobiiManager and the screens use.
using System;

namespace Tobii.StreamEngine
{
    /// <summary>
    /// Holds only a subset of Stream Engine's codes, so the numeric values differ from the real
    /// enum, where TOBII_ERROR_INTERNAL is 1.
    /// </summary>
    public enum tobii_error_t
    {
        TOBII_ERROR_NO_ERROR,
        TOBII_ERROR_INSUFFICIENT_LICENSE,
        TOBII_ERROR_CONNECTION_FAILED,
        TOBII_ERROR_TIMED_OUT,
        TOBII_ERROR_OPERATION_FAILED,
        TOBII_ERROR_CALIBRATION_ALREADY_STARTED,
        TOBII_ERROR_CALIBRATION_NOT_STARTED
    }

    public enum tobii_validity_t { TOBII_VALIDITY_INVALID, TOBII_VALIDITY_VALID }

    public enum tobii_log_level_t { TOBII_LOG_LEVEL_ERROR, TOBII_LOG_LEVEL_WARN, TOBII_LOG_LEVEL_INFO }

    public enum tobii_enabled_eye_t { TOBII_ENABLED_EYE_LEFT, TOBII_ENABLED_EYE_RIGHT, TOBII_ENABLED_EYE_BOTH }

    public enum tobii_lens_configuration_writable_t { TOBII_LENS_CONFIGURATION_NOT_WRITABLE, TOBII_LENS_CONFIGURATION_WRITABLE }

    public enum tobii_license_validation_result_t { TOBII_LICENSE_VALIDATION_RESULT_OK, TOBII_LICENSE_VALIDATION_RESULT_TAMPERED }

    public struct TobiiVector2 { public float x, y; }

    public struct TobiiVector3 { public float x, y, z; }

    public struct tobii_custom_log_t
    {
        public IntPtr log_context;
        public Interop.tobii_log_func_t log_func;
    }

    public struct tobii_lens_configuration_t { public TobiiVector3 left_xyz, right_xyz; }

    public struct tobii_wearable_consumer_eye_t
    {
        public tobii_validity_t position_guide_validity;
        public TobiiVector2 position_guide_xy;
    }

    /// <summary>
    /// Has fewer fields than Stream Engine's struct, which also carries a timestamp.
    /// </summary>
    public struct tobii_wearable_consumer_data_t
    {
        public tobii_wearable_consumer_eye_t left, right;
        public TobiiVector3 gaze_origin_combined_mm_xyz;
        public tobii_validity_t gaze_direction_combined_validity;
        public TobiiVector3 gaze_direction_combined_normalized_xyz;
    }

    public struct tobii_wearable_foveated_gaze_t
    {
        public tobii_validity_t gaze_direction_combined_validity;
        public TobiiVector3 gaze_direction_combined_normalized_xyz;
    }

    // Only a licensed device gives advanced data, and the stand-in accepts no licence.
    public struct tobii_wearable_advanced_data_t { }

    public delegate void tobii_device_url_receiver_t(string url, IntPtr user_data);

    public delegate void tobii_wearable_consumer_data_callback_t(ref tobii_wearable_consumer_data_t data, IntPtr user_data);

    public delegate void tobii_wearable_foveated_gaze_callback_t(ref tobii_wearable_foveated_gaze_t data, IntPtr user_data);

    public delegate void tobii_wearable_advanced_data_callback_t(ref tobii_wearable_advanced_data_t data, IntPtr user_data);
}

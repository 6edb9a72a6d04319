/*
 * Owns the eye tracker connection and the switching between panels. On the first Update it creates
 * the native API handle, reads the license file and starts a background thread. That thread finds
 * a device URL, creates the device, subscribes to wearable and gaze data, then pumps callbacks,
 * reconnecting or rebuilding the device when the connection fails. The static callbacks forward
 * each sample to EventManager on that thread, and main-thread calibration and lens calls share
 * _device with it through _deviceLock. Start asks the service for the app type, whose reply picks
 * the first panel, and OnDestroy stops the thread before freeing the device and the API.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using AOT;
using DG.Tweening;
using PimDeWitte.UnityMainThreadDispatcher;
using PVR.Unity;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

public class TobiiManager : MonoBehaviour
{
    public enum Panel
    {
        CALIBRATION,
        CALIBRATION_INSTRUCTION,
        PANEL,
        AUTO_REGULATION_ANOMALY_1,
        AUTO_REGULATION_ANOMALY_2,
        HEADSET_POSITION_ADJUSTMENT,
        AUTO_TUNE_IPD,
        EYETRACKING_OVER
    }

    /// <summary>
    /// Set in Awake and cleared in OnDestroy; the static callbacks pass it as the event sender.
    /// </summary>
    public static TobiiManager instance = null;

    /// <summary>
    /// Must follow the order of Panel, because ChangePanel(Panel) casts the enum to an index:
    /// AUTO_TUNE_IPD selects PanelList[6].
    /// </summary>
    public List<GameObject> PanelList;

    private nint _api;

    public nint API
    {
        get { return _api; }
    }

    private nint _device;

    public nint Device
    {
        get { return _device; }
    }

    /// <summary>
    /// Held in a static field so the delegate handed to native enumeration stays referenced and is
    /// not collected.
    /// </summary>
    private static readonly tobii_device_url_receiver_t _deviceUrlReceiver = DeviceUrlReceiver;

    private string _url;

    /// <summary>
    /// Stays 1 until tcpEvent stores the getAppType reply.
    /// </summary>
    private int _appIndex = 1;

    public int AppIndex
    {
        get
        {
            return _appIndex;
        }
    }

    /// <summary>
    /// Index of the shown panel; starting at 0 means the first ChangePanel hides PanelList[0].
    /// </summary>
    private int _panelIndex = 0;

    /// <summary>
    /// Read after each device creation; TobiiSetLensConfigurationExtended writes only when this
    /// says writable.
    /// </summary>
    private tobii_lens_configuration_writable_t _writable;

    /// <summary>
    /// Serialises native calls on _device between the background pump and main-thread calls such as
    /// calibration and lens configuration, and also covers device teardown in the loop.
    /// </summary>
    private readonly object _deviceLock = new object();

    private readonly Thread _backgroundThread;

    /// <summary>
    /// Cleared by OnDestroy to end both the outer loop and the inner loop of ProcessLoop.
    /// </summary>
    private bool _processInBackground;

    private bool _ready = false;

    private string _license = "";

    public TobiiManager()
    {
        _processInBackground = true;
        // Created here but started by the first Update, once the API handle exists; IsBackground
        // keeps it from holding the process open.
        _backgroundThread = new Thread(ProcessLoop)
        {
            IsBackground = true
        };
    }

    private string tobiiErrorMessage(tobii_error_t error)
    {
        return Interop.tobii_error_message(error);
    }

    private void ProcessLoop()
    {
        // Kept across passes: after the pump breaks on CONNECTION_FAILED, the next pass skips
        // creation and goes straight to the reconnect block.
        tobii_error_t connectionError = tobii_error_t.TOBII_ERROR_NO_ERROR;
        while (_processInBackground)
        {
            if (_device == IntPtr.Zero)
            {
                _url = null;

                List<string> urls = new List<string>();
                // The list is wrapped in a GCHandle so native code can pass it back as userData to
                // DeviceUrlReceiver, which appends each URL.
                GCHandle gch = GCHandle.Alloc(urls);
                if (Interop.tobii_enumerate_local_device_urls_internal(_api, _deviceUrlReceiver, GCHandle.ToIntPtr(gch)) ==
                    tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    // Takes the first non-empty URL; if there is none, _url stays null.
                    for (int i = 0; i < urls.Count; i++)
                    {
                        if (!string.IsNullOrEmpty(urls[i]))
                        {
                            _url = urls[i];
                            break;
                        }
                    }
                    PiLog.i(instance, "device url:" + _url);
                }
                // Freed whether or not enumeration succeeded.
                gch.Free();

                if (string.IsNullOrEmpty(_url))
                {
                    Thread.Sleep(1000);  // Try again in a second
                    continue;
                }

                var validationResult = new List<tobii_license_validation_result_t>();
                // The license text from LoadLicense is passed as the only key.
                connectionError = Interop.tobii_device_create_ex(_api, _url,
                    Interop.tobii_field_of_use_t.TOBII_FIELD_OF_USE_STORE_OR_TRANSFER_FALSE, new string[] { _license},
                    validationResult, out _device);
                if (connectionError == tobii_error_t.TOBII_ERROR_NO_ERROR)
                {
                    PiLog.i(instance, "device:" + _device.ToString());

                    // Subscribed before the pump starts, so data flows from the first processed
                    // callbacks.
                    TobiiWearableSubscribe();
                    TobiiGazeSubscribe();
                    Interop.tobii_lens_configuration_writable(_device, out _writable);
                }
                else
                {
                    PiLog.i(instance, "deviceError:" + tobiiErrorMessage(connectionError));
                    // A failed creation leaves _device zero, so the next pass enumerates again.
                    Thread.Sleep(200);
                    continue;
                }
            }

            // Ok at this point we have an eye tracker, let's see if we can ping it
            if (connectionError == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
            {
                // Tries run with reconnectTimes 0 through 6, so there are up to seven attempts 500
                // ms apart (about 3.5 s) before giving up.
                int reconnectTimes = 0;
                while (connectionError == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    PiLog.i(instance, "try tobii_device_reconnect: " + reconnectTimes.ToString());
                    Thread.Sleep(500);
                    connectionError = Interop.tobii_device_reconnect(_device);

                    if (connectionError == tobii_error_t.TOBII_ERROR_NO_ERROR || reconnectTimes > 5)
                    {
                        break;
                    }

                    reconnectTimes++;
                }
            }

            // Any error still left here, including a failed reconnect, leads to unsubscribing and
            // destroying the device under the lock and zeroing it, so the next pass starts over
            // from URL enumeration.
            if (connectionError != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "tobi api failed with error:" + tobiiErrorMessage(connectionError));
                lock (_deviceLock)
                {
                    TobiiWearableUnsubscribe();
                    TobiiGazeUnsubscribe();

                    Interop.tobii_device_destroy(_device);
                    _device = IntPtr.Zero;
                }
                continue;
            }
            // We managed to ping it, let's enter the update loop

            nint[] devices = new[] { _device };
            while (_processInBackground)
            {
                // Waits on this thread for device data; processing then runs the subscribed
                // callbacks on this same thread, which is why listeners queue their work to the
                // main thread.
                Interop.tobii_wait_for_callbacks(devices);
                lock (_deviceLock)
                {
                    connectionError = Interop.tobii_device_process_callbacks(_device);
                }
                // Other errors are ignored and the pump keeps going; only a lost connection leaves
                // it.
                if (connectionError == tobii_error_t.TOBII_ERROR_CONNECTION_FAILED)
                {
                    PiLog.i(instance, "Reconnecting...");
                    break;
                }
            }
        }
    }

    void Awake()
    {
        DOTween.Init();
        DOTween.logBehaviour = LogBehaviour.Verbose;
        instance = this;
        LanguageManager.GetInstance().GetLanguage();
        LanguageManager.GetInstance().Parse();
    }

    void Update()
    {
        // Runs on the first frame only. The thread is started whatever apiError is, and the log
        // callback forwards native log lines to PiLog.
        if (!_ready)
        {
            var customLog = new tobii_custom_log_t
            {
                log_context = IntPtr.Zero,
                log_func = LogCallback
            };
            var apiError = Interop.tobii_api_create(out _api, customLog);
            if (apiError == tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "api:" + _api.ToString());
            }
            else
            {
                PiLog.i(instance, "apiError:" + apiError.ToString());
            }

            LoadLicense();

            _backgroundThread.Start();

            _ready = true;
        }
    }

    void LoadLicense()
    {
        string filePath = "/se_license_key_tobii.bytes";
        string loadPath = Application.streamingAssetsPath + filePath;

        byte[] bytes = new byte[] { };
        // ReadAllBytes throws if the file is missing; the bytes are then decoded as UTF-16
        // little-endian text (Encoding.Unicode).
        bytes = System.IO.File.ReadAllBytes(loadPath);

        Debug.Log("File loaded: " + loadPath);

        _license = System.Text.Encoding.Unicode.GetString(bytes);
    }

    private void Start()
    {
        // The reply to this request arrives in tcpEvent.
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getAppType, tcpEvent);

        var newProtocolUnity = new ProtoClass();
        newProtocolUnity.message = ProtoSocket.getAppType;
        newProtocolUnity.ready = true;
        newProtocolUnity.parameter = new Parameter();
        ConnectToServer.GetInstance().SendMessage(newProtocolUnity);
    }

    private void tcpEvent(Parameter parameter)
    {
        PiLog.i(instance, "tcpEvent");

        // Queued to the main thread because the work activates panels and touches Unity objects.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            _appIndex = parameter.appType;

            PiLog.i(instance, "appType:" + _appIndex.ToString());

            if (PVRSession.instance != null)
            {
                PVRSession.instance.setIntConfig("disable_hmd_ipd_auto_adjust", 1);
            }

            // appType 1 starts at calibration; any other value starts at headset position
            // adjustment.
            if (parameter.appType == 1)
            {
                ChangePanel(Panel.CALIBRATION);
            }
            else
            {
                ChangePanel(Panel.HEADSET_POSITION_ADJUSTMENT);
            }
        });
    }

    public void FinishCalibration()
    {
        PVRSession.instance.setIntConfig("eyetracking_calibrated", 1);
    }

    public void ChangePanel(Panel index)
    {
        ChangePanel((int)index);
    }

    public void ChangePanel(int index)
    {
        // Hides the old panel before showing the new one; passing the current index hides it and
        // shows it again, which runs its OnDisable and then its OnEnable.
        PanelList[_panelIndex].SetActive(false);
        PanelList[index].SetActive(true);
        _panelIndex = index;
    }


    public void TobiiWearableSubscribe()
    {
        // With no device yet, nothing is subscribed; ProcessLoop calls this right after each
        // successful device creation.
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var subscribeError = Interop.tobii_wearable_consumer_data_subscribe(_device, PositionGuideCallback);
        PiLog.i(instance, "subscribeError:" + subscribeError.ToString());
    }

    public void TobiiWearableUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var unsubscribeError = Interop.tobii_wearable_consumer_data_unsubscribe(_device);
        PiLog.i(instance, "WearableUnsubscribeError:" + tobiiErrorMessage(unsubscribeError));
    }

    public void TobiiGazeSubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var subscribeError = Interop.tobii_wearable_foveated_gaze_subscribe(_device, GazePointCallback);
        PiLog.i(instance, "gazeError:" + tobiiErrorMessage(subscribeError));
    }

    public void TobiiGazeUnsubscribe()
    {
        if (_device == IntPtr.Zero)
        {
            return;
        }
        var unsubscribeError = Interop.tobii_wearable_foveated_gaze_unsubscribe(_device);
        PiLog.i(instance, "GazeUnsubscribeError:" + tobiiErrorMessage(unsubscribeError));
    }

    public void TobiiAdvanceSubscribe()
    {
        // Locked because callers may be on the main thread while the pump processes callbacks.
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return;
            }

            var subscribeError = Interop.tobii_wearable_advanced_data_subscribe(_device, AdvanceDataCallback);
            PiLog.i(instance, "advanceSubscribeError:" + tobiiErrorMessage(subscribeError));
        }
    }

    public void TobiiAdvanceUnsubscribe()
    {
        lock (_deviceLock)
        {
            var unsubscribeError = Interop.tobii_wearable_advanced_data_unsubscribe(_device);
            PiLog.i(instance, "advanceUnsubscribeError:" + tobiiErrorMessage(unsubscribeError));
        }
    }

    public bool TobiiCalibrationStart()
    {
        tobii_error_t error;
        // Calibration calls hold the lock, so they cannot overlap tobii_device_process_callbacks
        // on the background thread.
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return false;
            }
            PiLog.i(instance, "TobiiCalibrationStart start");
            error = Interop.tobii_calibration_start(_device, tobii_enabled_eye_t.TOBII_ENABLED_EYE_BOTH);
            PiLog.i(instance, "TobiiCalibrationStart end");
        }
        PiLog.i(instance, "startError:" + tobiiErrorMessage(error));
        // Returns false both when there is no device and when the native call reports an error.
        if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
        {
            return false;
        }
        return true;
    }

    public void TobiiCalibrationStop()
    {
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return;
            }
            PiLog.i(instance, "TobiiCalibrationStop start");
            tobii_error_t error = Interop.tobii_calibration_stop(_device);
            PiLog.i(instance, "TobiiCalibrationStop end");
            PiLog.i(instance, "stopError:" + tobiiErrorMessage(error));
        }
    }

    public void TobiiCalibrationCollectData(Vector3 pos)
    {
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return;
            }
            PiLog.i(instance, "TobiiCalibrationCollectData start");
            tobii_error_t error = Interop.tobii_calibration_collect_data_3d(_device, pos.x, pos.y, pos.z);
            PiLog.i(instance, "TobiiCalibrationCollectData end");
            PiLog.i(instance, "collectDataError:" + tobiiErrorMessage(error));
        }
    }

    public bool TobiiCalibrationApply()
    {
        lock (_deviceLock)
        {
            if (_device == IntPtr.Zero)
            {
                return false;
            }
            PiLog.i(instance, "TobiiCalibrationApply start");
            tobii_error_t error = Interop.tobii_calibration_compute_and_apply(_device);
            PiLog.i(instance, "TobiiCalibrationApply end");
            PiLog.i(instance, "applyError:" + tobiiErrorMessage(error));
            // True only when the native compute-and-apply reports no error.
            return error == tobii_error_t.TOBII_ERROR_NO_ERROR;
        }
    }

    public void TobiiSetLensConfigurationExtended(float ipd)
    {
        // Takes 3 mm off and splits the rest evenly: ipd 64 gives 61, so left x = 30.5 and right x
        // = -30.5.
        ipd -= 3f;

        var configuration = new tobii_lens_configuration_t();
        configuration.left_xyz = new TobiiVector3() { x = ipd / 2f, y = 0f, z = 0f };
        configuration.right_xyz = new TobiiVector3() { x = -ipd / 2f, y = 0f, z = 0f };

        if (_writable == tobii_lens_configuration_writable_t.TOBII_LENS_CONFIGURATION_WRITABLE)
        {
            tobii_error_t error = tobii_error_t.TOBII_ERROR_NO_ERROR;
            lock (_deviceLock)
            {
                // With no device, error stays NO_ERROR and nothing is logged.
                if (_device != IntPtr.Zero)
                {
                    error = Interop.tobii_set_lens_configuration(_device, ref configuration);
                }
            }
            if (error != tobii_error_t.TOBII_ERROR_NO_ERROR)
            {
                PiLog.i(instance, "set lens configuration: " + tobiiErrorMessage(error));
            }
        }
    }

    void OnDestroy()
    {
        PiLog.i(instance, "TobiiManager onDestroy start");
        _processInBackground = false;
        // Joined before the device is destroyed so the pump no longer uses it; the flag takes
        // effect only once the current wait returns.
        if (_backgroundThread.IsAlive)
        {
            _backgroundThread.Join();
        }

        if (_device != IntPtr.Zero)
        {

            TobiiWearableUnsubscribe();
            TobiiGazeUnsubscribe();

            Interop.tobii_device_destroy(_device);
            _device = IntPtr.Zero;
        }
        Interop.tobii_api_destroy(_api);
        // Cleared before the final log, so that log gets a null context.
        instance = null;
        PiLog.i(instance, "TobiiManager onDestroy end");
    }

    /// <summary>
    /// Native code calls these static methods, and MonoPInvokeCallback marks them so AOT builds can
    /// create the reverse P/Invoke entry. This one prefixes each native log line with its level.
    /// </summary>
    [MonoPInvokeCallback(typeof(Interop.tobii_log_func_t))]
    private static void LogCallback(IntPtr context, tobii_log_level_t level, string text)
    {
        PiLog.i(instance, level + " " + text);
    }

    [MonoPInvokeCallback(typeof(tobii_device_url_receiver_t))]
    private static void DeviceUrlReceiver(string url, IntPtr userData)
    {
        // userData is the handle made in ProcessLoop, so Target is the list being filled.
        GCHandle gch = GCHandle.FromIntPtr(userData);
        List<string> urls = gch.Target as List<string>;
        urls.Add(url);
    }

    /// <summary>
    /// Runs on the background thread during callback processing, so TobiiWearableSubscribe
    /// listeners are invoked there.
    /// </summary>
    [MonoPInvokeCallback(typeof(tobii_wearable_consumer_data_callback_t))]
    private static void PositionGuideCallback(ref tobii_wearable_consumer_data_t data, nint user_data)
    {
        EventManager.GetInstance().EventListener(EventType.TobiiWearableSubscribe, instance,
            new TobiiWearableSubscribeArgs { data = data });
    }

    /// <summary>
    /// Forwards foveated gaze samples as TobiiGazePoint events, also on the background thread.
    /// </summary>
    [MonoPInvokeCallback(typeof(tobii_wearable_foveated_gaze_callback_t))]
    private static void GazePointCallback(ref tobii_wearable_foveated_gaze_t data, nint user_data)
    {
        EventManager.GetInstance().EventListener(EventType.TobiiGazePoint, instance,
            new TobiiGazePointArgs { data = data });
    }

    /// <summary>
    /// Receives data only after TobiiAdvanceSubscribe has registered it.
    /// </summary>
    [MonoPInvokeCallback(typeof(tobii_wearable_advanced_data_callback_t))]
    private static void AdvanceDataCallback(ref tobii_wearable_advanced_data_t data, nint user_data)
    {
        EventManager.GetInstance().EventListener(EventType.TobiiAdvanceData, instance,
            new TobiiAdvanceDataArgs { data = data });
    }
}

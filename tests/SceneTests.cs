/*
 * Drives the scene the start builds through each job, one test at a time. Start writes a key file
 * into a fresh streaming-assets folder, starts a HeadsetService and a Scene, and steps frames
 * until the first panel shows and, with a key, until the tracker's device handle is set. Tests
 * then pass commands to Scene.Run and either step frames (Until, Steps, Press) or wait on
 * wall-clock time (Wait, Sample) for work done off the frame loop. Everything logged lands in a
 * string writer that tests search, and Dispose shuts the stub engine down and resets shared static
 * state.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PVR.Unity;
using Tobii.StreamEngine;
using UnityEngine;
using Xunit;

/// <summary>
/// Each job through the scene that the start builds, stepping its frames.
/// </summary>
public class SceneTests : IDisposable
{
    /// <summary>
    /// Receives everything the stub Debug.Log writes once the constructor points Console.Error at
    /// it; Log reads it back.
    /// </summary>
    private readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Set by Start and disposed by Dispose without a null check, so every test must call Start.
    /// </summary>
    private HeadsetService service;
    private Scene scene;

    public SceneTests()
    {
        Console.SetError(log);
        // A fresh folder per test, so the key file Start writes, or its absence, cannot carry over
        // to the next test.
        Application.streamingAssetsPath = Directory.CreateTempSubdirectory().FullName;
    }

    public void Dispose()
    {
        // Sends OnDisable and OnDestroy to every behaviour, empties the object list and clears
        // isQuitting, so the next test's Scene starts from nothing.
        Engine.Shutdown();
        service.Dispose();
        // SimulatedTracker.Connected is static and outlives the test, so it is set back to true
        // for whichever test runs next.
        SimulatedTracker.Connected = true;
    }

    // Each test writes a key of its own, which the tracker refuses.
    private void Start(int appType = 1, bool key = true, bool serve = true)
    {
        if (key)
        {
            // Encoding.Unicode stores the text as UTF-16 bytes; without this file no tracker
            // starts, and WithoutKeyFileNoTrackerRunsButTheScreensWork checks that a
            // FileNotFoundException is logged.
            File.WriteAllBytes(Path.Combine(Application.streamingAssetsPath, "se_license_key_tobii.bytes"), Encoding.Unicode.GetBytes("test key"));
        }
        // The first argument decides the first panel (1 gives CALIBRATION, 2 gives
        // HEADSET_POSITION_ADJUSTMENT, as StartShowsThePanelOfTheAppType checks), and 64 is the
        // IPD that AutoTuneShowsTheServiceIpdAndStepsIt later reads back from the service.
        service = new HeadsetService(appType, 64, 0);
        if (!serve)
        {
            // Disposed at once, so the scene is given a port that nothing serves; the port number
            // is still read from the disposed service.
            service.Dispose();
        }
        ConnectToServer.GetInstance().Port = service.port;
        scene = new Scene();
        // When nothing is served no panel will ever show, so the condition is already true and
        // Until steps exactly one frame.
        Until(() => !serve || scene.Shown != null);
        if (key)
        {
            // The device handle is set off the frame loop, so this waits on wall-clock time
            // instead of stepping frames; without a key the handle would never be set.
            Wait(() => scene.Manager.Device != IntPtr.Zero);
        }
    }

    private void Until(Func<bool> done)
    {
        // At most 300 frames with a 5 ms pause after each, so about 1.5 s of waiting besides the
        // frames' own time.
        for (int frame = 0; frame < 300; frame++)
        {
            // A frame is stepped before the first check, so even a condition that is already true
            // costs one frame.
            scene.Step();
            if (done())
            {
                return;
            }
            Thread.Sleep(5);
        }
        // Reached only after all 300 frames; the condition is checked once more so that work
        // finished on another thread during the last pause still passes.
        Assert.True(done());
    }

    private static void Wait(Func<bool> done)
    {
        // Checks before each 5 ms sleep, so it returns at once when done is already true, and
        // gives up after 2000 tries, about 10 s; it never steps a frame, so it only suits work
        // that moves on without the frame loop.
        for (int i = 0; i < 2000 && !done(); i++)
        {
            Thread.Sleep(5);
        }
        Assert.True(done());
    }

    private void Steps(int frames)
    {
        for (int frame = 0; frame < frames; frame++)
        {
            scene.Step();
        }
    }

    // A command that presses: its frame, then the one in which it is let go.
    private void Press(string command)
    {
        scene.Run(command);
        // The second frame releases the key, so that a following Press of the same key counts as a
        // new change.
        Steps(2);
    }

    // A tracker sample, once the screens' listeners have had it, and the frames after it.
    private void Sample(string command, int frames = 1)
    {
        using (var heard = new ManualResetEventSlim())
        {
            // The listener may run on another thread, hence an event handle that the test thread
            // can block on.
            EventHandler listener = (sender, args) => heard.Set();
            // Added before Run so that a sample delivered at once cannot be missed.
            EventManager.GetInstance().AddListener(EventType.TobiiWearableSubscribe, listener);
            scene.Run(command);
            // Fails the test if no sample reaches the listeners within 5 s.
            Assert.True(heard.Wait(5000));
            EventManager.GetInstance().RemoveListener(EventType.TobiiWearableSubscribe, listener);
        }
        // The frames after the sample let the scene act on what its listeners got;
        // AutoTuneShowsTheServiceIpdAndStepsIt passes 0 to see the state before any such frame.
        Steps(frames);
    }

    private string Log()
    {
        // Other threads can log while the test reads, so the read holds a lock on Console.Error,
        // the synchronized wrapper Console.SetError put around the writer, and no write runs in
        // the middle of it.
        lock (Console.Error)
        {
            return log.ToString();
        }
    }

    /// <summary>
    /// First throws when no panel has that name, so a misspelt name fails the test instead of
    /// giving null.
    /// </summary>
    private GameObject Panel(string name) => scene.Manager.PanelList.First(panel => panel.name == name);

    [Theory]
    [InlineData(1, "CALIBRATION")]
    [InlineData(2, "HEADSET_POSITION_ADJUSTMENT")]
    public void StartShowsThePanelOfTheAppType(int appType, string panel)
    {
        Start(appType);
        Assert.Equal(panel, scene.Shown);
        // Starting also sets PVRSession's disable_hmd_ipd_auto_adjust to 1, for both app types.
        Assert.Equal(1, PVRSession.instance.intConfig["disable_hmd_ipd_auto_adjust"]);
    }

    [Fact]
    public void GazeCheckHighlightsThePointLookedAtAndLeadsOn()
    {
        Start();
        var calibration = Panel("CALIBRATION").GetComponent<EyeTrackingCalibration>();
        var point = calibration.eyePointList[0];
        scene.Run("gaze 0 0 0 0.196 0 0.98");
        // The gaze first highlights the point; after a tracker sample it should grow to scale 1.5,
        // then go back to NormalSpr at scale 1 with the sound played once.
        Until(() => point.sprite == calibration.HighSpr);
        Sample("gaze 0 0 0 0.196 0 0.98");
        Until(() => point.transform.localScale.x == 1.5f);
        Until(() => point.sprite == calibration.NormalSpr);
        Assert.Equal(1f, point.transform.localScale.x);
        Assert.Equal(1, calibration.audio.timesPlayed);
        // A second gaze at the same point plays the sound again.
        scene.Run("gaze 0 0 0 0.196 0 0.98");
        Until(() => calibration.audio.timesPlayed == 2);

        // ctrl+q toggles the calibration point: the first press shows it and the second hides it.
        Press("ctrl+q");
        Assert.True(calibration.point.gameObject.activeSelf);
        Press("ctrl+q");
        Assert.False(calibration.point.gameObject.activeSelf);

        // a and enter both lead to the instruction panel with text1 hidden and text3 shown; the
        // panel command brings CALIBRATION back between the two presses.
        Press("a");
        Assert.Equal("CALIBRATION_INSTRUCTION", scene.Shown);
        Assert.False(calibration.text1.activeSelf);
        Assert.True(calibration.text3.activeSelf);
        scene.Run("panel CALIBRATION");
        Press("enter");
        Assert.Equal("CALIBRATION_INSTRUCTION", scene.Shown);

        scene.Run("panel CALIBRATION");
        // b and escape each quit; isQuitting is cleared between them so that the escape check
        // cannot pass on b's result.
        Press("b");
        Assert.True(Application.isQuitting);
        Application.isQuitting = false;
        Press("escape");
        Assert.True(Application.isQuitting);
    }

    [Fact]
    public void InstructionsLeadOnWithAOrEnterOnly()
    {
        Start();
        scene.Run("panel CALIBRATION_INSTRUCTION");
        // On the instruction panel escape neither quits nor leads on.
        Press("escape");
        Assert.Equal("CALIBRATION_INSTRUCTION", scene.Shown);
        Assert.False(Application.isQuitting);
        Press("a");
        Assert.Equal("PANEL", scene.Shown);
        scene.Run("panel CALIBRATION_INSTRUCTION");
        Press("enter");
        Assert.Equal("PANEL", scene.Shown);
    }

    [Theory]
    [InlineData("AUTO_REGULATION_ANOMALY_1", "CALIBRATION_INSTRUCTION", false)]
    [InlineData("AUTO_REGULATION_ANOMALY_2", "CALIBRATION", true)]
    public void AnomalyPagesLeadOnByPage(string page, string next, bool quits)
    {
        Start();
        scene.Run("panel " + page);
        var anomaly = Panel(page).GetComponent<AutoregulationAnomaly>();
        // Both pages open with the left image normal and the right one highlighted.
        Assert.Equal(anomaly.NormalSprite, anomaly.LeftImage.sprite);
        Assert.Equal(anomaly.HighSprite, anomaly.RightImage.sprite);
        Press("b");
        // Only the second page quits on b or escape; isQuitting is cleared between the two presses
        // so that each is checked on its own.
        Assert.Equal(quits, Application.isQuitting);
        Application.isQuitting = false;
        Press("escape");
        Assert.Equal(quits, Application.isQuitting);
        // Quitting leaves the panel as it is, so a still acts on the same page: page 1 leads to
        // CALIBRATION_INSTRUCTION, page 2 to CALIBRATION.
        Press("a");
        Assert.Equal(next, scene.Shown);
        scene.Run("panel " + page);
        Press("enter");
        Assert.Equal(next, scene.Shown);
    }

    [Fact]
    public void AutoTuneShowsTheServiceIpdAndStepsIt()
    {
        Start();
        var autoTune = Panel("AUTO_TUNE_IPD").GetComponent<AutoTuneIPD>();
        scene.Run("panel AUTO_TUNE_IPD");
        // Handled in the next frame, on the main thread.
        Sample("guide 0.3 0.5 0.7 0.5", 0);
        // With no frame stepped after the sample, nothing has been handled yet and the service
        // still holds its starting 64.
        Assert.Equal(64, service.ipd);
        Steps(1);
        // One frame later the screen shows the IPD it read from the service, and this guide has
        // moved the service up by one, 64 to 65.
        Assert.Equal("64.0mm", autoTune.IPDText.text);
        Assert.Equal(65, service.ipd);
        Assert.Equal(-27f, autoTune.LeftEye.transform.localPosition.x, 3);
        Assert.Equal(26f, autoTune.RightEye.transform.localPosition.x, 3);
        Assert.Equal(-10f, autoTune.LeftEye.transform.localPosition.y, 3);
        Assert.Equal(-40f, autoTune.LeftLine.transform.localPosition.x);
        Assert.Equal(40f, autoTune.RightTriangle.transform.localPosition.x);
        Assert.Equal(30.5f, SimulatedTracker.LensConfiguration.left_xyz.x);
        Assert.Equal(-30.5f, SimulatedTracker.LensConfiguration.right_xyz.x);

        // Within 0.1 s of frames of the last step, no other.
        Sample("guide 0.3 0.5 0.7 0.5");
        Assert.Equal(65, service.ipd);
        Steps(7);
        // Seven frames after the last step a step is allowed again, and the opposite guide moves
        // the service down by one, 65 to 64.
        Sample("guide 0.7 0.5 0.3 0.5");
        Assert.Equal(64, service.ipd);
        Steps(7);
        // The IPD is set directly on the service; neither of the two samples that follow moves it,
        // so 72 stays 72 and 58 stays 58.
        service.ipd = 72;
        Sample("guide 0.3 0.5 0.7 0.5");
        Assert.Equal(72, service.ipd);
        service.ipd = 58;
        Sample("guide 0.7 0.5 0.3 0.5");
        Assert.Equal(58, service.ipd);

        // Once aligned, no more steps until the screen is shown again.
        Sample("guide 0.5 0.5 0.55 0.5");
        Sample("guide 0.3 0.5 0.7 0.5");
        // After the aligned sample, a guide that stepped the IPD before now leaves it at 58.
        Assert.Equal(58, service.ipd);
        // Showing another panel and then this one again starts it afresh, so seven frames later
        // the same guide steps 58 to 59.
        scene.Run("panel PANEL");
        scene.Run("panel AUTO_TUNE_IPD");
        Steps(7);
        Sample("guide 0.3 0.5 0.7 0.5");
        Assert.Equal(59, service.ipd);

        // a leads on to EYETRACKING_OVER, while b goes back to HEADSET_POSITION_ADJUSTMENT.
        Press("a");
        Assert.Equal("EYETRACKING_OVER", scene.Shown);
        scene.Run("panel AUTO_TUNE_IPD");
        Press("b");
        Assert.Equal("HEADSET_POSITION_ADJUSTMENT", scene.Shown);
    }

    [Fact]
    public void CalibrationCallsReachTheTracker()
    {
        Start();
        var manager = scene.Manager;
        Assert.True(manager.TobiiCalibrationStart());
        // A second start while a calibration is running is refused.
        Assert.False(manager.TobiiCalibrationStart());
        // Apply succeeds only after data has been collected and while the calibration is still
        // running; after Stop it fails again.
        Assert.False(manager.TobiiCalibrationApply());
        manager.TobiiCalibrationCollectData(new Vector3(0f, 0f, 1f));
        Assert.True(manager.TobiiCalibrationApply());
        manager.TobiiCalibrationStop();
        Assert.False(manager.TobiiCalibrationApply());
        // Finishing records eyetracking_calibrated = 1 in PVRSession's config.
        manager.FinishCalibration();
        Assert.Equal(1, PVRSession.instance.intConfig["eyetracking_calibrated"]);
    }

    [Fact]
    public void AdvancedDataIsRefusedForWantOfLicence()
    {
        Start();
        int advanced = 0;
        EventHandler listener = (sender, args) => advanced++;
        EventManager.GetInstance().AddListener(EventType.TobiiAdvanceData, listener);
        // The test key is refused, so the subscription is expected to log an insufficient-licence
        // error and raise no advanced data event even after a sample arrives.
        scene.Manager.TobiiAdvanceSubscribe();
        Sample("guide 0.5 0.5 0.5 0.5");
        EventManager.GetInstance().RemoveListener(EventType.TobiiAdvanceData, listener);
        Assert.Contains("advanceSubscribeError:TOBII_ERROR_INSUFFICIENT_LICENSE", Log());
        Assert.Equal(0, advanced);
    }

    [Fact]
    public void WithoutKeyFileNoTrackerRunsButTheScreensWork()
    {
        Start(key: false);
        // Gives a tracker start 300 ms in which to happen before checking that none did.
        Thread.Sleep(300);
        Assert.Equal(IntPtr.Zero, scene.Manager.Device);
        Assert.Contains("FileNotFoundException", Log());
        // The panels still answer input without a device.
        Press("a");
        Assert.Equal("CALIBRATION_INSTRUCTION", scene.Shown);
    }

    [Fact]
    public void UnreachableServiceIsLoggedAndNoPanelChanges()
    {
        Start(serve: false);
        // Five frames give the failed getAppType request time to be logged; with no app type, no
        // panel is ever shown.
        Steps(5);
        Assert.Contains("getAppType dropped", Log());
        Assert.Null(scene.Shown);

        // Without the service's IPD, auto tune takes no step.
        scene.Run("panel AUTO_TUNE_IPD");
        // A send to the unreachable service would be logged as dropped, as getAppType is, so the
        // absence of a setIpd line shows that no step was tried.
        Sample("guide 0.3 0.5 0.7 0.5");
        Assert.DoesNotContain("setIpd dropped", Log());
    }

    [Fact]
    public void DroppedConnectionIsRetriedThenMadeAfresh()
    {
        Start();
        IntPtr first = scene.Manager.Device;
        scene.Run("drop");
        // The handle is cleared once the reconnect attempts, recorded in the log, give up.
        Wait(() => scene.Manager.Device == IntPtr.Zero);
        Assert.Contains("try tobii_device_reconnect: 6", Log());
        scene.Run("restore");
        Wait(() => scene.Manager.Device != IntPtr.Zero);
        // A handle different from the first shows that the connection was made afresh instead of
        // reconnected.
        Assert.NotEqual(first, scene.Manager.Device);
        // Samples reach the listeners again over the new connection; otherwise Sample fails the
        // test.
        Sample("guide 0.5 0.5 0.5 0.5");
    }
}

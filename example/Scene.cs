/*
 * Builds the test scene once, in the constructor: every object is created without a parent, and
 * the root and panels start inactive. The screen components get their fields wired to child
 * objects, which are recorded per panel name in Contents, and only then is the root switched on.
 * Run turns one typed line into simulated input: button presses go through Press into held, while
 * tracker commands queue samples on SimulatedTracker or toggle its connection. Step advances the
 * engine one frame and then releases every held button, so a press is down for exactly that frame.
 * Shown and State read back the active panel and its recorded children.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PimDeWitte.UnityMainThreadDispatcher;
using PVR.Unity;
using Tobii.StreamEngine;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

/// <summary>
/// The scene that the engine loads on the headset: a root holding TobiiManager and one panel for each
/// TobiiManager.Panel, with the screens' fields set before they become active. Run takes the typed
/// commands; Step plays one frame.
/// </summary>
public class Scene
{
    public readonly TobiiManager Manager;
    /// <summary>
    /// Children of each panel, keyed by the panel's enum name. They are separate top-level objects,
    /// not parented to the panel, so this map is their only link to it, and hiding a panel leaves
    /// their own active flags unchanged.
    /// </summary>
    public readonly Dictionary<string, List<GameObject>> Contents = new Dictionary<string, List<GameObject>>();
    /// <summary>
    /// Both sprites are shared by every screen; their names, normal and highlight, are what State
    /// prints.
    /// </summary>
    private readonly Sprite normal = new Sprite { name = "normal" }, high = new Sprite { name = "highlight" };
    /// <summary>
    /// Controls pressed since the last Step; Step sets each back to up and empties the list.
    /// </summary>
    private readonly List<ButtonControl> held = new List<ButtonControl>();

    public Scene()
    {
        var root = Hidden("Root");
        root.AddComponent<UnityMainThreadDispatcher>();
        root.AddComponent<PVRSession>();
        root.AddComponent<InputManager>();
        Manager = root.AddComponent<TobiiManager>();
        // Enum.GetNames lists the names in ascending value order, and Panel looks a panel up by
        // its (int) value, so the two agree only while the enum's values run 0, 1, 2 and so on
        // without gaps.
        Manager.PanelList = Enum.GetNames(typeof(TobiiManager.Panel)).Select(Hidden).ToList();
        // Every panel gets an empty child list, so Child can add to any panel name that matches an
        // enum name exactly; any other string throws KeyNotFoundException.
        Manager.PanelList.ForEach(panel => Contents[panel.name] = new List<GameObject>());

        var calibration = Panel(TobiiManager.Panel.CALIBRATION).AddComponent<EyeTrackingCalibration>();
        // Three eye points in a row, 0.2 apart at x -0.2, 0 and 0.2, all at depth z 1, each
        // starting with the normal sprite.
        calibration.eyePointList = new[] { -0.2f, 0f, 0.2f }.Select(x => Image("CALIBRATION", "eye point", new Vector3(x, 0f, 1f), normal)).ToArray();
        // Each point gets a sphere collider of radius 0.05; with centres 0.2 apart, the three
        // spheres never overlap.
        calibration.eyePointList.ToList().ForEach(point => point.gameObject.AddComponent<SphereCollider>().radius = 0.05f);
        calibration.leftEye = Image("CALIBRATION", "left eye", new Vector3(-0.1f, 0.2f, 1f), normal);
        calibration.rightEye = Image("CALIBRATION", "right eye", new Vector3(0.1f, 0.2f, 1f), normal);
        calibration.NormalSpr = normal;
        calibration.HighSpr = high;
        // The camera is neither parented nor listed in Contents, so State never reports it.
        calibration.cam = new GameObject("Camera").AddComponent<Camera>();
        calibration.audio = calibration.gameObject.AddComponent<AudioSource>();
        // default places the four texts at the origin, (0, 0, 0).
        calibration.text1 = Child("CALIBRATION", "text1", default);
        calibration.text2 = Child("CALIBRATION", "text2", default);
        calibration.text3 = Child("CALIBRATION", "text3", default);
        calibration.text4 = Child("CALIBRATION", "text4", default);
        calibration.point = Image("CALIBRATION", "gaze marker", default, normal);

        Panel(TobiiManager.Panel.CALIBRATION_INSTRUCTION).AddComponent<CalibrationInstructions>();
        // Both anomaly panels are wired alike; only the Page value tells them apart.
        Anomaly(TobiiManager.Panel.AUTO_REGULATION_ANOMALY_1, Page.one);
        Anomaly(TobiiManager.Panel.AUTO_REGULATION_ANOMALY_2, Page.two);

        var autoTune = Panel(TobiiManager.Panel.AUTO_TUNE_IPD).AddComponent<AutoTuneIPD>();
        autoTune.LeftEye = Child("AUTO_TUNE_IPD", "left eye", default);
        autoTune.RightEye = Child("AUTO_TUNE_IPD", "right eye", default);
        autoTune.LeftLine = Child("AUTO_TUNE_IPD", "left line", default);
        autoTune.RightLine = Child("AUTO_TUNE_IPD", "right line", default);
        autoTune.LeftTriangle = Child("AUTO_TUNE_IPD", "left triangle", default);
        autoTune.RightTriangle = Child("AUTO_TUNE_IPD", "right triangle", default);
        // OverList starts empty; Scene creates no objects for it.
        autoTune.OverList = new List<GameObject>();
        autoTune.IPDText = Child("AUTO_TUNE_IPD", "IPD text", default).AddComponent<Text>();

        // Only the root turns on. The panels were created inactive and unparented, so they stay
        // hidden and Shown is null until one of them is activated.
        root.SetActive(true);
    }

    /// <summary>
    /// The first active panel in enum order wins, so if two were active the one with the lower
    /// value is reported; gives null when none is active.
    /// </summary>
    public string Shown => Manager.PanelList.FirstOrDefault(panel => panel.activeSelf)?.name;

    // One frame of 1/60 s; what a command pressed is let go after it.
    public void Step()
    {
        // The engine plays the frame while the pressed controls are still down, so
        // wasPressedThisFrame can see them. Releasing them only afterwards is what makes each
        // press last exactly one frame.
        Engine.Step(1f / 60f);
        held.ForEach(control => control.Set(false));
        held.Clear();
    }

    public void Run(string command)
    {
        // RemoveEmptyEntries makes repeated spaces harmless. A blank line leaves no words, so
        // FirstOrDefault gives null and the default branch reports it as an unknown command.
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Every word after the command becomes a number, parsed in invariant culture with a dot. A
        // word that doesn't parse becomes 0, so "guide 1 x 2 3" feeds 1, 0, 2, 3 and still counts
        // as four numbers.
        float[] n = words.Skip(1).Select(word => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out float value) ? value : 0f).ToArray();
        switch (words.FirstOrDefault())
        {
            case "a": Press(Gamepad.current.aButton); break;
            case "b": Press(Gamepad.current.bButton); break;
            case "enter": Press(Keyboard.current.enterKey); break;
            case "escape": Press(Keyboard.current.escapeKey); break;
            // Both keys go down in the same frame and are released together at the next Step.
            case "ctrl+q": Press(Keyboard.current.ctrlKey); Press(Keyboard.current.qKey); break;
            // Needs exactly four numbers: left x y, then right x y. With any other count the when
            // clause fails and default prints unknown command. The gaze fields keep their
            // defaults, so the gaze validity is TOBII_VALIDITY_INVALID, the enum's zero value.
            case "guide" when n.Length == 4:
                SimulatedTracker.Feed(new tobii_wearable_consumer_data_t { left = Guide(n[0], n[1]), right = Guide(n[2], n[3]) });
                break;
            // Six numbers: the gaze origin x y z in mm, then the direction x y z; the position
            // guides stay at their invalid default.
            case "gaze" when n.Length == 6:
                SimulatedTracker.Feed(new tobii_wearable_consumer_data_t
                {
                    gaze_origin_combined_mm_xyz = new TobiiVector3 { x = n[0], y = n[1], z = n[2] },
                    gaze_direction_combined_validity = tobii_validity_t.TOBII_VALIDITY_VALID,
                    gaze_direction_combined_normalized_xyz = new TobiiVector3 { x = n[3], y = n[4], z = n[5] }
                });
                break;
            // drop and restore only flip the flag; Interop reads it on its next call.
            case "drop": SimulatedTracker.Connected = false; break;
            case "restore": SimulatedTracker.Connected = true; break;
            // The name must match an enum name exactly, case included; Enum.TryParse also accepts
            // numeric text such as 2.
            case "panel" when Enum.TryParse(words[1], out TobiiManager.Panel panel): Manager.ChangePanel(panel); break;
            case "state": Console.WriteLine(State()); break;
            default: Console.WriteLine("unknown command: " + command); break;
        }
    }

    public string State()
    {
        if (Shown == null)
        {
            return "no panel shown";
        }
        // Writes one indented line per recorded child, in creation order, with its active flag,
        // position and scale. The sprite or text is added only when that component is present, and
        // an Image whose sprite is null, as the anomaly buttons start, prints an empty sprite
        // name.
        return Shown + string.Concat(Contents[Shown].Select(o => "\n  " + o.name + (o.activeSelf ? " shown" : " hidden")
            + " at " + o.transform.position + " scale " + o.transform.localScale
            + (o.GetComponent<Image>() != null ? " sprite " + o.GetComponent<Image>().sprite?.name : "")
            + (o.GetComponent<Text>() != null ? " text " + o.GetComponent<Text>().text : "")));
    }

    private void Press(ButtonControl control)
    {
        control.Set(true);
        held.Add(control);
    }

    private static tobii_wearable_consumer_eye_t Guide(float x, float y) => new tobii_wearable_consumer_eye_t
    {
        position_guide_validity = tobii_validity_t.TOBII_VALIDITY_VALID,
        position_guide_xy = new TobiiVector2 { x = x, y = y }
    };

    private static GameObject Hidden(string name)
    {
        var gameObject = new GameObject(name);
        gameObject.SetActive(false);
        return gameObject;
    }

    private GameObject Panel(TobiiManager.Panel panel) => Manager.PanelList[(int)panel];

    /// <summary>
    /// The panel argument is a Contents key, that is, the enum name as text.
    /// </summary>
    private GameObject Child(string panel, string name, Vector3 position)
    {
        var child = new GameObject(name);
        child.transform.position = position;
        Contents[panel].Add(child);
        return child;
    }

    private Image Image(string panel, string name, Vector3 position, Sprite sprite)
    {
        var image = Child(panel, name, position).AddComponent<Image>();
        image.sprite = sprite;
        return image;
    }

    private void Anomaly(TobiiManager.Panel panel, Page page)
    {
        var anomaly = Panel(panel).AddComponent<AutoregulationAnomaly>();
        anomaly.AutoregulationPage = page;
        // panel.ToString() yields the enum name, the same key Contents was filled with. The two
        // buttons sit 100 units apart, at x -50 and 50, and start with no sprite.
        anomaly.LeftImage = Image(panel.ToString(), "left button", new Vector3(-50f, 0f, 0f), null);
        anomaly.RightImage = Image(panel.ToString(), "right button", new Vector3(50f, 0f, 0f), null);
        anomaly.NormalSprite = normal;
        anomaly.HighSprite = high;
    }
}

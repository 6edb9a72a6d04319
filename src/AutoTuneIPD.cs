/*
 * Steers the lens spacing (IPD) toward the eye positions the tracker reports. While the panel is
 * enabled, each valid position-guide sample places two eye markers and asks the service for the
 * current IPD. When the eyes sit off-centre unevenly, the handler also sends an IPD 1 mm larger or
 * smaller. The getIpd reply lands in ShowIPD, which stores the value, hands it to TobiiManager for
 * the lens configuration and redraws the text and line markers.
 */
using System.Collections.Generic;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.UI;

public class AutoTuneIPD : MonoBehaviour
{
    public GameObject LeftEye;
    public GameObject RightEye;
    public GameObject LeftLine;
    public GameObject RightLine;
    public GameObject LeftTriangle;
    public GameObject RightTriangle;
    public List<GameObject> OverList;
    public Text IPDText;
    /// <summary>
    /// Starts above 0.1 so the first correction can go out at once; Update only grows it while it
    /// is below 0.1.
    /// </summary>
    private float timer = 0.2f;
    /// <summary>
    /// Stays 0 until the first getIpd reply reaches ShowIPD.
    /// </summary>
    private double ipd;
    /// <summary>
    /// Set once both eyes are shifted alike; after that, setIpd sends nothing until OnEnable clears
    /// the flag again.
    /// </summary>
    private bool autoIpdComplete = false;

    private void OnEnable()
    {
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.getIpd, ShowIPD);
        ProtoManager.Instance.AddDelegateToDic(ProtoSocket.setIpd, SetIpdReply);
        EventManager.GetInstance().AddListener(EventType.TobiiWearableSubscribe, TobiiWearableSubscribeData);
        EventManager.GetInstance().AddListener(EventType.ButtonEvent, ButtonClick);
        autoIpdComplete = false;
    }

    public void TobiiWearableSubscribeData(object sender, System.EventArgs args)
    {
        // Samples come from the tracker thread, so they are handled on the main thread.
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            TobiiWearableSubscribeArgs eventData = (TobiiWearableSubscribeArgs)args;

            var left = eventData.data.left;
            var right = eventData.data.right;
            if (left.position_guide_validity == Tobii.StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID && right.position_guide_validity == Tobii.StreamEngine.tobii_validity_t.TOBII_VALIDITY_VALID)
            {
                // Requested on every valid sample, so ipd keeps following the service's value,
                // including after each step this handler sends.
                getIpd();


                float leftX = left.position_guide_xy.x;
                float leftY = left.position_guide_xy.y;
                float rightX = right.position_guide_xy.x;
                float rightY = right.position_guide_xy.y;


                // Maps 0..1 guide coordinates to marker offsets with y flipped: centre 0.5 puts
                // the left marker at (-23, -10) and the right one at (22, -10), and leftX 0.3
                // moves the left marker to x = -27.
                LeftEye.transform.localPosition = new Vector3((leftX - 0.5f) * 20f - 23f, (0.5f - leftY) * 20 - 10, 0);
                RightEye.transform.localPosition = new Vector3((rightX - 0.5f) * 20f + 22f, (0.5f - rightY) * 20 - 10, 0);

                float leftOffset = leftX - 0.5f;
                float rightOffset = rightX - 0.5f;

                // Offsets of -0.05 and 0.02 differ by 0.07, so the flag is set and no step follows
                // for this sample.
                if (System.Math.Abs(leftOffset - rightOffset) <= 0.1)
                {
                    autoIpdComplete = true;
                    return;
                }

                // The spacing is nudged by 1 mm per step, within 58..72 mm, once the service has given
                // the IPD. The timer limits steps to about one per 0.1 s of frames, and each step resets it.
                if ((leftX < 0.4 || rightX > 0.6) && ipd > 0 && ipd < 72 && timer > 0.1)
                {
                    ipd++;
                    setIpd();
                    timer = 0;
                }
                // Reached with timer > 0.1 only if the first branch did not fire, since that
                // branch resets timer; so each sample sends at most one step.
                if ((leftX > 0.6 || rightX < 0.4) && ipd > 58 && timer > 0.1)
                {
                    ipd--;
                    setIpd();
                    timer = 0;
                }
            }
        });
    }

    private void Update()
    {
        // Stops growing just past 0.1, which is all the sample handler tests.
        if (timer < 0.1f)
        {
            timer += Time.deltaTime;
        }
    }

    private void getIpd()
    {
        ProtoClass newProtocolUnity = new ProtoClass();
        newProtocolUnity.message = ProtoSocket.getIpd;
        newProtocolUnity.ready = true;
        newProtocolUnity.parameter = new Parameter();
        ConnectToServer.GetInstance().SendMessage(newProtocolUnity);
    }

    private void setIpd()
    {
        if (autoIpdComplete)
        {
            return;
        }

        ProtoClass newProtocolUnity = new ProtoClass();
        newProtocolUnity.message = ProtoSocket.setIpd;
        newProtocolUnity.ready = true;
        newProtocolUnity.parameter = new Parameter();
        newProtocolUnity.parameter.ipd = ipd;
        ConnectToServer.GetInstance().SendMessage(newProtocolUnity);
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs eventData = (InputButtonArgs)args;

        // A moves on to the end panel; B goes back to headset position adjustment.
        switch (eventData.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.EYETRACKING_OVER);
                break;
            case InputKey.B:
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.HEADSET_POSITION_ADJUSTMENT);
                break;
        }
    }

    public void ShowIPD(Parameter parameter)
    {
        ipd = parameter.ipd;
        TobiiManager.instance.TobiiSetLensConfigurationExtended((float)ipd);
        IPDText.text = ipd.ToString("f1") + "mm";

        // Spreads the markers 5 units per mm above 58: ipd 64 gives v = 30, which puts the left
        // items at x = -40 and the right ones at 40, while 58 puts them at ±10.
        float v = ((float)ipd - 58) * 5f;
        LeftLine.transform.localPosition = new Vector3(-v - 10, -20, 0);
        LeftTriangle.transform.localPosition = new Vector3(-v - 10, -30, 0);
        RightLine.transform.localPosition = new Vector3(v + 10, -20, 0);
        RightTriangle.transform.localPosition = new Vector3(v + 10, -30, 0);
    }

    private void SetIpdReply(Parameter parameter)
    {
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener(EventType.TobiiWearableSubscribe, TobiiWearableSubscribeData);
        EventManager.GetInstance().RemoveListener(EventType.ButtonEvent, ButtonClick);
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.getIpd);
        ProtoManager.Instance.RemoveDelegateToDic(ProtoSocket.setIpd);
    }
}

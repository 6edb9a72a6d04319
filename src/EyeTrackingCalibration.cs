/*
 * Gives gaze feedback on a set of target images before calibration. Each valid sample from the
 * wearable tracker event becomes a world-space ray from the camera, and Physics.Raycast finds what
 * it hits. The hit point moves a debug marker. When the hit object is one of the targets, that
 * target pulses with a sprite swap, a scale tween and a sound. Button A or Enter moves on to the
 * calibration instructions, B or Escape quits, and Ctrl+Q toggles the marker.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PimDeWitte.UnityMainThreadDispatcher;
using UnityEngine;
using UnityEngine.UI;
using Tobii.StreamEngine;
using UnityEngine.InputSystem;

public class EyeTrackingCalibration : MonoBehaviour
{
    public Image[] eyePointList;
    public Image leftEye;
    public Image rightEye;
    public Sprite NormalSpr;
    public Sprite HighSpr;
    public Camera cam;
    public AudioSource audio;
    public GameObject text1;
    public GameObject text2;
    public GameObject text3;
    public GameObject text4;
    public Image point;
    /// <summary>
    /// Parallel to eyePointList: true means that target may start a pulse. OnEnable rebuilds it
    /// with every entry true.
    /// </summary>
    private bool[] canTween;
    private void Start()
    {
        // Start runs once per component, so the first pair of texts is set only on the first
        // enable; later enables keep whatever showText last chose.
        showText(true);
    }

    private void OnEnable()
    {
        PiLog.i(this, "onEnable");
        EventManager.GetInstance().AddListener(EventType.TobiiWearableSubscribe, TobiiGazePoint);
        EventManager.GetInstance().AddListener(EventType.ButtonEvent, ButtonClick);

        canTween = new bool[eyePointList.Length];
        for (int i = 0; i < canTween.Length; i++)
        {
            canTween[i] = true;
        }
    }

    public void TobiiGazePoint(System.Object sender, System.EventArgs args)
    {
        UnityMainThreadDispatcher.Instance().Enqueue(() =>
        {
            TobiiWearableSubscribeArgs eventData = (TobiiWearableSubscribeArgs)args;

            if (eventData.data.gaze_direction_combined_validity == tobii_validity_t.TOBII_VALIDITY_VALID)
            {
                // X is negated to move from tracker axes into Unity's left-handed camera space.
                // The origin below is negated alike and converted from mm to metres before it is transformed.
                var dir = new Vector3(-eventData.data.gaze_direction_combined_normalized_xyz.x, eventData.data.gaze_direction_combined_normalized_xyz.y, eventData.data.gaze_direction_combined_normalized_xyz.z);
                dir = cam.transform.TransformDirection(dir);    // direction into point space

                var startPos = new Vector3(-eventData.data.gaze_origin_combined_mm_xyz.x, eventData.data.gaze_origin_combined_mm_xyz.y, eventData.data.gaze_origin_combined_mm_xyz.z);
                // An origin of (30, -5, 20) mm arrives here as (-30, -5, 20) and leaves as (-0.03,
                // -0.005, 0.02) in camera-local metres.
                startPos /= 1000f;
                startPos = cam.transform.TransformPoint(startPos);

                RaycastHit hit;
                // With no hit, the marker stays where it was and no target reacts.
                if (Physics.Raycast(startPos, dir, out hit))
                {
                    point.transform.position = hit.point;
                    CheckSeePoint(hit.transform.gameObject);
                }

            }


        });
    }

    public void CheckSeePoint(GameObject go)
    {
        for (int i = 0; i < eyePointList.Length; i++)
        {
            if (go == eyePointList[i].gameObject && canTween[i])
            {
                // Cleared first so that hits during the 0.5 s pulse (0.25 s up to 1.5x, then 0.25
                // s back) do not restart it; the inner completion sets it back and restores the
                // sprite.
                canTween[i] = false;
                eyePointList[i].sprite = HighSpr;
                StartCoroutine(playAudioCoroutine());
                eyePointList[i].transform.DOScale(Vector3.one * 1.5f, 0.25f).OnComplete(() => {
                    eyePointList[i].transform.DOScale(Vector3.one, 0.25f).OnComplete(() => {
                        canTween[i] = true;
                        eyePointList[i].sprite = NormalSpr;
                    });
                });
                // Leaving here also keeps i at the matched index, and the tween callbacks capture
                // i and read it when they finish.
                break;
            }
        }
    }

    IEnumerator playAudioCoroutine()
    {
        yield return null;
        audio.Play();
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs eventData = (InputButtonArgs)args;
        switch (eventData.key)
        {
            case InputKey.A:
                showText(false);
                TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION_INSTRUCTION);
                break;
            case InputKey.B:
                Application.Quit();
                break;
        }
    }

    /// <summary>
    /// Starts false, so Ctrl+Q works only after Q has been released once; it is cleared on each
    /// toggle, so holding the keys toggles just once.
    /// </summary>
    private bool keyUp = false;
    private void Update()
    {
        if (Keyboard.current.qKey.isPressed && Keyboard.current.ctrlKey.isPressed && keyUp)
        {
            keyUp = false;
            point.gameObject.SetActive(!point.gameObject.activeInHierarchy);
        }

        if (Keyboard.current.qKey.wasReleasedThisFrame)
        {
            keyUp = true;
        }

        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(TobiiManager.Panel.CALIBRATION_INSTRUCTION);
            return;
        }

        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            Application.Quit();
            return;
        }
    }

    private void showText(bool show)
    {
        text1.SetActive(show);
        text2.SetActive(show);
        text3.SetActive(!show);
        text4.SetActive(!show);
    }

    private void OnDisable()
    {
        PiLog.i(this, "OnDisable");
        EventManager.GetInstance().RemoveListener(EventType.TobiiWearableSubscribe, TobiiGazePoint);
        EventManager.GetInstance().RemoveListener(EventType.ButtonEvent, ButtonClick);
    }
}

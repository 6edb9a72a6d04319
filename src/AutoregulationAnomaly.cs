/*
 * Handles input on an automatic-adjustment problem page, and AutoregulationPage picks the
 * behaviour. Controller A or Enter opens the calibration instructions on page one and calibration
 * on any other page. B or Escape quits only on page two. On enable the component registers its
 * button handler and resets the two button images.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AutoregulationAnomaly : MonoBehaviour
{
    public Page AutoregulationPage;
    private bool leftButton;
    public Image LeftImage;
    public Image RightImage;
    public Sprite NormalSprite;
    public Sprite HighSprite;

    private void OnEnable()
    {
        EventManager.GetInstance().AddListener(EventType.ButtonEvent, ButtonClick);
        // Cleared on each enable, so SetButtonSprite gives the right image HighSprite and the left
        // one NormalSprite.
        leftButton = false;
        SetButtonSprite();
    }

    public void ButtonClick(object sender, System.EventArgs args)
    {
        InputButtonArgs eventData = (InputButtonArgs)args;
        switch (eventData.key)
        {
            case InputKey.A:
                TobiiManager.instance.ChangePanel(AutoregulationPage != Page.one ? TobiiManager.Panel.CALIBRATION : TobiiManager.Panel.CALIBRATION_INSTRUCTION);
                break;
            case InputKey.B:
                if (AutoregulationPage == Page.two)
                {
                    Application.Quit();
                }
                break;
        }
    }

    private void Update()
    {
        if (Keyboard.current.enterKey.wasPressedThisFrame)
        {
            TobiiManager.instance.ChangePanel(AutoregulationPage != Page.one ? TobiiManager.Panel.CALIBRATION : TobiiManager.Panel.CALIBRATION_INSTRUCTION);
            return;
        }

        if (Keyboard.current.escapeKey.wasPressedThisFrame)
        {
            if (AutoregulationPage == Page.two)
            {
                Application.Quit();
            }
            return;
        }
    }

    private void SetButtonSprite()
    {
        // Skips when either image is unassigned, leaving both sprites as they are.
        if (LeftImage != null && RightImage != null)
        {
            if (leftButton)
            {
                LeftImage.sprite = HighSprite;
                RightImage.sprite = NormalSprite;
            }
            else
            {
                LeftImage.sprite = NormalSprite;
                RightImage.sprite = HighSprite;
            }
        }
    }

    private void OnDisable()
    {
        EventManager.GetInstance().RemoveListener(EventType.ButtonEvent, ButtonClick);
    }
}

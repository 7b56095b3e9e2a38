/*
 * Shows the scratch-card count and starts a scratch game of the chosen type. Each frame, Update
 * polls AdsManager to enable the reward button and to add 15 cards after a successful rewarded
 * video. It also runs a 30-second countdown that adds one free card each time it runs out. Every
 * change to the count is saved, shown and followed by CheckButtons.
 */
using UnityEngine;
using System;
using System.Timers;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class ScratchChooseScript : MonoBehaviour
{

    #region Variables

    public Button[] buttons;
    public Text Count_scratchs;
    public Text text_timer;
    public Button reward_button;
    bool is_showing = false;
    public Button BackBtn;
    /// <summary>
    /// Starts at 30 each time the scene loads and goes back to 30 each time it runs out.
    /// </summary>
    float timer = 30.0f;

    #endregion

    #region MonoFunction

    void Start()
    {
        // Timer
        StartCoroutine(TurnOnBack());

        // Stays disabled until Update sees a rewarded video ready.
        reward_button.interactable = false;

        // Set value
        Count_scratchs.text = GlobalControl.Instance.inventory.scratch.ToString();
        CheckButtons();
    }


    void Update()
    {
        if (!reward_button.interactable && AdsManager.instance.IsReadyRewardedVideo())
            reward_button.interactable = true;

        if (AdsManager.instance.success)
        {
            // The flag is cleared before crediting, so one successful video adds 15 cards only
            // once.
            AdsManager.instance.success = false;
            GlobalControl.Instance.inventory.scratch += 15;
            GlobalControl.Instance.SaveData();

            // Set value
            Count_scratchs.text = GlobalControl.Instance.inventory.scratch.ToString();
            CheckButtons();

            reward_button.interactable = false;
        }

        if (Input.GetKeyDown(KeyCode.Escape))
            Initiate.Fade("GamesScene", Color.black, 1.0f, false);

        if (!is_showing)
        {
            // Timer
            timer -= Time.deltaTime;

            // Formatting rounds to two places, so 12.3456 seconds shows as "12.35".
            text_timer.text = "You will get free scratch cards after " + timer.ToString("0.00") + " seconds";

            // Counts down only while is_showing is false. Below zero, one card is added and the
            // timer restarts at 30, dropping whatever fraction went past zero.
            if (timer < 0)
            {
                GlobalControl.Instance.inventory.scratch ++;
                GlobalControl.Instance.SaveData();

                // Set value
                Count_scratchs.text = GlobalControl.Instance.inventory.scratch.ToString();
                CheckButtons();


                timer = 30.0f;
            }

        }
    }
    #endregion

    #region PublicFunctions

    public void ClickButton(int click)
    {
        if (buttons[click].interactable)
        {
            // Show ads
            if (GlobalControl.Instance.counter > GlobalControl.Instance.ad
                && AdsManager.instance.IsReadyInterstitial())
            {
                AdsManager.instance.ShowInterstitial();

                // Generate next ad
                GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);

                GlobalControl.Instance.counter = 0;
            }

            // The clicked index is kept as type_scratch on GlobalControl before the scene change.
            GlobalControl.Instance.type_scratch = click;
            Initiate.Fade("ScratchScene", Color.black, 1.0f, false);
        }
    }


    public void RewardButton()
    {
        if (reward_button.interactable && AdsManager.instance.IsReadyRewardedVideo())
        {
            // "scratch" is passed to AdsManager as the rewarded-video argument.
            AdsManager.instance.ShowRewardedVideo("scratch");
        }
    }

    public void BackButton()
    {
        if(BackBtn.interactable)
            Initiate.Fade("GamesScene", Color.black, 1.0f, false);
    }

    #endregion

    #region PrivateFunctions

    private IEnumerator TurnOnBack()
    {
        yield return new WaitForSeconds(0.25f);

        BackBtn.interactable = true;
    }

    private void CheckButtons()
    {
        if (GlobalControl.Instance.inventory.scratch > 0)
        {
            // Only buttons 0 to Length-2 change; the last button in the array keeps its state
            // either way.
            for (int i = 0; i < buttons.Length - 1; i++)
                buttons[i].interactable = true;
        }
        else
        {
            for (int i = 0; i < buttons.Length - 1; i++)
                buttons[i].interactable = false;
        }
    }


    #endregion

}

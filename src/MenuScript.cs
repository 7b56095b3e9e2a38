/*
 * Runs the main menu scene. On Start it sets the mute icon, may open a one-time prompt panel,
 * fades to ProfileScene when no nick is saved, and may show an interstitial ad. The other public
 * methods are UI handlers that change scenes, step through the two prompt panels, toggle the
 * shared block_audio flag or open external pages. All lasting state is read from and written to
 * GlobalControl.Instance.
 */
using UnityEngine;
using System;
using System.Timers;
using UnityEngine.UI;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

public class MenuScript : MonoBehaviour
{

    #region Variables

    public GameObject MessagePanel;
    public GameObject MessagePanel2;
    /// <summary>
    /// Index 0 is the sound-on icon and index 1 the muted icon, matching block_audio false and
    /// true.
    /// </summary>
    public Sprite[] MuteAudio;
    public Image ButtonSprite;
    public Button ProfileButton;

    #endregion

    #region MonoFunction

    void Start()
    {
        // Add Timer
        StartCoroutine(TurnOnBack());

        if (GlobalControl.Instance.block_audio)
            ButtonSprite.sprite = MuteAudio[1];
        else
            ButtonSprite.sprite = MuteAudio[0];

        // Setting rate and saving right after the panel opens means the prompt is offered at most
        // once. Example: skins worth 2,000,000 and 1,200,000 sum to 3,200,000 and pass.
        if (!GlobalControl.Instance.inventory.rate && GlobalControl.Instance.first_load)
        {
            List<Item> skins = GlobalControl.Instance.inventory.all_skins;
            if (skins.Sum(x => x.value) >= 3000000)
            {
                MessagePanel.SetActive(true);
                GlobalControl.Instance.inventory.rate = true;
                GlobalControl.Instance.SaveData();
            }
        }
        GlobalControl.Instance.first_load = false;

        // Para ir al profile
        if (GlobalControl.Instance.inventory.nick == string.Empty)
            Initiate.Fade("ProfileScene", Color.black, 1.0f, false);

        // Mostrando los ads
        if (GlobalControl.Instance.counter > GlobalControl.Instance.ad
            && AdsManager.instance.IsReadyInterstitial())
        {
            // The next threshold is drawn from 9 to 13, since the int overload of Random.Range
            // excludes 14. The counter then restarts, so the next ad needs that many more rounds.
            AdsManager.instance.ShowInterstitial();

            // Generate next ad
            GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);

            GlobalControl.Instance.counter = 0;
        }

    }
    #endregion

    #region PublicFunctions


    public void ChangeScene(string scene)
    {
        Initiate.Fade(scene, Color.black, 1.0f, false);
    }

    public void ProfileClick()
    {
        if(ProfileButton.interactable)
          Initiate.Fade("ProfileScene", Color.black, 1.0f, false);
    }

    public void ButtonClick(int option)
    {
        // Options 0 and 3 close a panel, 1 swaps the first panel for the second, and 2 closes the
        // second and opens the store page. Any other value does nothing.
        switch (option)
        {
            case 0:
                // Ambas 
                MessagePanel.SetActive(false);
                break;

            case 1:
                // Ok!
                MessagePanel.SetActive(false);
                MessagePanel2.SetActive(true);
                break;

            case 2:
                MessagePanel2.SetActive(false);
                Application.OpenURL("https://play.google.com/store/apps/details?id=com.example.upgrader");
                break;

            case 3:
                // No
                MessagePanel2.SetActive(false);
                break;
        }
    }

    public void AudioClick()
    {
        GlobalControl.Instance.block_audio = !GlobalControl.Instance.block_audio;

        if (GlobalControl.Instance.block_audio)
            ButtonSprite.sprite = MuteAudio[1];
        else
            ButtonSprite.sprite = MuteAudio[0];
    }

    public void FacebookClick()
    {
        Application.OpenURL("https://www.facebook.com/ExampleGamePage");
    }

    #endregion

    #region PrivateFunctions

    private IEnumerator TurnOnBack()
    {
        yield return new WaitForSeconds(0.25f);

        ProfileButton.interactable = true;
    }

    #endregion

}

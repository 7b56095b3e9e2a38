/*
 * Lets the player enter a nickname and pick an avatar, and saves both into the shared inventory.
 * While the saved nick stays empty, MenuScript.Start fades to ProfileScene again, so leaving
 * without saving does not get past the menu.
 */
using UnityEngine;
using System;
using System.Timers;
using UnityEngine.UI;

public class ProfileScript : MonoBehaviour
{

    #region Variables

    public InputField inputfield;

    /// <summary>
    /// Avatar ids build GameObject names such as "avatar-01", which ChooseAvatar looks up.
    /// </summary>
    string current_avatar = "01";
    string nickname = string.Empty;

    #endregion

    #region MonoFunction

    void Start()
    {
        // Comprovar info
        if (GlobalControl.Instance.inventory.nick != string.Empty)
        {
            inputfield.text = GlobalControl.Instance.inventory.nick;
            nickname = GlobalControl.Instance.inventory.nick;
            ChooseAvatar(GlobalControl.Instance.inventory.avatar);
        }

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Initiate.Fade("Menu", Color.black, 1.0f, false);
    }
    #endregion

    #region PublicFunctions

    public void SaveButton()
    {
        // Whitespace-only names are refused, and the trimmed text is what gets stored.
        if(inputfield.text.Trim() != string.Empty)
        {
            GlobalControl.Instance.inventory.nick = inputfield.text.Trim();
            GlobalControl.Instance.inventory.avatar = current_avatar;
            GlobalControl.Instance.SaveData();

            Initiate.Fade("Menu", Color.black, 1.0f, false);
        }
    }

    public void ChooseAvatar(string id)
    {
        // The old avatar is reset before the new one is highlighted, so choosing the current
        // avatar again still leaves it green.
        GameObject last = GameObject.Find("avatar-" + current_avatar);
        last.GetComponent<Image>().color = Color.white;

        GameObject current = GameObject.Find("avatar-" + id);
        current.GetComponent<Image>().color = Color.green;

        current_avatar = id;
    }

    public void BackButton()
    {
        Initiate.Fade("Menu", Color.black, 1.0f, false);
    }

    #endregion

}

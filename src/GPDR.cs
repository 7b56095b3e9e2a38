/*
 * Shows a consent panel at startup unless a "GPDR" preference is already stored, first asking a
 * remote ad-config endpoint whether to show it. Accepting, or a response without "true", stores 1
 * so later launches skip the request, while network or HTTP errors show the panel.
 */
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

public class GPDR : MonoBehaviour {

    public GameObject _panel, GPDRText, DetailsPanel;

    private void Awake()
    {
        GPDRPanel();
    }

    public void AcceptGPDR()
    {
        PlayerPrefs.SetInt("GPDR", 1);
        PlayerPrefs.Save();
        HideGPDRPanel();
    }

    public void Details()
    {
        GPDRText.SetActive(false);
        DetailsPanel.SetActive(true);
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    void GPDRPanel()
    {
        // Only presence is tested, so any stored value suppresses the panel.
        if (PlayerPrefs.HasKey("GPDR"))
        {
            return;
        }
        StartCoroutine(ShowGPDRPanelIfInEea());
    }

    void HideGPDRPanel()
    {
        _panel.SetActive(false);
    }

    public void ExitButtonClick()
    {
        Application.Quit();
    }

    IEnumerator ShowGPDRPanelIfInEea ()
    {
        var show = true;
        using (var www = UnityWebRequest.Get("http://adservice.google.com/getconfig/pubvendors"))
        {
            www.chunkedTransfer = false;

            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                show = true;
            }
            else if (www.isDone)
            {
                var vendorsStr = Encoding.UTF8.GetString(www.downloadHandler.data);
                // Plain substring test, so "true" anywhere in the body shows the panel.
                show = vendorsStr.Contains("true");
                if (!show)
                {
                    PlayerPrefs.SetInt("GPDR", 1);
                    PlayerPrefs.Save();
                }
                else
                {
                    show = true;
                }  
            }

            // Once shown, the panel is hidden only through AcceptGPDR.
            if (show) {
                _panel.SetActive(true);
            }

        }
    }
}

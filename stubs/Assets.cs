// Stand-ins for the asset scripts the game uses: Fader (scene fade, no drawing), Colorizer (tint),
// and the ad service (AdsManager). Called members only.
using UnityEngine;
using UnityEngine.SceneManagement;

public class Fader : MonoBehaviour
{
    public bool start;
    public float fadeDamp;
    public string fadeScene;
    public Color fadeColor;

    void Update()
    {
        if (start)
        {
            start = false;
            SceneManager.LoadScene(fadeScene);
        }
    }
}

public class Colorizer : MonoBehaviour
{
    public Color TintColor;
}

/// <summary>Ad service stand-in: ads are always ready; a rewarded video counts as watched.</summary>
public class AdsManager : MonoBehaviour
{
    public static AdsManager instance;
    public bool success;

    void Awake() { instance = this; }

    public bool IsReadyInterstitial() { return true; }
    public bool IsReadyRewardedVideo() { return true; }
    public void ShowInterstitial() { Debug.Log("Ad: interstitial shown"); }

    public void ShowRewardedVideo(string placement)
    {
        Debug.Log("Ad: rewarded video " + placement + " watched");
        success = true;
    }
}

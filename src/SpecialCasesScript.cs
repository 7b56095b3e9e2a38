/*
 * Drives a menu that stores the chosen case type on GlobalControl.Instance and fades to CaseScene,
 * and returns to ToolsScene on Escape or the back button.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class SpecialCasesScript : MonoBehaviour
{
    public Button BackBtn;

    void Start()
    {
        StartCoroutine(TurnOnBack());
    }

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Initiate.Fade("ToolsScene", Color.black, 1f);
        }

    }

    public void ChangeScene(string type)
    {
        GlobalControl.Instance.case_type = type;
        Initiate.Fade("CaseScene", Color.black, 1f); 
    }

    public void BackButton()
    {
        // The back button only responds once TurnOnBack has made it interactable, 0.25 s after
        // Start.
        if(BackBtn.interactable == true)
            Initiate.Fade("ToolsScene", Color.black, 1f);
    }

    private IEnumerator TurnOnBack()
    {
        yield return new WaitForSeconds(0.25f);

        BackBtn.interactable = true;
    }

}

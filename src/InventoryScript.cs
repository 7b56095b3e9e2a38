/*
 * Shows the inventory screen. It builds buttons from a template in pages of 35, and adds a "plus"
 * tile while items remain, which loads the next page when clicked. Clicking a real item opens a
 * detail panel, and the reset path clears the inventory after confirmation. Clicks are ignored for
 * the first 0.25 seconds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class InventoryScript : MonoBehaviour
{
    public GameObject InventoryBtn;
    public GameObject SkinPanel;
    public Image skin_image;
    public Text skin_text, skin_value;
    public Text total_value,count_skins;
    /// <summary>
    /// loaded_skins counts the buttons created so far, and each new page starts from that index.
    /// </summary>
    private int loaded_skins,count_load=35;
    private bool is_showing;
    public GameObject MessagePanel;
	/// <summary>
	/// Starts true so that clicks arriving during scene entry are ignored until TurnOnBack clears
	/// it.
	/// </summary>
	private bool block = true;
    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
	    LoadInventory();
		StartCoroutine(TurnOnBack());
    }

    void LoadInventory()
    {
        List<Item> items = GlobalControl.Instance.inventory.all_skins;
        // Sorts the shared list in GlobalControl in place, not a copy.
        items.Sort(new ItemsComparer());
        int loop = 0;
        // For example, with 80 items the first call builds items 0 to 34, the next builds up to
        // 69, and the third builds up to 79.
        if (loaded_skins + count_load > items.Count)
        {
            loop = items.Count;
        }
        else
        {
            loop = loaded_skins + count_load;
        }

        for (int i = loaded_skins; i < loop; i++)
        {
            GameObject button = (GameObject)Instantiate(InventoryBtn);
            button.SetActive(true);
            InventoryButton invButton = button.GetComponent<InventoryButton>();
            invButton.SetData(items[i]);

            // Passing false keeps the template's local layout, so the grid's layout handles
            // positioning.
            button.transform.SetParent(InventoryBtn.transform.parent, false);
            loaded_skins++;
        }
        // Values are stored in cents, so a total of 12345 is shown as "Total: $123.45".
        total_value.text = "Total: $" + (items.Sum(x => x.value) / 100.0).ToString("0.00");
        count_skins.text = loaded_skins + "/" + items.Count+" skins";
        if(loaded_skins < items.Count)
        {
            GameObject button = (GameObject)Instantiate(InventoryBtn);
            button.SetActive(true);
            InventoryButton invButton = button.GetComponent<InventoryButton>();
            Item newItem = new Item("plus");
            // The name lets ButtonClicked find this tile again and remove it.
            button.name = "plus";
             invButton.SetData(newItem);
            button.transform.SetParent(InventoryBtn.transform.parent, false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Initiate.Fade("Menu", Color.black, 1.0f);
        }
    }

    public void ButtonClicked(Item item)
    {
        if (block)
            return;
		if(is_showing)
            return;
        if (item.name == "plus")
        {
            // Removes the current plus tile before LoadInventory appends the next page and, if
            // items still remain, a new plus tile.
            Destroy(GameObject.Find("plus"));
            LoadInventory();
        }
        else
        {
             is_showing = true;
            Color color;
            skin_image.sprite = GlobalControl.Instance.skins_sprites[item.id];
            skin_text.text = item.name;
            skin_value.text = "$" + (item.value / 100.0).ToString("0.00");
            // quality_color is stored without "#". If parsing fails, the text keeps its previous
            // colour.
            if (ColorUtility.TryParseHtmlString("#" + item.quality_color, out color))
                skin_text.color = color;
            SkinPanel.SetActive(true);
        }

    }
    public void OKButton()
    {
        is_showing = false;
        SkinPanel.SetActive(false);
    }
    public void BackButton()
    {
        Initiate.Fade("Menu", Color.black, 1.0f);
    }

    public void ResetButton()
    {
        MessagePanel.SetActive(true);
    }

    public void Ok()
    {
        // Resets spins and empties the skins, then saves before returning to the menu, so the wipe
        // persists.
        GlobalControl.Instance.inventory.spins = 0;
        GlobalControl.Instance.inventory.all_skins.Clear();
        GlobalControl.Instance.SaveData();
        MessagePanel.SetActive(false);
        Initiate.Fade("Menu", Color.black, 1.0f);
    }
    public void Cancel()
    {
        MessagePanel.SetActive(false);
    }
	
	
	/// <summary>
	/// Clears block after a quarter second.
	/// </summary>
	private IEnumerator TurnOnBack()
    {
        yield return new WaitForSeconds(.25f);
        block = false;
    }
}

/*
 * Runs a shop screen where the player picks skins from a filtered, sorted list and either buys
 * them from the catalog in GlobalControl.Instance.skins or sells them out of their own inventory.
 * Tiles are built in pages by LoadInventory, and their clicks feed InventoryClick, which keeps the
 * bet_items selection, its shown total and the finish button in step. FinishButton then applies
 * the trade to the balance and inventory, saves, may show an interstitial ad and rebuilds the
 * list. Any change of tab or search text clears the selection first, because the list is rebuilt
 * and the old tiles are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ShopScript : MonoBehaviour 
{
    //Screens
    public GameObject InventoryScrollview;
    public GameObject InventoryBtn;
    /// <summary>
    /// Number of tiles shown so far for the current list; the next page starts from this index, and
    /// it is reset to 0 whenever the list is cleared.
    /// </summary>
    int loaded_skins = 0;

    //Texts
    public Text UserCoins;
    public Text ValueText;

    //Input
    public InputField mainInputField;

    //Buy and Sell
    public Button[] Buttons;
    public Sprite[] Buttons_sprites;
    public Text ButtonText;
    public AudioSource audiosource;
    public Button FinishBtn;

    /// <summary>
    /// Inventory clicks are ignored for the first 0.25 s after the scene opens, until TurnOnBack
    /// clears this flag. The tiles read it too, so a dropped click does not mark them.
    /// </summary>
    public bool block = true;

    /// <summary>
    /// Page size: at most this many more tiles are added per load, followed by a "plus" tile while
    /// items remain.
    /// </summary>
    int count_load = 15;

    List<Item> bet_items = new List<Item>();
    /// <summary>
    /// Either "buy" or "sell"; it picks which list LoadInventory shows and which branch
    /// FinishButton runs.
    /// </summary>
    string type = "buy";

    /// <summary>
    /// Case-insensitive substring filter on item names; when it is empty, every item is listed.
    /// </summary>
    string keyword = string.Empty;

    void Start()
    {
        if (GlobalControl.Instance.block_audio == true)
            audiosource.volume = 0;

        ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");
        // The stored balance is kept multiplied by Math.PI, so it is divided by Math.PI and by 100
        // for display; a stored value of 100π·250 shows as "250.00".
        UserCoins.text = (GlobalControl.Instance.inventory.flappy_time / 100 / Math.PI).ToString("0.00");

        mainInputField.onValueChanged.AddListener(delegate { ValueChangeCheck(); });
        LoadInv(type);

        StartCoroutine(TurnOnBack()); 

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Initiate.Fade("Menu", Color.black, 1f);
        }
    }

    public void FinishButton()
    {
        if (type == "buy")
        {
            // Item values are compared against flappy_time / Math.PI, the same scale they are
            // added to and subtracted from below.
            if (bet_items.Count > 0 && bet_items.Sum(x => x.value) <= GlobalControl.Instance.inventory.flappy_time / Math.PI)
            {
                audiosource.Play();

                foreach (var item in bet_items)
                    GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
                GlobalControl.Instance.inventory.flappy_time -= bet_items.Sum(x => x.value) * Math.PI;
                GlobalControl.Instance.SaveData();
                UserCoins.text = (GlobalControl.Instance.inventory.flappy_time / 100 / Math.PI).ToString("0.00");


                GlobalControl.Instance.counter++;
                // The counter goes up on each completed trade. It is reset only when an ad is
                // actually shown, so while no interstitial is ready every later trade tries again;
                // the next threshold is 9 to 13, since the integer Random.Range excludes its upper
                // bound.
                if (GlobalControl.Instance.counter > GlobalControl.Instance.ad)
                {
                    if (AdsManager.instance.IsReadyInterstitial())
                    {
                        AdsManager.instance.ShowInterstitial();
                        GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
                        GlobalControl.Instance.counter = 0;
                    }
                }

                FinishBtn.interactable = false;
                bet_items.Clear();
                LoadInv(type);

                ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");
            }
        }
        else if(type == "sell")
        {
            if (bet_items.Count == 0)
                return;
            else
            {
                audiosource.Play();
                // If the selection fails this check, nothing is removed or credited; the selection
                // and list are reset instead.
                if(GlobalControl.Instance.CheckAllCheatedItems(bet_items))
                {
                    bet_items.Clear();
                    LoadInv(type);
                    FinishBtn.interactable = false;

                    ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");

                    return;
                }

                if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
                {
                    bet_items.Clear();

                    return;
                }
                // A selection of one item goes through RemoveSkin, and larger selections go
                // through RemoveSkins.
                if (bet_items.Count == 1)
                    GlobalControl.Instance.RemoveSkin(bet_items[0]);
                else
                    GlobalControl.Instance.RemoveSkins(bet_items);
                GlobalControl.Instance.inventory.flappy_time += bet_items.Sum(x => x.value) * Math.PI;
                GlobalControl.Instance.SaveData();
                UserCoins.text = (GlobalControl.Instance.inventory.flappy_time / 100 / Math.PI).ToString("0.00");

                GlobalControl.Instance.counter++;
                if (GlobalControl.Instance.counter > GlobalControl.Instance.ad)
                {
                    if (AdsManager.instance.IsReadyInterstitial())
                    {
                        AdsManager.instance.ShowInterstitial();
                        GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
                        GlobalControl.Instance.counter = 0;
                    }
                }

                FinishBtn.interactable = false;
                bet_items.Clear();
                LoadInv(type);

                ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");
            }
        }
    }

    /// <summary>
    /// The parameter shadows the field, so this.type is set explicitly. Buttons[0] is the buy tab
    /// and Buttons[1] is the sell tab; the active tab is made non-interactable and given its
    /// selected sprite.
    /// </summary>
    public void ButtonClick(string type)
    {
        bet_items.Clear();

        ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");

        this.type = type;
        if (type == "buy")
        {
            Buttons[0].interactable = false;
            Buttons[0].GetComponent<Image>().sprite = Buttons_sprites[1];
            Buttons[1].interactable = true;
            Buttons[1].GetComponent<Image>().sprite = Buttons_sprites[2];

            ButtonText.text = "Buy";
        }
        else if(type == "sell")
        {
            Buttons[0].interactable = true;
            Buttons[0].GetComponent<Image>().sprite = Buttons_sprites[0];
            Buttons[1].interactable = false;
            Buttons[1].GetComponent<Image>().sprite = Buttons_sprites[3];

            ButtonText.text = "Sell";
        }

        LoadInv(type);
    }

    public void ValueChangeCheck()
    {
        bet_items.Clear();

        ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");

        keyword = mainInputField.text;

        LoadInv(type);
    }

    public void InventoryClick(Item item, bool add)
    {
        if (block)
            return;

        // The "plus" tile loads the next page onto the list without clearing it, so loaded_skins
        // and the current selection are kept.
        if (item.name == "plus")
        {
            Destroy(GameObject.Find("plus"));
            LoadInventory(type);
        }
        else
        {
            if (add == true)
                bet_items.Add(item);
            else
            {
                if (bet_items.Contains(item))
                    bet_items.Remove(item);
            }
            ValueText.text = ((double)bet_items.Sum(x => x.value) / 100).ToString("0.00");

            // Finish is disabled only when buying more than the balance covers; the check below
            // then turns it off again for an empty selection.
            if (type == "buy" && bet_items.Count > 0 && bet_items.Sum(x => x.value) > GlobalControl.Instance.inventory.flappy_time / Math.PI)
                FinishBtn.interactable = false;
            else
                FinishBtn.interactable = true;
        }

        if (bet_items.Count == 0)
            FinishBtn.interactable = false;
    }


    void LoadInv(string type)
    {
        RemoveItemsInventory();
        LoadInventory(type);
    }

    void RemoveItemsInventory()
    {
        loaded_skins = 0;
        // Starts at 1 so child 0 is left in place. Destruction is deferred to the end of the
        // frame, so childCount and the indices do not shift during this loop.
        for (int i = 1; i < InventoryScrollview.transform.childCount; i++)
            DestroyObject(InventoryScrollview.transform.GetChild(i).gameObject);
    }

    void LoadInventory(string type)
    {
        List<Item> used_skins = new List<Item>();

        if (type == "sell")
        {
            // The list is queried and sorted again on every page load, so later pages line up only
            // if the source list and the sort stay the same between calls.
            if(keyword != string.Empty)
                used_skins = GlobalControl.Instance.inventory.all_skins.Where(x => x.name.ToLower().Contains(keyword.ToLower())).ToList();
            else
                used_skins = GlobalControl.Instance.inventory.all_skins.ToList();
        }          
        else if(type == "buy")
        {
            if (keyword != string.Empty)
                used_skins = GlobalControl.Instance.skins.all_skins.Where(x => x.name.ToLower().Contains(keyword.ToLower())).ToList();
            else
                used_skins = GlobalControl.Instance.skins.all_skins.ToList();
        }

        used_skins.Sort(new ItemsComparer());
 
        int count;

        // Example with 40 items and count_load 15: the first load shows 0–14, each "plus" then
        // adds 15–29 and then 30–39 (45 is clamped to 40), after which no "plus" tile is added.
        if (loaded_skins + count_load > used_skins.Count)
            count = used_skins.Count;
        else
            count = loaded_skins + count_load;

        for (int i = loaded_skins; i < count; i++)
        {
            // Each tile is a clone of the InventoryBtn template, parented beside it; SetData binds
            // the item it reports on click.
            GameObject go = Instantiate(InventoryBtn);

            go.SetActive(true);

            ShopInventoryButton gc = go.GetComponent<ShopInventoryButton>();
            gc.SetData(used_skins[i]);
            go.transform.SetParent(InventoryBtn.transform.parent, false);

            loaded_skins++;
        }

        if(loaded_skins < used_skins.Count)
        {
            GameObject go = Instantiate(InventoryBtn);

            go.SetActive(true);

            ShopInventoryButton gc = go.GetComponent<ShopInventoryButton>();

            // The "plus" tile gets the GameObject name "plus" so that InventoryClick can find and
            // destroy it with GameObject.Find.
            Item item = new Item("plus");
            go.name = "plus";
            gc.SetData(item);
            go.transform.SetParent(InventoryBtn.transform.parent, false);
        }
   
    }


    public void BackButton()
    {
        Initiate.Fade("Menu", Color.black, 1f);
    }

    /// <summary>
    /// Clears block after 0.25 s, so clicks that arrive while the scene is still opening are
    /// ignored.
    /// </summary>
    private IEnumerator TurnOnBack()
    {
        yield return new WaitForSeconds(0.25f);

        block = false;
    }

}

/*
 * Runs an upgrade gamble screen. The player picks an owned item, and a target is chosen from the
 * full item catalogue as the most valuable item below the picked item's value times a multiplier.
 * An animated roll then either replaces the picked item with a copy of the target or loses it.
 * Inventory buttons are cloned from the UpgradeBtn template in pages, with a "plus" button that
 * loads the next page. ButtonClicked, UpgradeClick and RefreshButton all go through CalculateSkin
 * to set upgrade_item; UpgradeButton starts StartAnimation, which calls UpgradeSkin, and the
 * upgrading flag blocks input until UpgradeConfirmButton clears it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UpgradeScript : MonoBehaviour
{
    /// <summary>
    /// Factor applied to the selected item's value to get the ceiling for the target; UpgradeClick
    /// sets it to 1.5, 2, 5 or 10.
    /// </summary>
    private double multipler = 1.5;
    /// <summary>
    /// Targets that RefreshButton has rejected, which CalculateSkin leaves out; choosing a new item
    /// empties it.
    /// </summary>
    private List<Item> skip_items = new List<Item>();
    public GameObject UpgradeBtn;
    public Image item_image;
    public Text item_value;
    public Animator upgradeAnimator;
    public Button[] UpgradeButtons;
    private Item current_item;
    public Text chance;
    public Image upgrade_image;
    public Text upgrade_value;
    private Item upgrade_item;
    public GameObject SkinPanel;
    public Image skin_image;
    public Text skin_text;
    public Text skin_value;
    public Button upgradebtn;
    public GameObject UpgradePanel;
    public Image UpgradeImage;
    public Text UpgradeInfo;
    public Text UpgradeItemText;
    public Sprite SkullSprite;
    public Sprite GabenSprite;
    /// <summary>
    /// Number of inventory buttons created so far; it is also the index where the next page starts.
    /// </summary>
    private int loaded_skins;
    private int count_load = 24;
    private bool upgrading;
    private System.Random rand = new System.Random();

    // Use this for initialization
    private void Start ()
    {
        // Mutes the three sources used for the success, failure and upgrade-start sounds.
        if (GlobalControl.Instance.block_audio)
        {
            audio_sources[0].volume = 0;
            audio_sources[1].volume = 0;
            audio_sources[2].volume = 0;
        }
        // Stays disabled until StartAnimation turns it on and rebinds it.
        upgradeAnimator.enabled = false;
        LoadInventory();
    }

    // Update is called once per frame
    private void Update ()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && !upgrading)
        {
            Initiate.Fade("Menu", Color.black, 1.0f);
        }
    }

    private void LoadInventory()
    {
        // The list is filtered and sorted again on every call, so paging by index relies on
        // ItemsComparer giving the same order each time.
        var tmp_skins = GlobalControl.Instance.inventory.all_skins.Where(x => x.value<20000000).ToList();
        tmp_skins.Sort(new ItemsComparer());
        int loaded = 0;
        // Caps the page at the list end, e.g. loaded_skins 24 with 30 items gives loaded 30, so
        // six more buttons; with 60 items it gives 48.
        if ((loaded_skins + count_load) > tmp_skins.Count)
        {
            loaded = tmp_skins.Count;
        }
        else
        {
            loaded = loaded_skins + count_load;
        }
        for (int i = loaded_skins; i < loaded; i++)
        {
            GameObject tmp = Instantiate(UpgradeBtn) as GameObject;
            tmp.name = tmp_skins[i].name;
            tmp.SetActive(true);
            var skin = tmp.GetComponent<UpgradeButton>();
            skin.SetData(tmp_skins[i]);
            tmp.transform.SetParent(UpgradeBtn.transform.parent, false);
            loaded_skins++;
        }
        // More items remain, so a "plus" button is added; ButtonClicked finds it by that name,
        // destroys it and loads the next page.
        if (loaded_skins < tmp_skins.Count)
        {
            GameObject tmp = Instantiate(UpgradeBtn) as GameObject;
            tmp.SetActive(true);
            var skin = tmp.GetComponent<UpgradeButton>();
            var it = new Item("plus");
            tmp.name = "plus";
            skin.SetData(it);
            tmp.transform.SetParent(UpgradeBtn.transform.parent, false);
        } 
    }

    /// <summary>
    /// Counts the upgrade, and once counter passes ad it shows an interstitial and picks a new
    /// threshold from 9 to 13. If no ad is ready, counter keeps rising and the check repeats on the
    /// next upgrade.
    /// </summary>
    private void UpgradeSkin()
    {
        GlobalControl.Instance.AddExp(10);
        GlobalControl.Instance.counter++;
        if (GlobalControl.Instance.counter > GlobalControl.Instance.ad)
        {
            if (AdsManager.instance.IsReadyInterstitial())
            {
                AdsManager.instance.ShowInterstitial();
                GlobalControl.Instance.ad = Random.Range(9, 14);
                GlobalControl.Instance.counter = 0;
            }
        }
        if (current_item != null && upgrade_item != null)
        {
            double win_chance = 0;
            // Value ratio as a percentage plus 18, e.g. 1000 against 1900 gives 52.63 + 18 =
            // 70.63; a roll in [0, 100) above that loses.
            win_chance = ((double)current_item.value / upgrade_item.value * 100) + 18;
            double roll = rand.NextDouble() * 100;
            bool isWon = false;
            Item new_item = null;
            if (roll > win_chance)
            {
                UpgradeImage.sprite = GabenSprite;
                UpgradeInfo.text = "Failed!";
                UpgradeInfo.color = Color.red;
                UpgradeItemText.text = string.Empty;
                // The lost item's button is destroyed with no replacement, so the loaded count
                // drops by one to keep the paging index aligned.
                loaded_skins--;
                var expl = ExplosionAnimation.GetComponentsInChildren<Colorizer>(true).First();
                expl.TintColor = Color.red;
                Debug.Log("failed");
                isWon = false;
                audio_sources[1].Play();
            }
            else
            {
                UpgradeImage.sprite = GlobalControl.Instance.skins_sprites[upgrade_item.id];
                UpgradeInfo.text = "Success!";
                UpgradeInfo.color = Color.green;
                UpgradeItemText.text = upgrade_item.name;
                Color new_color;
                // quality_color is stored without the leading '#'; if it does not parse, the text
                // keeps its previous colour.
                if (ColorUtility.TryParseHtmlString("#"+upgrade_item.quality_color, out new_color))
                {
                    UpgradeItemText.color = new_color;
                }
                // The win adds a fresh copy of the catalogue entry to the inventory and puts its
                // button first in the list.
                new_item = new Item(upgrade_item);
                GlobalControl.Instance.inventory.all_skins.Add(new_item);
                AddItem(new_item);
                var expl = ExplosionAnimation.GetComponentsInChildren<Colorizer>(true).First();
                expl.TintColor = Color.green;
                Debug.Log("success");
                isWon = true;
                audio_sources[0].Play();
            }
            ExplosionAnimation.SetActive(true);
            // The staked item leaves the inventory and loses its button whatever the outcome.
            GlobalControl.Instance.RemoveSkin(current_item);
            UpgradePanel.SetActive(true);
            RemoveItem(current_item);
            // After a win, the new item becomes the selection so the player can chain upgrades;
            // after a loss, nothing is selected.
            if (isWon)
            {
                current_item = new_item;
                item_image.sprite = GlobalControl.Instance.skins_sprites[current_item.id];
                item_value.text = "$" + (current_item.value / 100.0).ToString("0.00");
            }
            else
            {
                current_item = null;
                item_image.sprite = SkullSprite;
                item_value.text = string.Empty;
            }
            upgrade_item = null;
            upgrade_image.sprite = SkullSprite;
            upgrade_value.text = string.Empty;
            chance.text = string.Empty;
            // Picks the next target with the same multiplier; skip_items is not cleared here.
            if (current_item != null)
            {
                CalculateSkin(current_item);
            }

        }
    }


    public void ButtonClicked(Item item)
    {
        if (upgrading)
        {
            return;
        }
        if (item.name == "plus")
        {
            Destroy(GameObject.Find("plus"));
            LoadInventory();
        }
        else
        {
            // A new selection starts with no rejected targets.
            skip_items = new List<Item>();
            current_item = item;
            item_image.sprite = GlobalControl.Instance.skins_sprites[item.id];
            item_value.text = "$" + (item.value / 100.0).ToString("0.00");
            if (current_item != null)
            {
                CalculateSkin(current_item);
            }
        }
    }

    /// <summary>
    /// The id indexes UpgradeButtons, and the chosen button is made non-interactable to mark the
    /// active multiplier.
    /// </summary>
    public void UpgradeClick(int id)
    {
        if (upgrading)
        {
            return;
        }
        UpgradeButtons[0].interactable = true;
        UpgradeButtons[1].interactable = true;
        UpgradeButtons[2].interactable = true;
        UpgradeButtons[3].interactable = true;
        UpgradeButtons[id].interactable = false;
        if (id == 0)
        {
            multipler = 1.5;
        }
        else if (id == 1)
        {
            multipler = 2;
        }
        else if (id == 2)
        {
            multipler = 5.0;
        }
        else if (id == 3)
        {
            multipler = 10.0;
        }
        if (current_item != null)
        {
            CalculateSkin(current_item);
        }
    }

    private void CalculateSkin(Item item)
    {
        // Truncated to int, e.g. 1000 × 1.5 = 1500; the target is the highest-valued catalogue
        // item strictly below 1500.
        int value = (int)(item.value * multipler);
        var all = GlobalControl.Instance.skins.all_skins;
        // Except drops the rejected targets using Item's equality.
        all = all.Except(skip_items).ToList();
        upgrade_item = all.OrderByDescending(n => n.value).FirstOrDefault(n => value > n.value);
        // A target worth less than the selected item is refused, while an equal value gives a 100%
        // label.
        if (upgrade_item != null && (current_item.value <= upgrade_item.value))
        {
            upgrade_image.sprite = GlobalControl.Instance.skins_sprites[upgrade_item.id];
            upgrade_value.text = "$" + (upgrade_item.value / 100.0).ToString("0.00");           
            // Shows the plain ratio; the 18 added in UpgradeSkin is not part of this label.
            chance.text = ((double)item.value / upgrade_item.value * 100).ToString("0.00") + "%";
        }
        else
        {
            upgrade_item = null;
            upgrade_image.sprite = SkullSprite;
            upgrade_value.text = string.Empty;
            chance.text = string.Empty;
        }
    }

    /// <summary>
    /// Shows the detail panel: id 0 for the selected item, id 1 for the target; nothing happens if
    /// that slot is empty.
    /// </summary>
    public void ItemClick(int id)
    {
        if (id == 0)
        {
            if (current_item != null)
            {
                skin_image.sprite = GlobalControl.Instance.skins_sprites[current_item.id];
                skin_text.text = current_item.name;
                skin_value.text = "$" + (current_item.value / 100.0).ToString("0.00");
                Color new_color;
                if (ColorUtility.TryParseHtmlString("#" + current_item.quality_color, out new_color))
                {
                    skin_text.color = new_color;
                }
                SkinPanel.SetActive(true);
            }
        }
        else if (id == 1)
        {
            if (upgrade_item != null)
            {
                skin_image.sprite = GlobalControl.Instance.skins_sprites[upgrade_item.id];
                skin_text.text = upgrade_item.name;
                skin_value.text = "$" + (upgrade_item.value / 100.0).ToString("0.00");
                Color new_color;
                if (ColorUtility.TryParseHtmlString("#" + upgrade_item.quality_color, out new_color))
                {
                    skin_text.color = new_color;
                }
                SkinPanel.SetActive(true);
            }
        }
    }

    public void ConfirmClick()
    {
        SkinPanel.SetActive(false);
    }

    /// <summary>
    /// Adds the current target to the rejected list so CalculateSkin falls to the next lower-valued
    /// item.
    /// </summary>
    public void RefreshButton()
    {
        if (upgrading)
        {
            return;
        }
        if (current_item != null)
        {
                skip_items.Add(upgrade_item);
                if (current_item != null)
                {
                    CalculateSkin(current_item);
                }
        }
    }

    public void UpgradeButton()
    {       
        if (upgrade_item == null || current_item == null)
        {
            return;
        }
        // upgradebtn stays non-interactable while an upgrade runs, so repeated presses do not
        // start a second coroutine.
        if (upgradebtn.interactable)
        {
            audio_sources[2].Play();
            upgrading = true;
            upgradebtn.interactable = false;
            StartCoroutine(StartAnimation());           
        }

    }

    /// <summary>
    /// Closes the result panel and re-enables input after UpgradeSkin has shown it.
    /// </summary>
    public void UpgradeConfirmButton()
    {
        ExplosionAnimation.SetActive(false);
        upgrading = false;
        UpgradePanel.SetActive(false);
        upgradebtn.interactable = true;
    }

    private void AddItem(Item item)
    {
        GameObject tmp = Instantiate(UpgradeBtn) as GameObject;
        tmp.name = item.name;
        tmp.SetActive(true);
        var skin = tmp.GetComponent<UpgradeButton>();
        skin.SetData(item);
        tmp.transform.SetParent(UpgradeBtn.transform.parent, false);
        // Sibling index 0 puts the new button before the existing ones in the list.
        tmp.transform.SetSiblingIndex(0);
    }

    private void RemoveItem(Item item)
    {
        // Matches by name only, so when several objects share the item's name, whichever comes
        // first from FindObjectsOfType is destroyed.
        GameObject tmpGO = FindObjectsOfType(typeof(GameObject)).Where(x => x.name.Equals(item.name)).First() as GameObject;
        if (tmpGO != null)
        {
            DestroyObject(tmpGO);
        }
    }

    public void BackButton()
    {
        if (!upgrading)
        {
            Initiate.Fade("Menu", Color.black, 1.0f);
        }
    }

    public GameObject ExplosionAnimation;
    public AudioSource[] audio_sources;

    /// <summary>
    /// Rebind resets the animator to its first state. The coroutine waits three seconds, then
    /// checks once per frame until layer 0 reaches the "end" state before resolving the roll.
    /// </summary>
    IEnumerator StartAnimation()
    {
        upgradeAnimator.enabled = true;
        upgradeAnimator.Rebind();
        yield return new WaitForSeconds(3);
        while (!upgradeAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
        {
            yield return null;
        }
        UpgradeSkin();
        yield break;
    }
}

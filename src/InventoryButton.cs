/*
 * One tile in the inventory grid. SetData stores the item, sets its picture and picks a background
 * by rarity colour. A click passes the stored item back to the InventoryScript that owns the tile.
 */
using UnityEngine;
using UnityEngine.UI;

public class InventoryButton : MonoBehaviour
{
    private Item item;
    public Image SkinImage;
    public Image Skinbg;
    public InventoryScript ScrollView;

    public void SetData(Item item)
    {
        this.item = item;

        // The "plus" entry is a placeholder tile that loads the next page, not a real skin.
        if (item.name == "plus")
        {
            Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[9];
            SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
        }
        else
        {
            // item.id indexes skins_sprites directly, so it must lie within that array.
            SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
            // Colours are compared in lowercase. A red item whose name contains "★" gets
            // background 0, and any other red item gets background 1. A colour that matches no
            // branch leaves Skinbg as it was.
            if (item.quality_color.ToLower() == "eb4b4b" && item.name.Contains("★"))
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[0];
            }
            else if(item.quality_color.ToLower() == "eb4b4b")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[1];
            }
            else if(item.quality_color.ToLower() == "4b69ff")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[2];
            }
            else if(item.quality_color.ToLower() == "8847ff")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[3];
            }
            else if(item.quality_color.ToLower() == "d32ce6")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[4];
            }
            else if(item.quality_color.ToLower() == "5e98d9")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[5];
            }
            else if(item.quality_color.ToLower() == "b0c3d9")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[6];
            }
            else if(item.quality_color.ToLower() == "e4ae39")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[7];
            }
            else if(item.quality_color.ToLower() == "08d133")
            {
                Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[8];
            }
        }
    }

    public void Button_Click()
    {
        // Passes the item back to InventoryScript.ButtonClicked, which decides whether to page or
        // to show details.
        ScrollView.ButtonClicked(item);
    }
}

/*
 * Shows one item tile for the tower screen and forwards its clicks to TowerScript together with
 * this tile's background image.
 */
using UnityEngine;
using UnityEngine.UI;

public class TowerInventoryButton : MonoBehaviour
{
    //Main Scripts
    public TowerScript TowerScript;

    //Item
    Item item;

    //Images
    public Image SkinImage;
    public Image BgImage;

    //Text
    public Text SkinValue;

    //Background sprites
    public Sprite BgSpriteDark;
    public Sprite BgSpriteWhite;

    public void SetData(Item item)
    {
        this.item = item;

        if (item.name == "plus")
            SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
        else
        {
            SkinValue.text = "$" + ((double)item.value / 100).ToString("0.00");

            // The skin image is looked up in skins_sprites by item.id; the "plus" tile has no
            // value text and uses a sprite loaded from Resources instead.
            SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
        }
    }

    public void Button_Click()
    {
        if(item.name != "plus")
        {
            // The previously highlighted background is set back to dark before this tile is lit;
            // the "plus" tile is never highlighted but its click is still forwarded.
            if(TowerScript.previous != null)
                TowerScript.previous.sprite = BgSpriteDark;

            BgImage.sprite = BgSpriteWhite;
        }

        TowerScript.InventoryClick(item, BgImage);
    }

}

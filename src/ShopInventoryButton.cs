using UnityEngine;
using UnityEngine.UI;

public class ShopInventoryButton : MonoBehaviour
{
    public ShopScript ShopScript;
    private Item item;

    public Image SkinImage;
    public Image BgImage;
    public Text SkinValue;

    public Sprite BgSpriteDark;
    public Sprite BgSpriteWhite;

    /// <summary>
    /// The "plus" entry is a placeholder tile: it shows only an icon, and its price text is left
    /// unchanged.
    /// </summary>
    public void SetData(Item item)
    {
        this.item = item;
        if (item.name == "plus")
        {
            SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
        }
        else
        {
            // value is stored in hundredths, so 1234 shows as "12.34".
            SkinValue.text = (item.value / 100.0).ToString("0.00");
            SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
        }
    }

    public void Button_Click()
    {
        // change reports whether this click selected the item (dark to white). A "plus" click
        // always reports false. While ShopScript blocks clicks, the tile ignores them too.
        bool change = false;
        if (ShopScript.block)
            return;
        if(item.name != "plus")
        {
            if (BgImage.sprite == BgSpriteDark)
            {
                change = true;
                BgImage.sprite = BgSpriteWhite;
            }
            else
            {
                BgImage.sprite = BgSpriteDark;
                change = false;
            }
        }
        ShopScript.InventoryClick(item, change);
    }
}

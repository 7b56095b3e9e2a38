/*
 * One selectable tile in the jackpot inventory. Its selection state is kept only by which
 * background sprite it shows, and every click is reported to JackpotScript.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class JackpotInventoryButton : MonoBehaviour
{
    public JackpotScript JackpotScript;
    private Item item;
    public Image SkinImage,BgImage;
    public Text SkinValue;
    public Sprite BgSpriteDark,BgSpriteWhite;

    public void SetData(Item item)
    {
        this.item = item;
        // Plus tiles show no value text.
        if (item.name == "plus")
        {
            SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
        }
        else
        {
            SkinValue.text = "$" + (item.value / 100.0).ToString("0.00");
            SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
        }
    }

    public void Button_Click()
    {
        bool selected = false;
        if (item.name != "plus")
        {
            // A dark background means the tile is not selected.
            if (BgImage.sprite == BgSpriteDark)
            {
                // Selects only while the bet stays within max_bet × 100 cents and fewer than 10
                // items are chosen. For example, with max_bet 50 the limit is 5000; if 4500 is
                // already bet, a 600 item gives 5100, so the tile stays dark.
                if (JackpotScript.bet_items.Sum(x => x.value) + item.value <= JackpotScript.max_bet * 100 && JackpotScript.bet_items.Count < 10)
                {
                    selected = true;
                    BgImage.sprite = BgSpriteWhite;
                }
                else
                {
                    BgImage.sprite = BgSpriteDark;
                    selected = false;
                }
            }
            else
            {
                // Clicking a selected tile deselects it.
                BgImage.sprite = BgSpriteDark;
                selected = false;
            }
        }

        // Reported for plus tiles too, always with selected false.
        JackpotScript.InventoryClick(item, selected);

    }

}

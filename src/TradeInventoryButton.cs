/*
 * Represents one inventory skin, or a "plus" entry that loads more skins, in the trade picker. Its
 * background sprite shows whether the skin is selected, and each click reports the skin and the
 * new selection state to TradeScript.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TradeInventoryButton : MonoBehaviour
{
	public TradeScript TradeScript;
	public Image SkinImage;
	public Image BgImage;
	public Text SkinValue;
	public Sprite BgSpriteDark;
	public Sprite BgSpriteWhite;
	Item item;

	public void SetData(Item item)
	{
		this.item = item;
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
		bool add = false;
		if (item.name != "plus")
		{
			// A skin is selected only when it is currently dark and fewer than 10 are already
			// chosen. Any other click turns it dark and asks for removal, so an 11th click fails
			// to select.
			if (BgImage.sprite == BgSpriteDark && TradeScript.bet_items.Count < 10)
			{
				add = true;
				BgImage.sprite = BgSpriteWhite;
			}
			else
			{
				BgImage.sprite = BgSpriteDark;
				add = false;
			}
		}
		TradeScript.InventoryClick(item, add);
	}
}

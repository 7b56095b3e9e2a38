/*
 * Shows one inventory item for coinflip betting, or a "plus" placeholder. A click toggles
 * selection using the background sprite as the selection state and reports it to
 * CoinflipScript.InventoryClick.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class CoinflipInventoryButton : MonoBehaviour {

	Item item;

	public CoinflipScript CoinflipScript;

	public Image SkinImage;
	public Image BgImage;
	public Text SkinValue;

	public Sprite BgSpriteDark, BgSpriteWhite;

	public void SetData (Item item) {
		this.item = item;

		if (item.name == "plus") {
			SkinImage.sprite = Resources.Load<Sprite> ("Images/plus");
		} else {
			SkinValue.text = "$" + (item.value/100d).ToString("0.00");
			SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
		}
	}

	public void Button_Click () {
		bool toggle = false;
		if (item.name != "plus") {
			// Selecting requires fewer than five bet items. Otherwise the click deselects, or it
			// leaves an unselected item dark and reports false; "plus" always reports false.
			if (BgImage.sprite == BgSpriteDark && CoinflipScript.bet_items.Count < 5) {
				toggle = true;
				BgImage.sprite = BgSpriteWhite;
			} else {
				BgImage.sprite = BgSpriteDark;
				toggle = false;
			}
		}
		CoinflipScript.InventoryClick (item, toggle);
	}
}

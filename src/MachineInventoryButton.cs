using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script for Inventory buttons on the machine pop up.
/// </summary>
public class MachineInventoryButton : MonoBehaviour
{
	public MachineScript MachineScript;//The scipt for the machine polp up.
	private Item item;//The item the button represents.
	public Image SkinImage;//Image for the item preview.
	public Image BgImage;//Image for the background of the button.
	public Text SkinValue;//Value to display on the button.
	public Sprite BgSpriteDark;//Image to show for the button when item is unselected.
	public Sprite BgSpriteWhite;//Image to show for the button when the item is selected.

	/// <summary>
	/// Seta the date for the Inventory item.
	/// </summary>
	/// <param name="item">The item that corresponds to the button.</param>
	public void SetData(Item item)
	{
		this.item = item;

		// The "plus" item gets no price text and no skin lookup by id.
		if (item.name == "plus") {
			SkinImage.sprite = Resources.Load<Sprite> ("Images/plus");
		} else {
			// item.value is in cents and is divided by 100.0 so the division is not integer; for
			// example 1250 shows as "$12.50".
			SkinValue.text = "$" + (item.value / 100.0).ToString ("0.00");
			SkinImage.sprite = GlobalControl.Instance.skins_sprites [item.id];
		}
	}

	/// <summary>
	/// On button click toggle the selection of the item, unless set to "plus",
	/// and pass the item and its selection to the machine pop up.
	/// </summary>
	public void Button_Click()
	{
		// A "plus" button never toggles and always reports selected as false.
		bool selected = false;

		if (item.name != "plus") {
			// The background sprite itself holds the selection state, so the dark sprite means
			// unselected and a click flips it.
			if (BgImage.sprite == BgSpriteDark) {
				selected = true;
				BgImage.sprite = BgSpriteWhite;
			} else {
				BgImage.sprite = BgSpriteDark;
				selected = false;
			}
		}

		MachineScript.InventoryClick(item, selected);
	}
}

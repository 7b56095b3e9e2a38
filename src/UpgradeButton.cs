/*
 * Shows one skin, or a "plus" entry, in the upgrade screen, and passes the stored item to
 * UpgradeScript when clicked. A skin's background sprite is picked from the shared background list
 * by its quality colour, matched case-insensitively. A name containing "★" together with the first
 * colour gets background 0, and an unmatched colour leaves the background unchanged. The "plus"
 * entry uses background 9 and an icon loaded from Resources, and never looks up a skin sprite.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradeButton : MonoBehaviour
{
	public Image SkinImage;
	public Image Skinbg;
	public UpgradeScript ScrollView;

	private Item item;

	public void SetData(Item item)
	{
		this.item = item;
		if (item.name == "plus")
		{
			Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[9];
			SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
		}
		else
		{
			SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];

			if (item.quality_color.ToLower() == "eb4b4b" && item.name.Contains("★"))
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[0];
			}
			else if (item.quality_color.ToLower() == "eb4b4b")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[1];
			}
			else if (item.quality_color.ToLower() == "4b69ff")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[2];
			}
			else if (item.quality_color.ToLower() == "8847ff")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[3];
			}
			else if (item.quality_color.ToLower() == "d32ce6")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[4];
			}
			else if (item.quality_color.ToLower() == "5e98d9")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[5];
			}
			else if (item.quality_color.ToLower() == "b0c3d9")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[6];
			}
			else if (item.quality_color.ToLower() == "e4ae39")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[7];
			}
			else if (item.quality_color.ToLower() == "08d133")
			{
				Skinbg.sprite = GlobalControl.Instance.bg_skins_sprites[8];
			}
		}
	}

	public void Button_Click()
	{
		ScrollView.ButtonClicked(item);
	}
}

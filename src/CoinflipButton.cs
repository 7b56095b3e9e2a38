/*
 * Displays one coinflip room entry and forwards clicks to CoinflipScript with the stored room and
 * type. For "view" entries it shows the creator's side, the value in dollars and up to the first
 * five item sprites; other types keep the prefab visuals.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinflipButton : MonoBehaviour {

	Room room;
	string type;

	public CoinflipScript CoinflipScript;

	public Image CoinImage;
	public Image[] CoinSkins;
	public Text CoinValue;

	public Button button;

	public void SetData (Room room, string type) {
		this.room = room;
		this.type = type;

		if (type == "view") {
			if (room.creator_bet == "ct") {
				CoinImage.sprite = Resources.Load<Sprite> ("Images/ct");
			} else if (room.creator_bet == "tt") {
				CoinImage.sprite = Resources.Load<Sprite> ("Images/tt");
			}
			CoinValue.text = "$" + (room.value/100d).ToString("0.00");

			int count = 0;
			foreach (Item item in room.creator_items) {
				// Items past the fifth are counted but not drawn, so CoinSkins needs five slots.
				if (count < 5) {
					CoinSkins [count].sprite = GlobalControl.Instance.skins_sprites[item.id];
				}
				count++;
			}
		}
	}

	public void Button_Click () {
		if (button.interactable) {
			CoinflipScript.ButtonClicked (room, type);
		}
	}
}

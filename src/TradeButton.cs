/*
 * Shows one open trade room's name and value, and hands that room back to TradeScript when the
 * button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class TradeButton : MonoBehaviour
{
	public TradeScript TradeScript;
	public Text TradeRoomName;
	public Text TradeRoomValue;

	private TradeRoom room;

	public void SetData(TradeRoom room)
	{
		this.room = room;

		TradeRoomName.text = room.name;
		// Values are stored in hundredths, so 1234 is shown as "$12.34".
		TradeRoomValue.text = "$" + (room.value / 100.0).ToString("0.00");
	}

	public void Button_Click()
	{
		TradeScript.ButtonClicked(room);
	}
}

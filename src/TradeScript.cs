/*
 * Drives the trading screen through a Socket.IO connection. Start registers handlers, and the
 * "open" event sends "login". OnMessage then dispatches on the server message type to build the
 * list of rooms, enter a room, refresh its slots, and finish or close it. Button handlers send
 * requests such as create, join, offer skins, accept and exit, tagged with the device's unique
 * identifier, which the messages compare against a room's creator and opponent fields. Whether the
 * player is in a room is tracked by current_room, and the selected skins live in bet_items, which
 * the inventory buttons fill.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityEngine;
using SocketIO;
using System;

public class TradeScript : MonoBehaviour
{
	public GameObject TradeBtn;
	public GameObject InventoryBtn;
	/// <summary>
	/// Skins the player has selected to offer, capped at 10 by the inventory buttons and by
	/// SelectSkinsButton.
	/// </summary>
	public List<Item> bet_items = new List<Item>();

	/// <summary>
	/// Page size for LoadInventory: each call adds up to this many inventory buttons.
	/// </summary>
	private int count_load = 20;
	/// <summary>
	/// How many inventory skins already have buttons, so the next page starts after them.
	/// </summary>
	private int loaded_skins = 0;
	private List<TradeRoom> rooms = new List<TradeRoom>();
	private SocketIOComponent socket;
	private TradeRoom current_room;

	public Text count_text;

	public Image[] CreatorSkins;
	public Text[] CreatorSkinsValue;
	public Text CreatorAllSkinsValue;
	public Image[] OpponentSkins;
	public Text[] OpponentSkinsValue;
	public Text OpponentAllSkinsValue;
	public Sprite Uimask;

	public GameObject InventoryPanel;
	public GameObject InventoryScrollview;
	public GameObject RoomPanel;
	public GameObject RoomScrollview;
	public GameObject EndPanel;
	public GameObject EndPanelScrollview;
	public GameObject Image;
	public GameObject MessagePanel;
	public Text MessageText;
	public GameObject ExitPanel;
	public GameObject loading_image;
	public Button CreateButton;
	public GameObject waiting_image; 
	public GameObject CreatorSkinsButton;
	public GameObject OpponentSkinsButton;
	public Text CreatorText;
	public Text OpponentText;
	public GameObject AcceptButton;
	public Sprite[] AcceptButtonSprites;
	public GameObject CreateNewTradePanel;
	public GameObject InputField;
	public GameObject InputFieldName;
	public GameObject AcceptPanel;
	public GameObject TickYou;
	public GameObject TickOther;
	public Text nick;
	public Image avatar;

	/// <summary>
	/// Each of these flags keeps its spinner rotating in Update while it is true.
	/// </summary>
	private bool loading = true;
	private bool waiting_for_user = true;
	private string nickname = string.Empty;

	private void Awake()
	{
	}

	private void Start()
	{
		nickname = GlobalControl.Instance.inventory.nick;
		nick.text = nickname;
		// First throws if no avatar sprite has the expected name.
		avatar.sprite = GlobalControl.Instance.avatars_sprites.First(x => x.name == "PEOPLE ICON-" + GlobalControl.Instance.inventory.avatar);

		GameObject go = GameObject.Find("SocketIO");
		socket = go.GetComponent<SocketIOComponent>();

		socket.On("open", OnOpen);
		socket.On("message", OnMessage);
	}

	private void Update()
	{
		// Escape acts like BackButton: it asks for confirmation inside a room and otherwise leaves
		// the scene.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (current_room != null)
			{
				ExitPanel.SetActive(true);
			}
			else
			{
				Initiate.Fade("ToolsScene", Color.black, 1f, false);
			}
		}
		if (loading)
		{
			// The spinner turns 200 degrees per second whatever the frame rate, because the step
			// is scaled by deltaTime.
			loading_image.transform.Rotate(Vector3.back, 200 * Time.deltaTime);
		}
		if (waiting_for_user)
		{
			waiting_image.transform.Rotate(Vector3.back, 200 * Time.deltaTime);
		}
	}

	/// <summary>
	/// Asks the server to join the clicked room; nothing is sent while disconnected. The room
	/// appears only when a later update_trade names this device as opponent.
	/// </summary>
	public void ButtonClicked(TradeRoom room)
	{
		if (socket.IsConnected)
		{
			Trade trade = new Trade(room.id, SystemInfo.deviceUniqueIdentifier);
			var data = JsonUtility.ToJson(trade);

			socket.Emit("join_trade", new JSONObject(data));
		}
	}

	/// <summary>
	/// Clears any earlier selection and inventory buttons, then shows the first page of skins.
	/// </summary>
	public void AddItemsToTrade()
	{
		RemoveItemsInventory();

		LoadInventory();
				
		InventoryPanel.SetActive(true);
	}

	public void InventoryClick(Item item, bool add)
	{
		// The "plus" entry destroys itself (LoadInventory names it "plus") and loads the next
		// page, which adds a fresh "plus" if more skins remain.
		if (item.name == "plus")
		{
			Destroy(GameObject.Find("plus"));
			LoadInventory();
		}
		else
		{
			if (add)
			{
				bet_items.Add(item);
			}
			else if (bet_items.Contains(item))
			{
				bet_items.Remove(item);
			}
			count_text.text = "Skins: " + bet_items.Count + "/10";
		}
	}

	public void BackButton()
	{
		if (current_room != null)
		{
			ExitPanel.SetActive(true);
		}
		else
		{
			Initiate.Fade("ToolsScene", Color.black, 1f, false);
		}
	}

	void OnOpen(SocketIOEvent obj)
	{
		// Logs in only once the socket has a session id.
		if (socket != null && socket.sid != null)
		{
			socket.Emit("login");
		}
	}

	void OnMessage(SocketIOEvent obj)
	{
		Message msg = JsonUtility.FromJson<Message>(obj.data.ToString());

		// A full room list rebuilds the list buttons from scratch and stops the loading spinner.
		if (msg.type == "trades")
		{
			loading_image.SetActive(false);
			CreateButton.interactable = true;
			loading = false;

			rooms = msg.trades;
			rooms.Sort(new TradeRoomComparer());

			RemoveRooms();

			foreach (var item in rooms)
			{
				// The player's own rooms are left out of the list.
				if (item.creator == SystemInfo.deviceUniqueIdentifier)
				{
					continue;
				}
				GameObject go = Instantiate(TradeBtn) as GameObject;
				// Each button is named after its room id so close_trade and update_trade can later
				// find it with GameObject.Find.
				go.name = item.id.ToString();
				go.SetActive(true);

				TradeButton script = go.GetComponentInChildren<TradeButton>();
				script.SetData(item);
				go.transform.SetParent(TradeBtn.transform.parent, false);
			}
		}
		else if (msg.type == "new_trade")
		{
			// A room this device created is entered at once instead of being listed.
			if (msg.traderoom.creator == SystemInfo.deviceUniqueIdentifier)
			{
				ResetRoomData(msg.traderoom);
				RoomPanel.SetActive(true);
				return;
			}
			// Rooms open to everyone, and rooms addressed to this player's nickname, go to the top
			// of the list. Rooms aimed at someone else are ignored.
			if (msg.traderoom.specific_user == string.Empty)
			{
				rooms.Add(msg.traderoom);

				GameObject go = Instantiate(TradeBtn) as GameObject;
				go.name = msg.traderoom.id.ToString();
				go.SetActive(true);

				TradeButton script = go.GetComponentInChildren<TradeButton>();
				script.SetData(msg.traderoom);
				go.transform.SetParent(TradeBtn.transform.parent, false);
				go.transform.SetSiblingIndex(0);
			}
			else if (msg.traderoom.specific_user == nickname)
			{
				rooms.Add(msg.traderoom);

				GameObject go = Instantiate(TradeBtn) as GameObject;
				go.name = msg.traderoom.id.ToString();
				go.SetActive(true);

				TradeButton script = go.GetComponentInChildren<TradeButton>();
				script.SetData(msg.traderoom);
				go.transform.SetParent(TradeBtn.transform.parent, false);
				go.transform.SetSiblingIndex(0);
			}
		}
		else if (msg.type == "close_trade")
		{
			// If the closed room is the one being traded in, every trade panel is hidden and a
			// notice is shown. Its list button is removed in either case.
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				current_room = null;
				AcceptPanel.SetActive(false);
				RoomPanel.SetActive(false);
				InventoryPanel.SetActive(false);

				MessageText.text = "Someone left trade...";
				MessagePanel.SetActive(true);
			}

			GameObject go = GameObject.Find(msg.traderoom.id.ToString());
			if (go != null)
			{
				DestroyObject(go);
			}
		}
		else if (msg.type == "update_trade")
		{
			// Joining works this way: when not in a room and named as opponent, the room is
			// entered. ResetRoomData sets current_room, so the next check also passes and the
			// slots are filled from the same message.
			if (current_room == null && msg.traderoom.opponent == SystemInfo.deviceUniqueIdentifier)
			{
				ResetRoomData(msg.traderoom);
				RoomPanel.SetActive(true);
			}
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				UpdateRoomData(msg.traderoom);
			}

			// The room's list button is removed because the room is now being traded in.
			GameObject go = GameObject.Find(msg.traderoom.id.ToString());
			if (go != null)
			{
				DestroyObject(go);
			}
		}
		else if (msg.type == "pre-end_trade")
		{
			// When both sides have accepted, the final confirmation panel opens and skins can no
			// longer be changed.
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				AcceptPanel.SetActive(true);
				CreatorSkinsButton.SetActive(false);
				OpponentSkinsButton.SetActive(false);
			}
		}
		else if (msg.type == "creator_tick")
		{
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				TickYou.SetActive(true);
			}
		}
		else if (msg.type == "opponent_tick")
		{
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				TickOther.SetActive(true);
			}
		}
		else if (msg.type == "end_trade")
		{
			if (current_room != null && current_room.id == msg.traderoom.id)
			{
				// The creator gains the opponent's skins and loses their own. The opponent branch
				// below mirrors this. Each finished trade adds one to the counter that triggers
				// interstitial ads.
				if (msg.traderoom.creator == SystemInfo.deviceUniqueIdentifier)
				{
					GlobalControl.Instance.counter++;
					current_room = null;
					if (msg.traderoom.opponent_items.Count > 0)
					{
						foreach (var item in msg.traderoom.opponent_items)
						{
							GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
						}
					}
					if (msg.traderoom.creator_items.Count > 0)
					{
						// A single skin goes through RemoveSkin and several through RemoveSkins.
						if (msg.traderoom.creator_items.Count == 1)
						{
							GlobalControl.Instance.RemoveSkin(msg.traderoom.creator_items[0]);
						}
						else
						{
							GlobalControl.Instance.RemoveSkins(msg.traderoom.creator_items);
						}
					}
					RenderSkins(msg.traderoom.opponent_items);
					EndPanel.SetActive(true);
				}
				else if (msg.traderoom.opponent == SystemInfo.deviceUniqueIdentifier)
				{
					GlobalControl.Instance.counter++;
					current_room = null;
					if (msg.traderoom.creator_items.Count > 0)
					{
						foreach (var item in msg.traderoom.creator_items)
						{
							GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
						}
					}
					if (msg.traderoom.opponent_items.Count > 0)
					{
						if (msg.traderoom.opponent_items.Count == 1)
						{
							GlobalControl.Instance.RemoveSkin(msg.traderoom.opponent_items[0]);
						}
						else
						{
							GlobalControl.Instance.RemoveSkins(msg.traderoom.opponent_items);
						}
					}
					RenderSkins(msg.traderoom.creator_items);
					EndPanel.SetActive(true);
				}
			}
		}
		else if (msg.type == "error")
		{
			MessageText.text = msg.msg;
			MessagePanel.SetActive(true);
		}
	}

	public void AcceptTradeButton()
	{
		// The button is interactable only after an opponent has joined (set in UpdateRoomData,
		// cleared in ResetImagesTexts).
		if (AcceptButton.GetComponent<Button>().interactable)
		{
			if (current_room != null && socket.IsConnected)
			{
				TradeAccept trade = new TradeAccept(current_room.id, SystemInfo.deviceUniqueIdentifier);
				var data = JsonUtility.ToJson(trade);
				socket.Emit("accept_trade", new JSONObject(data));
			}
		}
	}

	public void AcceptTrade2Button()
	{
		AcceptPanel.SetActive(false);
		if (current_room != null && socket.IsConnected)
		{
			TradeAccept trade = new TradeAccept(current_room.id, SystemInfo.deviceUniqueIdentifier);
			var data = JsonUtility.ToJson(trade);
			socket.Emit("accept_trade2", new JSONObject(data));
		}
	}

	public void UnAcceptTrade2Button()
	{
		AcceptPanel.SetActive(false);
		if (current_room != null && socket.IsConnected)
		{
			TradeAccept trade = new TradeAccept(current_room.id, SystemInfo.deviceUniqueIdentifier);
			var data = JsonUtility.ToJson(trade);
			socket.Emit("unaccept_trade2", new JSONObject(data));
		}
	}

	public void SelectSkinsButton()
	{
		// Sends an offer only from inside a room, with 1 to 10 skins selected.
		if (current_room != null && bet_items.Count > 0 && bet_items.Count <= 10 && socket.IsConnected)
		{
			// If any selected skin is flagged, the selection is dropped and nothing is sent.
			if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
			{
				MessageText.text = "We found that you have cheated items!";
				MessagePanel.SetActive(true);
				bet_items.Clear();
				InventoryPanel.SetActive(false);
				return;
			}

			bet_items.Sort(new ItemsComparer());

			TradeSkins trade = new TradeSkins(current_room.id, SystemInfo.deviceUniqueIdentifier, bet_items);
			var data = JsonUtility.ToJson(trade);
			socket.Emit("send_skins", new JSONObject(data));

			InventoryPanel.SetActive(false);
		}
	}

	/// <summary>
	/// Redraws the room from a server snapshot: it clears all 10 slots on each side, then fills
	/// them from the item lists. Any tick marks or confirmation panel from an earlier stage are
	/// hidden again.
	/// </summary>
	private void UpdateRoomData(TradeRoom room)
	{
		current_room = room;
		AcceptPanel.SetActive(false);
		TickOther.SetActive(false);
		TickYou.SetActive(false);

		// Only the player's own side gets a button for choosing skins.
		if (room.creator == SystemInfo.deviceUniqueIdentifier)
		{
			CreatorSkinsButton.SetActive(true);
			OpponentSkinsButton.SetActive(false);
		}
		else if (room.opponent == SystemInfo.deviceUniqueIdentifier)
		{
			CreatorSkinsButton.SetActive(false);
			OpponentSkinsButton.SetActive(true);
		}

		// The first snapshot with a non-empty opponent stops the waiting spinner and enables the
		// accept button.
		if (waiting_for_user && room.opponent != string.Empty)
		{
			waiting_image.SetActive(false);
			waiting_for_user = false;
			AcceptButton.GetComponent<Button>().interactable = true;
		}

		for (int i = 0; i < 10; i++)
		{
			CreatorSkins[i].sprite = Uimask;
			CreatorSkinsValue[i].text = string.Empty;
			OpponentSkins[i].sprite = Uimask;
			OpponentSkinsValue[i].text = string.Empty;
		}

		var slot = 0;
		foreach (var item in room.creator_items)
		{
			// Only the first 10 items get a slot, but the totals below add up every item.
			if (slot < 10)
			{
				CreatorSkins[slot].sprite = GlobalControl.Instance.skins_sprites[item.id];
				CreatorSkinsValue[slot].text = "$" + (item.value / 100.0).ToString("0.00"); 
			}
			slot++;
		}
		uint all_price_1 = (uint)room.creator_items.Sum(x => x.value);
		CreatorAllSkinsValue.text = "$" + (all_price_1 / 100.0).ToString("0.00");
		slot = 0;

		foreach (var item in room.opponent_items)
		{
			if (slot < 10)
			{
				OpponentSkins[slot].sprite = GlobalControl.Instance.skins_sprites[item.id];
				OpponentSkinsValue[slot].text = "$" + (item.value / 100.0).ToString("0.00");
			}
			slot++;
		}
		uint all_price_2 = (uint)room.opponent_items.Sum(x => x.value);
		OpponentAllSkinsValue.text = "$" + (all_price_2 / 100.0).ToString("0.00");

		// The sprite index follows the accept flags: 0 for neither, 1 for creator only, 2 for
		// opponent only, 3 for both.
		if (!room.creator_accept && !room.opponent_accept)
		{
			AcceptButton.GetComponent<Image>().sprite = AcceptButtonSprites[0];
		}
		else if (room.creator_accept && !room.opponent_accept)
		{
			AcceptButton.GetComponent<Image>().sprite = AcceptButtonSprites[1];
		}
		else if (!room.creator_accept && room.opponent_accept)
		{
			AcceptButton.GetComponent<Image>().sprite = AcceptButtonSprites[2];
		}
		else if (room.creator_accept && room.opponent_accept)
		{
			AcceptButton.GetComponent<Image>().sprite = AcceptButtonSprites[3];
		}
	}

	/// <summary>
	/// Puts the room view back in its waiting state: accept disabled, spinner on, and all 10 slots
	/// per side and both totals blank.
	/// </summary>
	private void ResetImagesTexts()
	{
		AcceptButton.GetComponent<Button>().interactable = false;
		AcceptButton.GetComponent<Image>().sprite = AcceptButtonSprites[0];
		waiting_image.SetActive(true);
		waiting_for_user = true;
		for (var a = 0; a < 10; a++)
		{
			CreatorSkins[a].sprite = Uimask;
			CreatorSkinsValue[a].text = string.Empty;
			OpponentSkins[a].sprite = Uimask;
			OpponentSkinsValue[a].text = string.Empty;
		}
		CreatorAllSkinsValue.text = string.Empty;
		OpponentAllSkinsValue.text = string.Empty;
	}

	/// <summary>
	/// Enters a room: it resets the view, records the room and labels each side from this device's
	/// point of view. It fills no slots; UpdateRoomData does that.
	/// </summary>
	private void ResetRoomData(TradeRoom room)
	{
		ResetImagesTexts();

		current_room = room;
		AcceptPanel.SetActive(false);
		TickOther.SetActive(false);
		TickYou.SetActive(false);

		if (room.creator == SystemInfo.deviceUniqueIdentifier)
		{
			CreatorSkinsButton.SetActive(true);
			OpponentSkinsButton.SetActive(false);
			CreatorText.text = "Your skins";
			OpponentText.text = "Trader skins";
		}
		else if (room.opponent == SystemInfo.deviceUniqueIdentifier)
		{
			CreatorSkinsButton.SetActive(false);
			OpponentSkinsButton.SetActive(true);
			CreatorText.text = "Trader skins";
			OpponentText.text = "Your skins";
		}

		CreatorAllSkinsValue.text = "$0.00";
		OpponentAllSkinsValue.text = "$0.00";
	}

	/// <summary>
	/// Removes every room button, keeping only the child named "TradePanel".
	/// </summary>
	private void RemoveRooms()
	{
		for (int i = 0; i < RoomScrollview.transform.childCount; i++)
		{
			if (RoomScrollview.transform.GetChild(i).gameObject.name != "TradePanel")
			{
				DestroyObject(RoomScrollview.transform.GetChild(i).gameObject);
			}
		}
	}

	private void RemoveItemsInventory()
	{
		count_text.text = "Skins: 0/10";
		bet_items.Clear();
		loaded_skins = 0;

		// Starts at index 1, so the first child of the scroll view is kept.
		for (int i = 1; i < InventoryScrollview.transform.childCount; i++)
		{
			DestroyObject(InventoryScrollview.transform.GetChild(i).gameObject);
		}
	}

	/// <summary>
	/// Adds the next page of inventory buttons. With 45 skins and a page size of 20, the first call
	/// adds 0 to 19 plus a "plus" button, the second adds 20 to 39 plus a "plus", and the third
	/// adds 40 to 44 and no "plus".
	/// </summary>
	private void LoadInventory()
	{
		List<Item> items = GlobalControl.Instance.inventory.all_skins;
		// The shared inventory list is sorted in place on every call, so the pages stay in one
		// consistent order.
		items.Sort(new ItemsComparer());

		int end = 0;

		if (loaded_skins + count_load > items.Count)
		{
			end = items.Count;
		}
		else
		{
			end = loaded_skins + count_load;
		}
		for (int i = loaded_skins; i < end; i++)
		{
			GameObject go = Instantiate(InventoryBtn) as GameObject;
			go.SetActive(true);

			TradeInventoryButton script = go.GetComponent<TradeInventoryButton>();
			script.SetData(items[i]);
			go.transform.SetParent(InventoryBtn.transform.parent, false);

			loaded_skins++;
		}
		if (loaded_skins < items.Count)
		{
			GameObject go = Instantiate(InventoryBtn) as GameObject;
			go.SetActive(true);

			TradeInventoryButton script = go.GetComponent<TradeInventoryButton>();
			Item add_btn = new Item("plus");
			go.name = "plus";
			script.SetData(add_btn);
			go.transform.SetParent(InventoryBtn.transform.parent, false);
		}
	}

	public void CloseInventory()
	{
		// An interstitial ad is shown once the trade counter passes the threshold. The new
		// threshold is 9 to 13, since Random.Range with ints excludes its maximum. If no ad is
		// ready, the counter is not reset, so the next close tries again.
		if (GlobalControl.Instance.counter > GlobalControl.Instance.ad)
		{
			if (AdsManager.instance.IsReadyInterstitial())
			{
				AdsManager.instance.ShowInterstitial();
				GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
				GlobalControl.Instance.counter = 0;
			}
		}

		InventoryPanel.SetActive(false);
	}

	public void CloseExitPanel()
	{
		ExitPanel.SetActive(false);
	}

	public void ExitTrade()
	{
		if (socket.IsConnected)
		{
			ExitPanel.SetActive(false);

			// The whole current room is sent as the close request.
			var data = JsonUtility.ToJson(current_room);
			socket.Emit("close_trade", new JSONObject(data));
		}
	}

	public void CloseMessage()
	{
		MessagePanel.SetActive(false);
	}

	public void CloseNewTradePanel()
	{
		CreateNewTradePanel.SetActive(false);
	}

	public void CreateTradeButton()
	{
		// CreateButton becomes interactable only after the first room list arrives.
		if (CreateButton.interactable)
		{
			CreateNewTradePanel.SetActive(true);
		}
	}

	public void NewTradeButton()
	{
		if (socket.IsConnected)
		{
			CreateNewTradePanel.SetActive(false);

			List<Item> all_skins_new = GlobalControl.Instance.inventory.all_skins;
			string trade_name = InputField.GetComponent<InputField>().text;
			string creator = SystemInfo.deviceUniqueIdentifier;
			// The value announced for the new room is the total of the player's whole inventory,
			// not of the selected skins.
			uint value = (uint)all_skins_new.Sum(x => x.value);
			// An empty name makes the room public; otherwise new_trade shows it only to the player
			// with that nickname.
			string specific_user = InputFieldName.GetComponent<InputField>().text;
			Trade trade = new Trade(trade_name, creator, value, specific_user);
			var data = JsonUtility.ToJson(trade);
			socket.Emit("create_trade", new JSONObject(data));
		}
	}

	/// <summary>
	/// Fills the end panel with the skins received, sorted, each showing a background chosen by its
	/// quality colour, its sprite and its price.
	/// </summary>
	private void RenderSkins(List<Item> items)
	{
		RemoveObjects();

		if (items.Count > 0)
		{
			items.Sort(new ItemsComparer());

			foreach (var item in items)
			{
				GameObject go = Instantiate(Image) as GameObject;
				go.SetActive(true);

				Image[] images = go.GetComponentsInChildren<Image>();

				// Colour codes are compared case-insensitively. A name containing "★" with this
				// colour gets its own background, and a colour not listed keeps the prefab's
				// background.
				if (item.quality_color.ToLower() == "eb4b4b" && item.name.Contains("★"))
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[0];
				}
				else if (item.quality_color.ToLower() == "eb4b4b")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[1];
				}
				else if (item.quality_color.ToLower() == "4b69ff")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[2];
				}
				else if (item.quality_color.ToLower() == "8847ff")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[3];
				}
				else if (item.quality_color.ToLower() == "d32ce6")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[4];
				}
				else if (item.quality_color.ToLower() == "5e98d9")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[5];
				}
				else if (item.quality_color.ToLower() == "b0c3d9")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[6];
				}
				else if (item.quality_color.ToLower() == "e4ae39")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[7];
				}
				else if (item.quality_color.ToLower() == "08d133")
				{
					images[0].sprite = GlobalControl.Instance.bg_skins_sprites[8];
				}

				images[1].sprite = GlobalControl.Instance.skins_sprites[item.id];
				var SkinValue = go.GetComponentInChildren<Text>();
				SkinValue.text = "$" + (item.value / 100.0).ToString("0.00");

				go.transform.SetParent(Image.transform.parent, false);
			}
		}
	}

	private void RemoveObjects()
	{
		// Scrolls the end panel back to the top and removes all but its first child.
		EndPanelScrollview.transform.localPosition = new Vector2(0, 0);

		for (int i = 1; i < EndPanelScrollview.transform.childCount; i++)
		{
			DestroyObject(EndPanelScrollview.transform.GetChild(i).gameObject);
		}
	}

	public void EndPanelConfirm()
	{
		if (GlobalControl.Instance.counter > GlobalControl.Instance.ad)
		{
			if (AdsManager.instance.IsReadyInterstitial())
			{
				AdsManager.instance.ShowInterstitial();
				GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
				GlobalControl.Instance.counter = 0;
			}
		}

		EndPanel.SetActive(false);
		RoomPanel.SetActive(false);
	}
}

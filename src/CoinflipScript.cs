/*
 * Runs a coinflip lobby: it keeps a local list of rooms fed by socket.io messages, shows one list
 * entry per room, and lets the player pick up to five inventory skins to create a room or join
 * one. Start registers OnOpen and OnMessage on the scene's SocketIO object. OnMessage rebuilds or
 * patches the room list, and for a finished or confirmed room it fills the room panel through
 * SetRoomData and plays the flip through StartAnimation. current_room is shared state: null means
 * the inventory panel creates a game, non-null means it joins that room, and CloseRoom or
 * CloseInventory reset it to null. Amounts are kept in hundredths of a dollar and divided by 100
 * only for display.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class CoinflipScript : MonoBehaviour
{
    public GameObject CoinflipBtn;
    public GameObject InventoryBtn;
    /// <summary>
    /// Page size for LoadInventory: each call adds up to this many more inventory buttons.
    /// </summary>
    private int count_load = 20;
    /// <summary>
    /// Index of the next inventory item to show. RemoveItemsInventory resets it to 0, and
    /// LoadInventory advances it once per button created.
    /// </summary>
    private int loaded_skins = 0;

    private SocketIO.SocketIOComponent socket;
    /// <summary>
    /// Skins picked for the pending bet. InventoryClick fills it, and every path that sends or
    /// rejects a bet clears it.
    /// </summary>
    public List<Item> bet_items = new List<Item>();
    private Room current_room = null;
    public Text count_text;
    public Text deposit_text;
    public Text Deposit_value;
    /// <summary>
    /// Sum of the picked skins' values in hundredths, so 10000 is the $100 minimum. It is unsigned,
    /// so InventoryClick only subtracts a value it has added before.
    /// </summary>
    private uint deposit_value = 0;

    public GameObject InventoryPanel;
    public GameObject InventoryScrollview;
    public GameObject RoomPanel;
    public GameObject RoomScrollview;
    public GameObject ct_button;
    public GameObject tt_button;

    public Text[] coins_texts;
    public Text sendButtonText;

    public Text[] InfoTexts;

    public Image[] Creator_skins;
    public Image[] Opponent_skins;
    public Text[] Creator_skins_text;
    public Text[] Opponent_skins_text;
    public Image[] Room_coins;
    public Text Room_value;
    public Text[] Player;

    /// <summary>
    /// Side chosen for the pending bet: true sends "ct", false sends "tt". When joining,
    /// UpdateInventoryPanel sets it to the side opposite the creator.
    /// </summary>
    private bool ct = true;
    private bool is_showing = false;
    private List<Room> rooms = new List<Room>();

    public GameObject MessagePanel;
    public Text MessageText;

    public Animator coinAnimator;

    public Sprite Uimask;

    public AudioSource audio;
    public GameObject loading_image;
    public GameObject Conffeti;

    public GameObject OnlineToggle;

    public Button CreateButton;
    /// <summary>
    /// Keeps the spinner in Update turning until the first "games" message arrives.
    /// </summary>
    private bool loading = true;

    void Awake()
    {

    }

    void Start()
    {
        // Mutes the scene's audio when a global flag asks for it, so the flip sound in
        // StartAnimation plays silently.
        if (GlobalControl.Instance.block_audio)
        {
            audio.volume = 0;
        }
        // Depends on a scene object named "SocketIO". Both handlers are registered here, so any
        // message arriving before Start runs is not handled by this script.
        GameObject go = GameObject.Find("SocketIO");
        socket = go.GetComponent<SocketIO.SocketIOComponent>();
        socket.On("open", OnOpen);
        socket.On("message", OnMessage);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape leaves the lobby the same way BackButton does.
            Initiate.Fade("CasinoScene", Color.black, 1.0f, false);
        }
        if (loading)
        {
            // 200 degrees per second, scaled by frame time, so the spin speed does not depend on
            // frame rate.
            loading_image.transform.Rotate(Vector3.back, 200.0f * Time.deltaTime);
        }
    }

    /// <summary>
    /// Called by the per-room list buttons with "view" or "join". View opens the room panel and
    /// replays the result if the room is decided. Join opens the inventory panel in join mode, with
    /// its selection and skin buttons rebuilt from scratch.
    /// </summary>
    public void ButtonClicked(Room room, string type)
    {
        if (type == "view")
        {
            current_room = room;
            is_showing = true;
            SetRoomData(room);
            RoomPanel.SetActive(true);
            // Turns the animator off so an undecided room shows the coin at rest. StartAnimation
            // turns it back on only when a winner is known.
            coinAnimator.enabled = false;
            // The first argument to StartAnimation is the winning side (true for "ct"). The second
            // argument asks for confetti, and is true only when this device is the winner.
            if (room.winner != string.Empty && room.winner_side != string.Empty)
            {
                if (room.winner_side == "ct")
                {
                    if (room.winner == SystemInfo.deviceUniqueIdentifier)
                    {
                        StartCoroutine(StartAnimation(true, true));
                    }
                    else
                    {
                        StartCoroutine(StartAnimation(true, false));
                    }
                }
                else
                {
                    if (room.winner == SystemInfo.deviceUniqueIdentifier)
                    {
                        StartCoroutine(StartAnimation(false, true));
                    }
                    else
                    {
                        StartCoroutine(StartAnimation(false, false));
                    }
                }
            }
        }
        else if (type == "join")
        {
            current_room = room;
            is_showing = true;
            // Order matters: UpdateInventoryPanel reads current_room to set the forced side and
            // texts, RemoveItemsInventory clears the old selection and buttons, and LoadInventory
            // then adds the first page.
            UpdateInventoryPanel();
            RemoveItemsInventory();
            LoadInventory();
            InventoryPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Send button of the inventory panel. With no current room it creates a game, online or
    /// offline depending on the toggle. With a room it joins it. Each path checks for flagged
    /// items, removes the picked skins from the local inventory, emits the bet as JSON and clears
    /// the selection.
    /// </summary>
    public void InventoryGameSend()
    {
        if (current_room == null)
        {
            if (OnlineToggle.GetComponent<Toggle>().isOn)
            {
                // Creating needs 1 to 5 skins, at least 10000 hundredths ($100) and a live socket.
                // If any of these fails, the deposit message is shown even when the real cause is
                // the skin count or the connection.
                if (bet_items.Count <= 5 && bet_items.Count > 0 && deposit_value >= 10000 && socket.IsConnected)
                {
                    // When any picked skin is flagged, the selection is discarded and the panel
                    // closed without emitting anything. The skins stay in the inventory because
                    // RemoveSkin(s) has not run yet.
                    if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
                    {
                        MessageText.text = "We found that you have cheated items!";
                        MessagePanel.SetActive(true);
                        InventoryPanel.SetActive(false);
                        deposit_value = 0;
                        bet_items.Clear();
                        return;
                    }
                    // Sorted before it is copied into the Bet, so the server receives the skins in
                    // the comparer's order.
                    bet_items.Sort(new ItemsComparer());
                    Bet bet;
                    if (ct)
                    {
                        // Room id 0 goes with a new game. The bet total is recomputed from the
                        // items rather than taken from deposit_value.
                        bet = new Bet(0, SystemInfo.deviceUniqueIdentifier, "ct", bet_items, (uint)bet_items.Sum(x => x.value));
                    }
                    else
                    {
                        bet = new Bet(0, SystemInfo.deviceUniqueIdentifier, "tt", bet_items, (uint)bet_items.Sum(x => x.value));
                    }
                    // Skins leave the local inventory before the emit. If the server answers with
                    // "error", OnMessage adds the returned items back.
                    if (bet_items.Count == 1)
                    {
                        GlobalControl.Instance.RemoveSkin(bet_items[0]);
                    }
                    else
                    {
                        GlobalControl.Instance.RemoveSkins(bet_items);
                    }
                    string data = JsonUtility.ToJson(bet);
                    socket.Emit("create_game", new JSONObject(data));
                    bet_items.Clear();
                }
                else
                {
                    MessageText.text = "You need to deposit:\n min. $100";
                    MessagePanel.SetActive(true);
                }
            }
            else
            {
                // Same checks and bet as the online branch. Only the event name differs
                // ("create_game_offline"), and it still needs a connected socket.
                if (bet_items.Count <= 5 && bet_items.Count > 0 && deposit_value >= 10000 && socket.IsConnected)
                {
                    if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
                    {
                        MessageText.text = "We found that you have cheated items!";
                        MessagePanel.SetActive(true);
                        InventoryPanel.SetActive(false);
                        deposit_value = 0;
                        bet_items.Clear();
                        return;
                    }
                    bet_items.Sort(new ItemsComparer());
                    Bet bet;
                    if (ct)
                    {
                        bet = new Bet(0, SystemInfo.deviceUniqueIdentifier, "ct", bet_items, (uint)bet_items.Sum(x => x.value));
                    }
                    else
                    {
                        bet = new Bet(0, SystemInfo.deviceUniqueIdentifier, "tt", bet_items, (uint)bet_items.Sum(x => x.value));
                    }
                    if (bet_items.Count == 1)
                    {
                        GlobalControl.Instance.RemoveSkin(bet_items[0]);
                    }
                    else
                    {
                        GlobalControl.Instance.RemoveSkins(bet_items);
                    }
                    string data = JsonUtility.ToJson(bet);
                    socket.Emit("create_game_offline", new JSONObject(data));
                    bet_items.Clear();
                }
                else
                {
                    MessageText.text = "You need to deposit:\n min. $100";
                    MessagePanel.SetActive(true);
                }
            }
        }
        else
        {
            // Joining checks the 1 to 5 skin count first, so an empty selection gets "Choose
            // skins." rather than a deposit message.
            if (bet_items.Count <= 5 && bet_items.Count > 0)
            {
                if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
                {
                    MessageText.text = "We found that you have cheated items!";
                    MessagePanel.SetActive(true);
                    InventoryPanel.SetActive(false);
                    deposit_value = 0;
                    bet_items.Clear();
                    return;
                }
                // Uses the local copy of the room. If an "end_game" message has already filled in
                // a winner, the join is refused without contacting the server.
                if (current_room.winner == string.Empty)
                {
                    // Joining accepts a total within 7% of the room value. For a room of 20000
                    // ($200), deposits from 18600 to 21400 pass, and 18500 is refused.
                    if (deposit_value >= current_room.value * 0.93 && deposit_value <= current_room.value * 1.07 && socket.IsConnected)
                    {
                        bet_items.Sort(new ItemsComparer());
                        Bet bet;
                        if (ct)
                        {
                            bet = new Bet(current_room.id, SystemInfo.deviceUniqueIdentifier, "ct", bet_items, (uint)bet_items.Sum(x => x.value));
                        }
                        else
                        {
                            bet = new Bet(current_room.id, SystemInfo.deviceUniqueIdentifier, "tt", bet_items, (uint)bet_items.Sum(x => x.value));
                        }
                        if (bet_items.Count == 1)
                        {
                            GlobalControl.Instance.RemoveSkin(bet_items[0]);
                        }
                        else
                        {
                            GlobalControl.Instance.RemoveSkins(bet_items);
                        }
                        string data = JsonUtility.ToJson(bet);
                        socket.Emit("join_game", new JSONObject(data));
                        bet_items.Clear();
                    }
                    else
                    {
                        // The shown range uses 5% either side. For 20000 it reads $190 - $210,
                        // which is narrower than the range the check above accepts.
                        MessageText.text = "You need to deposit:\n $" + ((current_room.value / 100) * 0.95) + " - $" + ((current_room.value / 100) * 1.05);
                        MessagePanel.SetActive(true);
                    }
                }
                else
                {
                    MessageText.text = "Someone joined early to the game that you wanted.";
                    MessagePanel.SetActive(true);
                }
            }
            else
            {
                MessageText.text = "Choose skins.";
                MessagePanel.SetActive(true);
            }
        }

    }

    /// <summary>
    /// Opens the inventory panel in create mode. It does nothing until the first "games" message
    /// has made CreateButton interactable.
    /// </summary>
    public void CreateGame()
    {
        if(CreateButton.interactable)
        {
            current_room = null;
            is_showing = true;
            UpdateInventoryPanel();

            RemoveItemsInventory();
            LoadInventory();
            InventoryPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Side picker, used only when creating a game: id 0 picks "ct", id 1 picks "tt". The chosen
    /// button is made non-interactable so it appears selected, and the other stays clickable.
    /// </summary>
    public void CoinClick(int id)
    {
        if (current_room == null)
        {
            if (id == 0)
            {
                ct_button.GetComponent<Button>().interactable = false;
                tt_button.GetComponent<Button>().interactable = true;
                ct = true;
            }
            else if (id == 1)
            {
                ct_button.GetComponent<Button>().interactable = true;
                tt_button.GetComponent<Button>().interactable = false;
                ct = false;
            }
        }
    }

    /// <summary>
    /// Called by inventory buttons. A "plus" item is the page loader: its button is destroyed and
    /// the next page is loaded. Any other item is added to or removed from the selection, and the
    /// totals are refreshed. Adding is not capped here; the 5-skin limit is enforced only when
    /// sending.
    /// </summary>
    public void InventoryClick(Item item, bool add)
    {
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
                deposit_value += item.value;
            }
            else
            {
                if (bet_items.Contains(item))
                {
                    bet_items.Remove(item);
                    deposit_value -= item.value;
                }
            }
            // Shows hundredths as dollars, so a deposit_value of 12345 becomes "$123.45".
            Deposit_value.text = "$" + (((double)deposit_value) / 100).ToString("0.00");
            count_text.text = "Skins: " + bet_items.Count + "/5";
        }
    }

    public void BackButton()
    {
        Initiate.Fade("CasinoScene", Color.black, 1.0f, false);
    }

    void OnOpen(SocketIO.SocketIOEvent e)
    {
        // Logs in as soon as the socket has a session id. The server's later messages are all
        // handled by OnMessage.
        if (socket != null && socket.sid != null)
        {
            socket.Emit("login");
        }
    }

    /// <summary>
    /// Dispatches on msg.type. "games" replaces the whole list; "new_game" adds one room at the
    /// top; "end_game" fills in the result of a known room; "confirm" opens the panel for the
    /// player's own room; "error" returns skins and shows the server's text.
    /// </summary>
    void OnMessage(SocketIO.SocketIOEvent e)
    {
        Message msg = JsonUtility.FromJson<Message>(e.data.ToString());
        if (msg.type == "games")
        {
            loading_image.SetActive(false);
            CreateButton.interactable = true;
            loading = false;
            // The server's list replaces the local one, and the sorted order sets the on-screen
            // order, because the entries are appended one by one below.
            rooms = msg.games;
            rooms.Sort(new RoomComparer());
            UpdateInfoPanel();
            // The old entries are destroyed before new ones are made. Destroy is deferred to the
            // end of the frame, so the old and new entries briefly coexist.
            RemoveRooms();

            foreach (Room room in rooms)
            {
                GameObject room_obj = Instantiate(CoinflipBtn);
                // Each entry is named by room id. "end_game" and RemoveEndGames later find it with
                // GameObject.Find on that id.
                room_obj.name = room.id.ToString();
                room_obj.SetActive(true);
                CoinflipButton[] CoinBtns = room_obj.GetComponentsInChildren<CoinflipButton>();
                // The template is expected to hold two CoinflipButton children: index 0 is "view"
                // and index 1 is "join". The player cannot join a room they created.
                CoinBtns[0].SetData(room, "view");
                CoinBtns[1].SetData(room, "join");
                if (room.creator == SystemInfo.deviceUniqueIdentifier)
                {
                    CoinBtns[1].GetComponent<Button>().interactable = false;
                }
                room_obj.transform.SetParent(CoinflipBtn.transform.parent, false);
            }
        }
        else if (msg.type == "new_game")
        {
            rooms.Add(msg.room);
            UpdateInfoPanel();
            GameObject room_obj = Instantiate(CoinflipBtn);
            room_obj.name = msg.room.id.ToString();
            room_obj.SetActive(true);

            CoinflipButton[] CoinBtns = room_obj.GetComponentsInChildren<CoinflipButton>();
            CoinBtns[0].SetData(msg.room, "view");
            CoinBtns[1].SetData(msg.room, "join");
            if (msg.room.creator == SystemInfo.deviceUniqueIdentifier)
            {
                CoinBtns[1].GetComponent<Button>().interactable = false;
            }

            room_obj.transform.SetParent(CoinflipBtn.transform.parent, false);
            // Sibling index 0 puts a new room at the top of the list, above the sorted ones.
            room_obj.transform.SetSiblingIndex(0);
        }
        else if (msg.type == "end_game")
        {
            // Updates the existing Room object in place rather than replacing it, so the buttons
            // that hold this room through SetData see the result too.
            Room room = rooms.Find(x => x.id == msg.room.id);

            room.opponent = msg.room.opponent;
            room.opponent_bet = msg.room.opponent_bet;
            room.opponent_items = msg.room.opponent_items;
            room.value = msg.room.value;
            room.winner = msg.room.winner;
            room.winner_side = msg.room.winner_side;

            GameObject room_obj = GameObject.Find(msg.room.id.ToString());
            CoinflipButton[] CoinBtns = room_obj.GetComponentsInChildren<CoinflipButton>();
            // A finished room can no longer be joined, and its "tick" child marks it as done.
            CoinBtns[1].GetComponent<Button>().interactable = false;
            GameObject tick = room_obj.transform.Find("tick").gameObject;
            tick.SetActive(true);
            // The winner receives copies of both sides' skins in the local inventory, saved at
            // once.
            if (room.winner == SystemInfo.deviceUniqueIdentifier)
            {
                foreach (Item item in room.creator_items)
                {
                    GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
                }
                foreach (Item item in room.opponent_items)
                {
                    GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
                }
                GlobalControl.Instance.SaveData();
            }
            // Only redraws and animates when the player is currently looking at this room.
            if (current_room != null && current_room.id == room.id)
            {
                SetRoomData(room);
                if (room.winner != string.Empty && room.winner_side != string.Empty)
                {
                    if (room.winner_side == "ct")
                    {
                        if (room.winner == SystemInfo.deviceUniqueIdentifier)
                        {
                            StartCoroutine(StartAnimation(true, true));
                        }
                        else
                        {
                            StartCoroutine(StartAnimation(true, false));
                        }
                    }
                    else
                    {
                        if (room.winner == SystemInfo.deviceUniqueIdentifier)
                        {
                            StartCoroutine(StartAnimation(false, true));
                        }
                        else
                        {
                            StartCoroutine(StartAnimation(false, false));
                        }
                    }
                }
            }
        }
        else if (msg.type == "confirm")
        {
            // Each confirmed bet grants 10 experience and adds to the counter that CloseRoom and
            // CloseInventory compare against the ad threshold.
            GlobalControl.Instance.AddExp(10);
            GlobalControl.Instance.counter++;
            // msg.id identifies the player's room. The panel opens at rest, and the flip plays
            // only if the room is already decided.
            Room room = rooms.Find(x => x.id == msg.id);
            SetRoomData(room);
            RoomPanel.SetActive(true);
            coinAnimator.enabled = false;
            InventoryPanel.SetActive(false);
            if (room.winner != string.Empty && room.winner_side != string.Empty)
            {
                if (room.winner_side == "ct")
                {
                    if (room.winner == SystemInfo.deviceUniqueIdentifier)
                    {
                        StartCoroutine(StartAnimation(true, true));
                    }
                    else
                    {
                        StartCoroutine(StartAnimation(true, false));
                    }
                }
                else
                {
                    if (room.winner == SystemInfo.deviceUniqueIdentifier)
                    {
                        StartCoroutine(StartAnimation(false, true));
                    }
                    else
                    {
                        StartCoroutine(StartAnimation(false, false));
                    }
                }
            }
        }
        else if (msg.type == "error")
        {
            // Puts back the skins the server refused; InventoryGameSend had already removed them
            // from the local inventory.
            foreach (Item item in msg.items)
            {
                GlobalControl.Instance.inventory.all_skins.Add(new Item(item));
            }
            GlobalControl.Instance.SaveData();
            MessageText.text = msg.msg;
            MessagePanel.SetActive(true);
        }
    }

    /// <summary>
    /// Sets up the inventory panel for the current mode. Joining shows only the side opposite the
    /// creator, moved to one slot, and hides the online toggle. Creating shows both sides with "ct"
    /// preselected (its button disabled) and the 0-50 / 50-100 labels.
    /// </summary>
    private void UpdateInventoryPanel()
    {
        if (current_room != null)
        {
            if (current_room.creator_bet == "ct")
            {
                ct = false;
                tt_button.SetActive(true);
                ct_button.SetActive(false);
                tt_button.GetComponent<Button>().interactable = true;
                tt_button.transform.localPosition = new Vector2(-80, 192);
            }
            else if (current_room.creator_bet == "tt")
            {
                ct = true;
                ct_button.SetActive(true);
                tt_button.SetActive(false);
                ct_button.GetComponent<Button>().interactable = true;
                ct_button.transform.localPosition = new Vector2(-80, 192);
            }
            OnlineToggle.SetActive(false);
            coins_texts[0].text = string.Empty;
            coins_texts[1].text = string.Empty;
            sendButtonText.text = "Join";
            // Dollar range shown for joining, 95% to 105% of the room value. The same formula
            // appears in InventoryGameSend.
            deposit_text.text = "You need to deposit:\n $" + ((current_room.value / 100) * 0.95) + " - $" + ((current_room.value / 100) * 1.05);
        }
        else
        {
            OnlineToggle.SetActive(true);
            ct = true;
            ct_button.SetActive(true);
            tt_button.SetActive(true);
            ct_button.GetComponent<Button>().interactable = false;
            tt_button.GetComponent<Button>().interactable = true;
            tt_button.transform.localPosition = new Vector2(-30, 192);
            ct_button.transform.localPosition = new Vector2(-120, 192);
            coins_texts[0].text = "0-50";
            coins_texts[1].text = "50-100";
            sendButtonText.text = "Create game";
            deposit_text.text = "You need to deposit:\n min. $" +
                                100;
        }
    }

    private void UpdateInfoPanel()
    {
        // The lobby totals count only open rooms, meaning rooms with an empty winner: their
        // combined value in hundredths, their skins on both sides, and how many there are.
        uint amount = (uint)rooms.Where(x => x.winner == string.Empty).Sum(x => x.value);
        int count = rooms.Where(x => x.winner == string.Empty).Sum(x => x.creator_items.Count) +
                    rooms.Where(x => x.winner == string.Empty).Sum(x => x.opponent_items.Count);
        int open_games = rooms.Where(x => x.winner == string.Empty).Count();

        InfoTexts[0].text = "$" + ((double)amount / 100).ToString("0.00");
        InfoTexts[1].text = count.ToString();
        InfoTexts[2].text = open_games.ToString();
    }

    /// <summary>
    /// Puts all five slots on each side back to the mask sprite with empty names, and restores the
    /// neutral player labels, so nothing is left over from a previously shown room.
    /// </summary>
    private void ResetImagesTexts()
    {
        Player[0].text = "Creator";
        Player[1].text = "Opponent";
        for (int i = 0; i < 5; i++)
        {
            Creator_skins[i].sprite = Uimask;
            Creator_skins_text[i].text = string.Empty;
            Opponent_skins[i].sprite = Uimask;
            Opponent_skins_text[i].text = string.Empty;
        }
    }

    /// <summary>
    /// Fills the room panel from a room and makes it current_room. The player labels switch to
    /// "You" on whichever side this device is. Confetti is hidden until StartAnimation shows it
    /// again.
    /// </summary>
    private void SetRoomData(Room room)
    {
        Conffeti.SetActive(false);
        ResetImagesTexts();
        current_room = room;
        if (room.creator == SystemInfo.deviceUniqueIdentifier)
        {
            Player[0].text = "You";
            Player[1].text = "Opponent";
        }
        if (room.opponent == SystemInfo.deviceUniqueIdentifier)
        {
            Player[0].text = "Opponent";
            Player[1].text = "You";
        }
        Room_value.text = "$" + ((double)room.value / 100).ToString("0.00");
        int i = 0;
        foreach (Item item in room.creator_items)
        {
            // Only five slots exist per side. Extra items still advance i but are not drawn.
            if (i < 5)
            {
                // item.id is used directly as an index into the sprite table.
                Creator_skins[i].sprite = GlobalControl.Instance.skins_sprites[item.id];
                Creator_skins_text[i].text = item.name;
            }
            ++i;
        }
        // Room_coins[0] always shows the creator's side and Room_coins[1] the other side.
        if (room.creator_bet == "ct")
        {
            Room_coins[0].sprite = Resources.Load<Sprite>("Images/ct");
            Room_coins[1].sprite = Resources.Load<Sprite>("Images/tt");
        }
        else if (room.creator_bet == "tt")
        {
            Room_coins[0].sprite = Resources.Load<Sprite>("Images/tt");
            Room_coins[1].sprite = Resources.Load<Sprite>("Images/ct");
        }
        i = 0;

        foreach (Item item in room.opponent_items)
        {
            if (i < 5)
            {
                Opponent_skins[i].sprite = GlobalControl.Instance.skins_sprites[item.id];
                Opponent_skins_text[i].text = item.name;
            }
            ++i;
        }
    }

    /// <summary>
    /// Destroys every room entry and keeps the child named "CoinflipPanel". Destruction is deferred
    /// to the end of the frame, so childCount and the indices do not shift during the loop.
    /// </summary>
    private void RemoveRooms()
    {
        for (int i = 0; i < RoomScrollview.transform.childCount; ++i)
        {
            if (RoomScrollview.transform.GetChild(i).gameObject.name != "CoinflipPanel")
                DestroyObject(RoomScrollview.transform.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Resets the selection and its texts, then destroys every inventory button except child 0. The
    /// loop relies on Destroy being deferred, so indices stay stable.
    /// </summary>
    private void RemoveItemsInventory()
    {
        count_text.text = "Skins: 0/5";
        Deposit_value.text = "$0.00";
        bet_items.Clear();
        deposit_value = 0;
        loaded_skins = 0;

        for (int i = 1; i < InventoryScrollview.transform.childCount; ++i)
        {
            DestroyObject(InventoryScrollview.transform.GetChild(i).gameObject);
        }
    }
    /// <summary>
    /// Adds the next page of inventory buttons. With 45 skins and a page size of 20, the first call
    /// shows items 0-19 and a "plus" button, the second shows 20-39 and another "plus", and the
    /// third shows 40-44 with no "plus".
    /// </summary>
    private void LoadInventory()
    {
        List<Item> items = GlobalControl.Instance.inventory.all_skins;
        // Sorts the shared inventory list in place. Paging depends on the order staying the same
        // between calls.
        items.Sort(new ItemsComparer());
        int load_count = 0;
        if (loaded_skins + count_load > items.Count)
        {
            load_count = items.Count;
        }
        else
        {
            load_count = loaded_skins + count_load;
        }
        for (int i = loaded_skins; i < load_count; i++)
        {
            GameObject button = Instantiate(InventoryBtn);
            button.SetActive(true);
            CoinflipInventoryButton inventoryButton = button.GetComponent<CoinflipInventoryButton>();
            inventoryButton.SetData(items[i]);
            button.transform.SetParent(InventoryBtn.transform.parent, false);
            loaded_skins++;
        }
        if (loaded_skins < items.Count)
        {
            GameObject button = Instantiate(InventoryBtn);
            button.SetActive(true);
            CoinflipInventoryButton inventoryButton = button.GetComponent<CoinflipInventoryButton>();
            // A pseudo-item named "plus". InventoryClick treats it as "load more", and the
            // button's name lets it be found and destroyed then.
            Item plus = new Item("plus");
            button.name = "plus";
            inventoryButton.SetData(plus);
            button.transform.SetParent(InventoryBtn.transform.parent, false);
        }
    }

    /// <summary>
    /// Closes the room panel. StopAllCoroutines halts a running flip so it cannot finish on a
    /// closed panel.
    /// </summary>
    public void CloseRoom()
    {
        // An interstitial ad is shown once the confirm counter exceeds the threshold and an ad is
        // ready. The threshold is then re-rolled to 9-13 (Random.Range excludes 14 for ints) and
        // the counter restarts at 0.
        if (GlobalControl.Instance.counter > GlobalControl.Instance.ad && AdsManager.instance.IsReadyInterstitial())
        {
            AdsManager.instance.ShowInterstitial();
            GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
            GlobalControl.Instance.counter = 0;
        }
        StopAllCoroutines();
        current_room = null;
        is_showing = false;
        RoomPanel.SetActive(false);
    }

    public void CloseInventory()
    {
        if (GlobalControl.Instance.counter > GlobalControl.Instance.ad && AdsManager.instance.IsReadyInterstitial())
        {
            AdsManager.instance.ShowInterstitial();
            GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
            GlobalControl.Instance.counter = 0;
        }
        // Stops any flip and drops current_room, so the next create or join starts in a known
        // state.
        StopAllCoroutines();
        current_room = null;
        is_showing = false;
        InventoryPanel.SetActive(false);
    }

    /// <summary>
    /// Removes the list entries of finished rooms. The rooms stay in the list, so they still count
    /// for "end_game" lookups.
    /// </summary>
    public void RefreshButtonClick()
    {
        RemoveEndGames();
    }

    private void RemoveEndGames()
    {
        foreach (Room room in rooms)
        {
            if (room.winner != string.Empty)
            {
                GameObject room_obj = GameObject.Find(room.id.ToString());
                DestroyObject(room_obj);
            }
        }
    }

    public void CloseMessage()
    {
        MessagePanel.SetActive(false);
    }

    /// <summary>
    /// Plays the flip: Rebind resets the animator to its default state, and after two seconds the
    /// "ct" and "end" parameters select the landing side. With confetti, it waits frame by frame
    /// until layer 0 is in the "end" state before showing the confetti.
    /// </summary>
    private IEnumerator StartAnimation(bool ct, bool confetti)
    {
        audio.Play();
        coinAnimator.enabled = true;
        coinAnimator.Rebind();
        yield return new WaitForSeconds(2.0f);
        coinAnimator.SetBool("ct", ct);
        coinAnimator.SetBool("end", true);
        if (confetti)
        {
            while(!coinAnimator.GetCurrentAnimatorStateInfo(0).IsName("end"))
            {
                yield return null;
            }
            Conffeti.SetActive(true);
        }
    }
}

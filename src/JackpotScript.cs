/*
 * Runs a jackpot round screen. Start connects to one of several Socket.IO scene objects, chosen by
 * the bet limit, and OnMessage turns server messages into UI state held in room, timer, your_bet
 * and the animation flags. Players pick skins from a paged inventory panel through AddSkins,
 * LoadInventory and InventoryClick, which fill bet_items, and Deposit sends that selection as one
 * join_game bet. Every frame, Update counts the round timer down; once a game or end_game message
 * sets start_animation, it also scrolls the avatar strip through SpinPanel until the strip stops.
 * While the strip moves, game, update and end_game messages are dropped, and a new_game is
 * deferred by re-emitting login when the strip stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System.Linq;
using SocketIO;

public class JackpotScript : MonoBehaviour
{

    public Image LoadingBar;

    public GameObject InventoryPanel, InventoryScrollview, InventoryBtn;
    public GameObject ScrollView, Image;

    /// <summary>
    /// count_load is the page size for the inventory list; loaded_skins counts how many buttons
    /// LoadInventory has created since the last RemoveItemsInventory.
    /// </summary>
    private int count_load = 25, loaded_skins = 0;

    private string current_avatar = "01";
    private string nickname = string.Empty;

    public Image avatar;
    public Text nick;

    private bool is_showing;

    public GameObject Jackpotpanel;
    public Text DepositButtonText;
    public Text InventoryValueText, CountSkinsText, SkinsText, PlayersText;
    public Text ChanceText, JackpotValueText;
    public List<Item> bet_items = new List<Item>();

    private SocketIOComponent socket;

    /// <summary>
    /// Sum of this client's confirmed stakes in the current round, taken from confirm messages and
    /// reset on new_game; it is the numerator of every chance figure.
    /// </summary>
    private double your_bet = 0;

    public GameObject panelcircle, panelwinner, panelavatars;
    public Text inputwinner;

    /// <summary>
    /// SpinPanel moves panelavatars toward this local position and ends the spin when it gets there
    /// exactly.
    /// </summary>
    private Vector2 win_number_position = new Vector2(-770, 0);

    private float speed = 1600f;
    bool start_animation = false;

    JackpotRoom room;

    /// <summary>
    /// Set when a new_game arrives mid-spin, so SpinPanel emits login after the strip stops, to
    /// pull the fresh round state.
    /// </summary>
    bool request = false;

    public GameObject Conffetti, loading_image;
    public AudioSource audio_f, audio2;

    public uint max_bet;

    public GameObject TextMore, MorePanel, MorePanelInfos;

    bool loading = true;

    /// <summary>
    /// Seconds left in the round; Update only counts it down while start_timer is set and the value
    /// is still positive.
    /// </summary>
    private float timer;
    private bool start_timer;

    public Button DepositButton;

    private List<JackpotBet> list = new List<JackpotBet>();

    void Start()
    {
        if (GlobalControl.Instance.block_audio)
        {
            audio_f.volume = 0;
            audio2.volume = 0;
        }

        nickname = GlobalControl.Instance.inventory.nick;
        current_avatar = GlobalControl.Instance.inventory.avatar;
        nick.text = nickname;

        avatar.sprite = GlobalControl.Instance.avatars_sprites.First(x => x.name == "PEOPLE ICON-" + current_avatar);

        max_bet = GlobalControl.Instance.max;

        // The 10000 limit is widened to uint.MaxValue before the socket choice below, so that tier
        // falls through to the default "SocketIO" object.
        if (max_bet == 10000)
            max_bet = uint.MaxValue;

        // Picks the connection by tier: 500 uses "SocketIO (2)", 3000 uses "SocketIO (1)", and any
        // other value uses "SocketIO".
        if (max_bet == 500)
        {
            GameObject sio = GameObject.Find("SocketIO (2)");
            socket = sio.GetComponent<SocketIOComponent>();
        }
        else if (max_bet == 3000)
        {
            GameObject sio = GameObject.Find("SocketIO (1)");
            socket = sio.GetComponent<SocketIOComponent>();
        }
        else
        {
            GameObject sio = GameObject.Find("SocketIO");
            socket = sio.GetComponent<SocketIOComponent>();
        }

        // Handlers are registered before Connect, so the first open and message events reach
        // OnOpen and OnMessage.
        socket.On("open", OnOpen);
        socket.On("message", OnMessage);
        socket.Connect();

    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Initiate.Fade("GamesSceneJP", Color.black, 1f);
        }

        if (loading)
        {
            loading_image.transform.Rotate(-Vector3.forward * 200 * Time.deltaTime);
        }

        // The fill bar assumes a 30-second round: with 12 seconds left, prog = 1 - 12/30 = 0.6.
        if (start_timer && timer > 0)
        {
            timer -= Time.deltaTime;
            SkinsText.text = "Timer: ~" + timer.ToString("0.00") + "s";
            // The last decrement can take timer below zero; the label is then pinned to 0.00s and
            // the block stops running on later frames.
            if (timer < 0)
            {
                SkinsText.text = "Timer: 0.00s";
            }

            float prog = 1.0f - (timer / 30f);

            LoadingBar.fillAmount = prog;
        }

        if (start_animation)
        {
            SpinPanel();
        }
    }
    void SpinPanel()
    {
        panelcircle.SetActive(false);
        panelwinner.SetActive(true);
        // The square root of the square is the absolute gap. With an 800-unit gap, speed becomes
        // 800 units per second, so the strip slows as it closes in. Below 100 the last speed is
        // kept, so the final approach does not crawl.
        float offset = panelavatars.transform.localPosition.x - win_number_position.x;
        double distance = Convert.ToDouble(offset);
        distance = Math.Sqrt(Math.Pow(distance, 2));
        if (distance < 1600 && distance > 100)
        {
            speed = Convert.ToSingle(distance);
        }

        panelavatars.transform.localPosition = Vector2.MoveTowards(panelavatars.transform.localPosition, win_number_position, speed * Time.deltaTime);
        // MoveTowards lands exactly on the target once a step covers the remaining gap, so this
        // exact comparison is reached. Clearing start_animation makes the stop logic run once.
        if (distance == 0)
        {
            audio2.Play();
            if (room != null && room.winner != null && room.winner.device_id == UnityEngine.SystemInfo.deviceUniqueIdentifier)
            {
                Conffetti.SetActive(true);
            }
            inputwinner.text = "✪ " + room.winner.name + " ✪";
            start_animation = false;
            // Re-logging in here picks up the round that started during the spin and was deferred
            // by the new_game handler.
            if (request)
            {
                socket.Emit("login");
                request = false;
            }
        }
    }

    void CreateAvatars(JackpotRoom room)
    {
        // Destroy is deferred to the end of the frame, so childCount stays stable while this loop
        // clears the previous strip.
        for (int i = 0; i < panelavatars.transform.childCount; i++)
        {
            Destroy(panelavatars.transform.GetChild(i).gameObject);
        }

        // Builds 45 icons with random players' avatars; only index 39 is forced to the winner's
        // avatar, whatever the random pick would have been.
        for (int i = 0; i < 45; i++)
        {
            int player_index = UnityEngine.Random.Range(0, room.players.Count);
            GameObject icon = new GameObject();
            Image image = icon.AddComponent<Image>();

            if (i == 39)
            {
                image.sprite = GlobalControl.Instance.avatars_sprites.First(x => x.name == "PEOPLE ICON-" + room.winner.avatar_id);
            }
            else
            {
                image.sprite = GlobalControl.Instance.avatars_sprites.First(x => x.name == "PEOPLE ICON-" + room.players[player_index].player.avatar_id);
            }

            icon.GetComponent<RectTransform>().SetParent(panelavatars.transform, false);
        }
    }

    public void Deposit()
    {
        // Deposits only while the button is enabled, a room is known and at least one skin is
        // selected; otherwise the click does nothing.
        if (DepositButton.interactable && room != null && bet_items.Count > 0)
        {
            // When the cheat check flags the selection, it is discarded without contacting the
            // server and without touching the inventory.
            if (GlobalControl.Instance.CheckAllCheatedItems(bet_items))
            {
                bet_items.Clear();
                DepositButtonText.text = "Deposit";
            }
            else
            {
                if (socket.IsConnected)
                {

                    // The skins leave the local inventory before the emit. The error handler and a
                    // winning end_game are the places in this class that add items back.
                    bet_items.Sort(new ItemsComparer());
                    // The bet value is the raw sum of item values, in the same units the inventory
                    // filter compares against max_bet * 100.
                    JackpotBet all_bet = new JackpotBet(bet_items, new Player(nickname, SystemInfo.deviceUniqueIdentifier, current_avatar), (uint)bet_items.Sum(x => x.value));

                    if (bet_items.Count == 1)
                        GlobalControl.Instance.RemoveSkin(bet_items[0]);
                    else
                        GlobalControl.Instance.RemoveSkins(bet_items);

                    string bet = JsonUtility.ToJson(all_bet);
                    socket.Emit("join_game", new JSONObject(bet));

                    bet_items.Clear();
                    DepositButtonText.text = "Deposit";
                }
            }
        }
    }

    private void OnOpen(SocketIOEvent e)
    {
        // Logs in only once the socket reports a session id; the server then replies with a game
        // message carrying the current round.
        if (socket != null && socket.sid != null)
        {
            socket.Emit("login");
        }
    }

    private void OnMessage(SocketIOEvent e)
    {
        Message msg = JsonUtility.FromJson<Message>(e.data.ToString());

        if (msg.type == "game")
        {
            // The first game message swaps the loading spinner for the jackpot panel; later game
            // messages skip this.
            if (loading)
            {
                Jackpotpanel.SetActive(true);
                loading_image.SetActive(false);
                loading = false;
            }

            if (msg.current_game != null && !start_animation)
            {
                room = msg.current_game;
                timer = msg.timer;

                if (timer >= 0)
                {
                    SkinsText.text = "Timer: ~" + timer.ToString("0.00") + "s";
                }
                else
                {
                    SkinsText.text = "Timer: 30.00s";
                }

                // The countdown starts only once the round has at least one bet.
                if (room.players.Count > 0)
                {
                    start_timer = true;
                }

                PlayersText.text = "Bets: " + msg.current_game.players.Count;
                ChanceText.text = "0.00%";
                JackpotValueText.text = "$" + msg.current_game.value.ToString("0.00");

                // The pot view is rebuilt from scratch: old icons are cleared and every player's
                // items are re-rendered, sorted by ItemsComparer.
                RemoveObjects();

                List<Item> pot_items = new List<Item>();

                foreach (var pl in msg.current_game.players)
                {
                    pot_items.AddRange(pl.items);
                }

                pot_items.Sort(new ItemsComparer());
                RenderSkins(pot_items, false);

                // A game message that already names a winner, such as a login during a draw,
                // replays the spin and locks depositing.
                if (msg.current_game.winner != null && msg.current_game.winner.device_id != null)
                {
                    inputwinner.text = string.Empty;
                    panelavatars.transform.localPosition = new Vector2(1820f, 0f);
                    speed = 1600f;
                    CreateAvatars(msg.current_game);
                    start_animation = true;
                    audio_f.Play();

                    DepositButton.interactable = false;
                }


                if (msg.current_game.winner == null)
                {
                    DepositButton.interactable = true;
                }

            }
            else if (!start_animation)
            {
                // Without round data, an empty room keeps Deposit and InfoButtonClick working
                // against a valid object.
                room = new JackpotRoom();
            }

        }
        else if (msg.type == "update")
        {
            if (msg.current_game != null && !start_animation)
            {
                if (Conffetti.activeInHierarchy)
                {
                    Conffetti.SetActive(false);
                }

                // Depositing is re-enabled only while more than 3 seconds of the countdown remain.
                if (timer > 3f)
                {
                    DepositButton.interactable = true;
                }

                room = msg.current_game;
                PlayersText.text = "Bets: " + msg.current_game.players.Count;
                JackpotValueText.text = "$" + msg.current_game.value.ToString("0.00");
                // With your_bet 20 and a pot value of 80, this gives 25.00%; anything at or over
                // 100 is shown as 100.00%.
                double chance = your_bet / msg.current_game.value * 100;
                if (chance < 100)
                {
                    ChanceText.text = chance.ToString("0.00") + "%";
                }
                else
                {
                    ChanceText.text = "100.00%";
                }

                // An update is taken to add one bet, so only the items of the last players entry
                // are rendered, at the front of the pot list.
                List<Item> new_items = msg.current_game.players[msg.current_game.players.Count - 1].items;
                RenderSkins(new_items, true);

                panelcircle.SetActive(true);
                panelwinner.SetActive(false);
            }
        }
        else if (msg.type == "end_game")
        {
            if (msg.current_game != null && !start_animation)
            {
                room = msg.current_game;

                // Only the client whose device id matches the winner copies every player's items
                // into its own inventory and saves.
                if (msg.current_game.winner != null && msg.current_game.winner.device_id != null && msg.current_game.winner.device_id == SystemInfo.deviceUniqueIdentifier)
                {
                    foreach (var ply in msg.current_game.players)
                    {
                        foreach (var itm in ply.items)
                        {
                            GlobalControl.Instance.inventory.all_skins.Add(new Item(itm));
                        }
                    }

                    GlobalControl.Instance.SaveData();
                }

                start_timer = false;
                SkinsText.text = "Timer: 0.00s";
                LoadingBar.fillAmount = 1.0f;
                PlayersText.text = "Bets: " + msg.current_game.players.Count;
                JackpotValueText.text = "$" + msg.current_game.value.ToString("0.00");

                // Uses room, which was just set to this message's round, so the chance reflects
                // the final pot.
                double chance = your_bet / room.value * 100;
                if (chance < 100)
                {
                    ChanceText.text = chance.ToString("0.00") + "%";
                }
                else
                {
                    ChanceText.text = "100.00%";
                }
                audio_f.Play();
                inputwinner.text = string.Empty;
                // Resets the strip to its start position and speed before the spin begins, so each
                // draw scrolls the same distance.
                panelavatars.transform.localPosition = new Vector2(1820f, 0f);
                speed = 1600f;
                CreateAvatars(msg.current_game);
                start_animation = true;
            }
        }
        else if (msg.type == "timer_start")
        {
            timer = msg.timer;
            SkinsText.text = "Timer: ~" + timer.ToString("0.00") + "s";
            start_timer = true;
        }
        else if (msg.type == "pre_roll")
        {
            DepositButton.interactable = false;
        }
        else if (msg.type == "confirm")
        {
            GlobalControl.Instance.AddExp(10);
            GlobalControl.Instance.counter++;
            your_bet += msg.value;
            // Assumes room was set by an earlier game or update message; the chance is recomputed
            // with the newly confirmed stake.
            double chance = your_bet / room.value * 100;
            if (chance < 100)
            {
                ChanceText.text = chance.ToString("0.00") + "%";
            }
            else
            {
                ChanceText.text = "100.00%";
            }
        }
        else if (msg.type == "new_game")
        {
            Conffetti.SetActive(false);

            // During a spin, the reset waits: request makes SpinPanel re-login afterwards, and
            // only your_bet is cleared now.
            if (!start_animation)
            {
                RemoveObjects();

                room = new JackpotRoom();
                your_bet = 0;
                SkinsText.text = "Timer: 30.00s";
                PlayersText.text = "Bets: 0";
                ChanceText.text = "0.00%";
                JackpotValueText.text = "$0.00";
                LoadingBar.fillAmount = 0f;
                DepositButton.interactable = true;

                panelcircle.SetActive(true);
                panelwinner.SetActive(false);
            }
            else
            {
                request = true;
                your_bet = 0;
            }

            // Shows an interstitial once enough rounds have passed and one is ready. The threshold
            // is then re-rolled with Random.Range(9, 14), which gives 9 to 13, and the counter
            // restarts.
            if (GlobalControl.Instance.counter > GlobalControl.Instance.ad && AdsManager.instance.IsReadyInterstitial())
            {
                AdsManager.instance.ShowInterstitial();
                GlobalControl.Instance.ad = UnityEngine.Random.Range(9, 14);
                GlobalControl.Instance.counter = 0;
            }
        }
        else if (msg.type == "error")
        {
            // Skins the server hands back in an error message are returned to the local inventory
            // and saved.
            foreach (var sk in msg.items)
            {
                GlobalControl.Instance.inventory.all_skins.Add(new Item(sk));
            }

            GlobalControl.Instance.SaveData();
        }
    }

    /// <summary>
    /// Opens the picker with an empty selection and a fresh first page of inventory buttons.
    /// </summary>
    public void AddSkins()
    {
        bet_items.Clear();
        InventoryValueText.text = string.Empty;
        is_showing = true;
        RemoveItemsInventory();
        LoadInventory();
        InventoryPanel.SetActive(true);
        CountSkinsText.text = "0/10";
    }

    public void InventoryClick(Item item, bool add)
    {
        // The "plus" entry is the load-more button made by LoadInventory: it is removed and the
        // next page appended.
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
            else
            {
                if (bet_items.Contains(item))
                    bet_items.Remove(item);
            }

            // Values are shown divided by 100; selected items worth 250 and 1250 read "Deposit
            // ($15.00)".
            DepositButtonText.text = "Deposit ($" + (bet_items.Sum(x => x.value) / 100.0).ToString("0.00") + ")";
            InventoryValueText.text = "$" + (bet_items.Sum(x => x.value) / 100.0).ToString("0.00");

            CountSkinsText.text = bet_items.Count.ToString() + "/10";

        }
    }

    private void RenderSkins(List<Item> list, bool update)
    {
        foreach (var current_item in list)
        {

            GameObject new_btn = Instantiate(Image);
            new_btn.SetActive(true);
            Image btn = new_btn.GetComponent<Image>();
            btn.sprite = GlobalControl.Instance.skins_sprites[current_item.id];

            new_btn.transform.SetParent(Image.transform.parent, false);

            // update is true for live bets, which are moved to the first position so the newest
            // skins appear first.
            if (update)
                new_btn.transform.SetSiblingIndex(0);
        }
    }

    private void RemoveObjects()
    {
        for (int i = 0; i < ScrollView.transform.childCount; i++)
        {
            // The child named "Image" is the template that RenderSkins clones, so it is kept.
            if (ScrollView.transform.GetChild(i).gameObject.name != "Image")
                Destroy(ScrollView.transform.GetChild(i).gameObject);
        }
    }

    public void CloseInventory()
    {
        is_showing = false;

        bet_items.Clear();
        DepositButtonText.text = "Deposit";
        InventoryPanel.SetActive(false);
    }

    /// <summary>
    /// Hides the picker but keeps bet_items, unlike CloseInventory, so Deposit can still send the
    /// selection.
    /// </summary>
    public void SelectInventory()
    {
        is_showing = false;
        InventoryPanel.SetActive(false);
    }


    void RemoveItemsInventory()
    {
        loaded_skins = 0;
        // Starts at 1, so the first child of the list survives while every other button is
        // destroyed.
        for (int i = 1; i < InventoryScrollview.transform.childCount; i++)
        {
            Destroy(InventoryScrollview.transform.GetChild(i).gameObject);
        }
    }
    void LoadInventory()
    {
        // The list is rebuilt and re-sorted on each call; paging relies on loaded_skins and the
        // sort order staying stable between pages.
        List<Item> list = GlobalControl.Instance.inventory.all_skins.Where(x => x.value <= max_bet * 100).ToList();
        list.Sort(new ItemsComparer());
        int count = 0;

        // Page end example with 60 eligible skins: calls load items 0 to 24, 25 to 49, then 50 to
        // 59. The plus button is added after the first two pages only.
        if ((loaded_skins + count_load) > list.Count)
        {
            count = list.Count;
        }
        else
        {
            count = loaded_skins + count_load;
        }

        for (int i = loaded_skins; i < count; i++)
        {
            GameObject new_btn = Instantiate(InventoryBtn);
            new_btn.SetActive(true);

            JackpotInventoryButton Cur_btn = new_btn.GetComponent<JackpotInventoryButton>();
            Cur_btn.SetData(list[i]);

            new_btn.transform.SetParent(InventoryBtn.transform.parent, false);

            loaded_skins++;
        }

        // A trailing "plus" button is added only while eligible skins remain unloaded.
        if (loaded_skins < list.Count)
        {
            GameObject new_btn = Instantiate(InventoryBtn);
            new_btn.SetActive(true);

            JackpotInventoryButton Cur_btn = new_btn.GetComponent<JackpotInventoryButton>();
            Item plus = new Item("plus");
            new_btn.name = "plus";

            Cur_btn.SetData(plus);

            new_btn.transform.SetParent(InventoryBtn.transform.parent, false);
        }

    }

    public void BackButton()
    {
        Initiate.Fade("GamesSceneJP", Color.black, 1f);
    }

    public void InfoButtonClick()
    {
        list.Clear();

        // Index 0 is kept as the TextMore template before the per-player lines are rebuilt.
        for (int i = 1; i < MorePanelInfos.transform.childCount; i++)
        {
            Destroy(MorePanelInfos.transform.GetChild(i).gameObject);
        }

        if (room != null)
        {
            if (room.value > 0)
            {
                List<string> players = new List<string>();

                // Collects distinct device ids, so several bets from one device become one line.
                foreach (var pl in room.players)
                {
                    string device_id = pl.player.device_id;

                    if (!players.Contains(device_id))
                    {
                        players.Add(pl.player.device_id);
                    }
                }

                foreach (var player_id in players)
                {
                    double player_value = 0;

                    // Each player's share is the sum of their bets over the pot: bets of 30 and 20
                    // in a pot of 200 read 25.00%. The name comes from their first bet.
                    List<JackpotBet> specific_players = room.players.FindAll(x => x.player.device_id.Equals(player_id));

                    foreach (var pl in specific_players)
                    {
                        player_value += pl.value;
                    }



                    GameObject new_text = Instantiate(TextMore);
                    new_text.SetActive(true);

                    Text player_name_text = new_text.GetComponent<Text>();
                    player_name_text.text = specific_players[0].player.name + "(" + ((player_value / room.value) * 100).ToString("0.00") + "%)";

                    new_text.transform.SetParent(TextMore.transform.parent, false);

                }

            }
        }

        MorePanel.SetActive(true);
    }

    public void ExitMorePlayers()
    {
        MorePanel.SetActive(false);
    }
}

/*
 * Exercises the coinflip, jackpot, trade and chat modes by driving scenes through the Game
 * harness's text commands, and stands in for other devices with "peer" commands aimed at each
 * mode's local server address. Each test opens a profiled game in a using block so the harness is
 * disposed afterwards. It then seeds the inventory and alternates Run calls with assertions on
 * script fields, on the in-memory inventory and on the data read back through LoadNormalData.
 * Server events are read from the text Run returns: a test splits it into lines, picks the one
 * naming an event and parses its JSON payload into Message. Random outcomes, such as who wins, are
 * taken from that payload and each branch is asserted.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests
{
    /// <summary>
    /// Each prefix ends in a space so that a command name and its JSON payload can be appended
    /// directly. The resulting string is run as a message from another device to that server.
    /// </summary>
    const string Coinflip = "peer ws://127.0.0.1/coinflip ", Jackpot = "peer ws://127.0.0.1/jackpot ", Trade = "peer ws://127.0.0.1/trade ", Chat = "peer ws://127.0.0.1/chat ";

    /// <summary>
    /// Payloads are built with JsonUtility, the same serializer the tests use to parse the replies,
    /// so field names match on both sides.
    /// </summary>
    static string Json(object o)
    {
        return JsonUtility.ToJson(o);
    }

    /// <summary>
    /// Counts live scene objects of type T, which shows how many tiles or buttons a scene has
    /// spawned.
    /// </summary>
    static int Count<T>()
    {
        return Object.FindObjectsOfType(typeof(T)).Length;
    }

    [Fact]
    public void CoinflipCreateAndAnotherDeviceJoins()
    {
        // A remote device opens a game staking the Howl before the scene loads, so the list
        // already shows one game when the scene opens.
        using (var game = new Game().Profile())
        {
            Item awp = game.Skin("AWP | Asiimov"), ak = game.Skin("Fire Serpent"), howl = game.Skin("Howl (Field");
            game.Inv.all_skins.AddRange(new[] { awp, ak, game.Skin("Sand Dune"), game.Skin("Howl (Field") });
            game.Run(Coinflip + "create_game " + Json(new Bet(0, "bob", "ct", new System.Collections.Generic.List<Item> { howl }, howl.value)));
            game.Run("load CoinflipScene");
            var coinflip = game.Script<CoinflipScript>();
            Assert.True(coinflip.CreateButton.interactable);
            Assert.Equal("1", coinflip.InfoTexts[2].text);
            // The first attempt stakes a single skin, and the send is refused with the
            // minimum-deposit message. The next step closes that message, adds a second skin,
            // picks coin side 1 and sends again.
            game.Run("press CoinflipScript CreateGame", "press CoinflipInventoryButton:1 Button_Click", "press CoinflipScript InventoryGameSend");
            Assert.Equal("You need to deposit:\n min. $100", coinflip.MessageText.text);
            game.Run("press CoinflipScript CloseMessage", "press CoinflipInventoryButton:2 Button_Click", "press CoinflipScript CoinClick 1", "press CoinflipScript InventoryGameSend");
            Assert.True(coinflip.RoomPanel.activeSelf);
            Assert.Equal("You", coinflip.Player[0].text);
            // Two of the four seeded skins remain saved, so the two staked skins left the saved
            // inventory as soon as the room was created.
            Assert.Equal(2, game.Control.LoadNormalData().all_skins.Count);
            // A second game is created with the online toggle off. The list then counts three
            // games, and one saved skin is left.
            game.Run("press CoinflipScript CloseRoom", "toggle CoinflipScript OnlineToggle off", "press CoinflipScript CreateGame", "press CoinflipInventoryButton:0 Button_Click", "press CoinflipScript InventoryGameSend");
            Assert.Single(game.Control.LoadNormalData().all_skins);
            Assert.Equal("3", coinflip.InfoTexts[2].text);
            game.Run("press CoinflipScript CloseRoom");

            // The remote device joins the player's first room, which is game 2, and "wait 3" lets
            // the flip resolve. The end_game payload gives the room's total and its winner.
            game.Run("press CoinflipButton:2 Button_Click");
            string reply = game.Run(Coinflip + "join_game " + Json(new Bet(2, "bob", "ct", new System.Collections.Generic.List<Item> { howl }, howl.value)), "wait 3");
            Room room = JsonUtility.FromJson<Message>(reply.Split('\n').First(l => l.Contains("end_game")).Substring(8)).room;
            // The total equals AWP plus Fire Serpent plus Howl, which shows the player's room held
            // exactly those two skins.
            Assert.Equal(awp.value + ak.value + howl.value, room.value);
            // The player took side 1, which is "tt", against the remote "ct". A win therefore adds
            // all three staked skins to the one kept skin, giving 4 saved. A loss leaves the count
            // at 1.
            bool mine = room.winner == SystemInfo.deviceUniqueIdentifier;
            Assert.Equal(mine ? "tt" : "ct", room.winner_side);
            Assert.Equal(mine ? 4 : 1, game.Control.LoadNormalData().all_skins.Count);
            Assert.True(coinflip.RoomPanel.activeSelf);
            Assert.Equal(mine, coinflip.Conffeti.activeSelf);
            game.Run("press CoinflipScript CloseRoom", "press CoinflipScript RefreshButtonClick");
            Assert.False(coinflip.RoomPanel.activeSelf);
            // After a refresh the finished game 2 no longer has a button, while the remote game 1
            // and the player's second game 3 are still listed. The buttons are looked up by game
            // number as their object name.
            Assert.Null(GameObject.Find("2"));
            Assert.NotNull(GameObject.Find("1"));
            Assert.NotNull(GameObject.Find("3"));
        }
    }

    [Fact]
    public void CoinflipJoiningNeedsAMatchingStake()
    {
        using (var game = new Game().Profile())
        {
            Item awp = game.Skin("AWP | Asiimov"), ak = game.Skin("Fire Serpent"), tec = game.Skin("Tec-9 | Fuel");
            // The skins are copied with new Item so the inventory entries are separate objects
            // from the ones used in the remote bet.
            game.Inv.all_skins.AddRange(new[] { new Item(awp), new Item(ak), new Item(tec) });
            game.Run("load CoinflipScene", Coinflip + "create_game " + Json(new Bet(0, "bob", "tt", new System.Collections.Generic.List<Item> { awp }, awp.value)));
            var coinflip = game.Script<CoinflipScript>();
            // Joining game 1 with the Tec-9 does not match the creator's AWP stake. The send is
            // refused with a deposit message, the button keeps its "Join" label, and no skin is
            // removed.
            game.Run("press CoinflipButton:1 Button_Click", "press CoinflipInventoryButton:2 Button_Click", "press CoinflipScript InventoryGameSend");
            Assert.StartsWith("You need to deposit:\n $", coinflip.MessageText.text);
            Assert.Equal("Join", coinflip.sendButtonText.text);
            Assert.Equal(3, game.Inv.all_skins.Count);
            // Switching the selection to the AWP copy makes the stake match. The player takes the
            // second seat, and joining grants 10 experience.
            game.Run("press CoinflipInventoryButton:2 Button_Click", "press CoinflipInventoryButton:0 Button_Click", "press CoinflipScript InventoryGameSend");
            Assert.True(coinflip.RoomPanel.activeSelf);
            Assert.Equal("You", coinflip.Player[1].text);
            Assert.Equal(10, game.Inv.exp);

            game.Run(Coinflip + "create_game " + Json(new Bet(0, "bob", "tt", new System.Collections.Generic.List<Item> { ak }, ak.value)), "press CoinflipScript CloseRoom");
            // Another device joins game 2 after the player has picked a skin but before the player
            // sends. The later send is then refused and the inventory count stays as it was.
            game.Run("press CoinflipButton:1 Button_Click", "press CoinflipInventoryButton:0 Button_Click", Coinflip + "join_game " + Json(new Bet(2, "carol", "ct", new System.Collections.Generic.List<Item> { ak }, ak.value)));
            int owned = game.Inv.all_skins.Count;
            game.Run("press CoinflipScript InventoryGameSend");
            Assert.Equal("Someone joined early to the game that you wanted.", coinflip.MessageText.text);
            Assert.Equal(owned, game.Inv.all_skins.Count);
        }
    }

    [Fact]
    public void CoinflipRefusesCheatedItemsAndReturnsItemsOnError()
    {
        using (var game = new Game().Profile())
        {
            Item awp = game.Skin("AWP | Asiimov");
            // The copy keeps the AWP's name but carries a value that differs from the catalog
            // entry, which is what gets it flagged as cheated.
            var cheated = new Item(awp) { value = 99999 };
            game.Inv.all_skins.AddRange(new[] { cheated, new Item(awp) });
            game.Run("load CoinflipScene", "press CoinflipScript CreateGame", "press CoinflipInventoryButton:0 Button_Click", "press CoinflipScript InventoryGameSend");
            var coinflip = game.Script<CoinflipScript>();
            Assert.Equal("We found that you have cheated items!", coinflip.MessageText.text);
            // After the refusal only the genuine AWP remains, so the flagged copy is removed
            // rather than handed back.
            Assert.Equal(new[] { awp.value }, game.Inv.all_skins.Select(x => x.value));
            // While the player's inventory is still open, a remote game 1 is created and then
            // joined by a third device, so it has already ended.
            game.Run("press CoinflipScript CloseMessage", Coinflip + "create_game " + Json(new Bet(0, "bob", "tt", new System.Collections.Generic.List<Item> { awp }, awp.value)),
                Coinflip + "join_game " + Json(new Bet(1, "carol", "ct", new System.Collections.Generic.List<Item> { awp }, awp.value)));
            Assert.Equal("You need to deposit:\n min. $100", coinflip.deposit_text.text);
            game.Run("press CoinflipScript CloseInventory");
            Assert.False(coinflip.InventoryPanel.activeSelf);
            // The join is emitted straight through the socket component with a snapshot of the
            // inventory. Clearing the inventory afterwards mimics the stake having been taken. The
            // server's error for the ended game must then return the AWP, and the saved inventory
            // must hold it exactly once.
            var socket = GameObject.Find("SocketIO").GetComponent<SocketIO.SocketIOComponent>();
            socket.Emit("join_game", new JSONObject(Json(new Bet(1, SystemInfo.deviceUniqueIdentifier, "ct", game.Inv.all_skins.ToList(), awp.value))));
            game.Inv.all_skins.Clear();
            game.Run("wait 0.1");
            Assert.Equal("This game has already ended.", coinflip.MessageText.text);
            Assert.Equal(awp.value, Assert.Single(game.Control.LoadNormalData().all_skins).value);
        }
    }

    [Fact]
    public void JackpotRoundWithAnotherDevice()
    {
        // Both skins are deposited. The saved inventory empties at once, and as the only bettor
        // the player's chance is 100.00%.
        using (var game = new Game(2).Profile())
        {
            Item awp = game.Skin("AWP | Asiimov"), ak = game.Skin("Fire Serpent"), tec = game.Skin("Tec-9 | Fuel");
            game.Inv.all_skins.AddRange(new[] { awp, ak });
            game.Run("load JackpotScene", "press JackpotScript AddSkins", "press JackpotInventoryButton:0 Button_Click", "press JackpotInventoryButton:1 Button_Click", "press JackpotScript SelectInventory", "press JackpotScript Deposit");
            var jackpot = game.Script<JackpotScript>();
            Assert.Empty(game.Control.LoadNormalData().all_skins);
            Assert.Equal("100.00%", jackpot.ChanceText.text);
            // A second bettor's join starts the round timer. InfoButtonClick lists every bettor
            // with their share.
            string joined = game.Run(Jackpot + "join_game " + Json(new JackpotBet(new System.Collections.Generic.List<Item> { tec }, new Player("Bob", "bob", "07"), tec.value)), "wait 1", "press JackpotScript InfoButtonClick");
            Assert.Contains("timer_start", joined);
            // Values are in cents, so each is divided by 100. For example, with AWP 8000, Fire
            // Serpent 2000 and Tec-9 10000, the total is 200.00 and the player's share is 100.00 /
            // 200.00 * 100, which prints as "50.00%".
            double total = (awp.value + ak.value + tec.value) / 100.0;
            Assert.Equal(((awp.value + ak.value) / 100.0 / total * 100).ToString("0.00") + "%", jackpot.ChanceText.text);
            Assert.Equal(new[] { "Alice(" + ((awp.value + ak.value) / 100.0 / total * 100).ToString("0.00") + "%)", "Bob(" + (tec.value / 100.0 / total * 100).ToString("0.00") + "%)" },
                Object.FindObjectsOfType(typeof(Text)).Cast<Text>().Where(t => t.name == "TextMore(Clone)").Select(t => t.text));
            // Waiting 30 seconds passes the countdown, so the log holds pre_roll and the end_game
            // payload with the winner.
            string end = game.Run("press JackpotScript ExitMorePlayers", "wait 30");
            Assert.Contains("pre_roll", end);
            JackpotRoom room = JsonUtility.FromJson<Message>(end.Split('\n').First(l => l.Contains("end_game")).Substring(8)).current_game;
            // The winner name appears only once the spin has played for 6 seconds. A player win
            // brings all three skins into the saved inventory, and a loss leaves it empty.
            game.Run("wait 6");
            Assert.Equal("✪ " + room.winner.name + " ✪", jackpot.inputwinner.text);
            Assert.Equal(room.winner.name == "Alice" ? 3 : 0, game.Control.LoadNormalData().all_skins.Count);
            // After 5 more seconds a new_game event resets the bet count and the player's chance
            // to zero.
            Assert.Contains("new_game", game.Run("wait 5"));
            Assert.Equal("Bets: 0", jackpot.PlayersText.text);
            Assert.Equal("0.00%", jackpot.ChanceText.text);
        }
    }

    [Fact]
    public void JackpotMessagesDuringTheSpinKeepItsWinnerAndClearTheStake()
    {
        using (var game = new Game(2).Profile())
        {
            Item tec = game.Skin("Tec-9 | Fuel"), dune = game.Skin("Sand Dune");
            game.Inv.all_skins.AddRange(new[] { game.Skin("AWP | Asiimov"), game.Skin("Fire Serpent"), dune });
            game.Run("load JackpotScene", "press JackpotScript AddSkins", "press JackpotInventoryButton:0 Button_Click", "press JackpotInventoryButton:1 Button_Click", "press JackpotScript SelectInventory", "press JackpotScript Deposit");
            var jackpot = game.Script<JackpotScript>();
            string bob = Jackpot + "join_game " + Json(new JackpotBet(new System.Collections.Generic.List<Item> { tec }, new Player("Bob", "bob", "07"), tec.value));
            string end = game.Run(bob, "wait 30");
            JackpotRoom room = JsonUtility.FromJson<Message>(end.Split('\n').First(l => l.Contains("end_game")).Substring(8)).current_game;
            // A reconnect's login during the spin, and a server that opens the next round before the spin ends.
            GameObject.Find("SocketIO").GetComponent<SocketIO.SocketIOComponent>().Emit("login");
            typeof(GameServer).GetField("next_round", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(GameServer.Get("ws://127.0.0.1/jackpot"), 1f);
            game.Run("wait 6");
            // The winner shown must still be the one from the end_game payload, despite those two
            // events.
            Assert.Equal("✪ " + room.winner.name + " ✪", jackpot.inputwinner.text);
            // The remote device joins the new round with the Tec-9 and the player deposits the
            // skin on the last inventory tile.
            game.Run(bob, "press JackpotScript AddSkins", "press JackpotInventoryButton:" + (game.Inv.all_skins.Count - 1) + " Button_Click", "press JackpotScript SelectInventory", "press JackpotScript Deposit", "wait 0.1");
            // The chance must count only this round's stakes. For example, Sand Dune 100 and Tec-9
            // 300 gives 100 / 400 * 100, shown as "25.00%". A stake kept over from the previous
            // round would lower it.
            Assert.Equal((dune.value / (double)(dune.value + tec.value) * 100).ToString("0.00") + "%", jackpot.ChanceText.text);
        }
    }

    [Fact]
    public void JackpotLimitsTheStake()
    {
        using (var game = new Game().Profile())
        {
            // With max set to 500, the twelfth skin gets no inventory tile, so the scene shows 11.
            game.Control.max = 500;
            game.Inv.all_skins.AddRange(Enumerable.Range(0, 11).Select(i => game.Skin("Tec-9 | Fuel")));
            game.Inv.all_skins.Add(game.Skin("Diamondback"));
            game.Run("load JackpotScene", "press JackpotScript AddSkins");
            var jackpot = game.Script<JackpotScript>();
            Assert.Equal(11, Count<JackpotInventoryButton>());
            // All 11 tiles are clicked, but the selection stops at 10 and the counter reads 10/10.
            for (int i = 0; i < 11; i++) game.Run("press JackpotInventoryButton:" + i + " Button_Click");
            Assert.Equal(10, jackpot.bet_items.Count);
            Assert.Equal("10/10", jackpot.CountSkinsText.text);
            game.Run("press JackpotScript Deposit", "wait 0.1");
            // After depositing, the unselected Tec-9 and the skin without a tile are what remain.
            Assert.Equal(2, game.Inv.all_skins.Count);
            Assert.Equal("Bets: 1", jackpot.PlayersText.text);
        }
    }

    [Fact]
    public void TradeSwapsSkinsWhenBothSidesConfirm()
    {
        using (var game = new Game().Profile())
        {
            Item awp = game.Skin("AWP | Asiimov"), howl = game.Skin("Howl (Field");
            game.Inv.all_skins.AddRange(new[] { awp, game.Skin("Sand Dune") });
            // Two remote trades are created, the second with a non-empty last field. The list
            // shows them newest first.
            game.Run(Trade + "create_trade " + Json(new Trade("Bobs room", "bob", 5, "")), Trade + "create_trade " + Json(new Trade("For Carol", "dave", 5, "Carol")));
            game.Run("load TradeScene");
            var trade = game.Script<TradeScript>();
            Assert.Equal(new[] { "For Carol", "Bobs room" }, Object.FindObjectsOfType(typeof(TradeButton)).Cast<TradeButton>().Select(b => b.TradeRoomName.text));
            // The player creates a third trade. The accept button stays disabled while there is no
            // partner and no skins.
            game.Run("press TradeScript CreateTradeButton", "type TradeScript InputField Swap", "type TradeScript InputFieldName Bob", "press TradeScript NewTradeButton");
            Assert.True(trade.RoomPanel.activeSelf);
            Assert.Equal("Your skins", trade.CreatorText.text);
            Assert.False(trade.AcceptButton.GetComponent<Button>().interactable);
            // Once a partner joins trade 3 and the player offers the AWP, accept is enabled and
            // the creator side shows the AWP's value in dollars.
            game.Run(Trade + "join_trade {\"id\":3,\"device_id\":\"bob\"}", "press TradeScript AddItemsToTrade", "press TradeInventoryButton:0 Button_Click", "press TradeScript SelectSkinsButton");
            Assert.True(trade.AcceptButton.GetComponent<Button>().interactable);
            Assert.Equal("$" + (awp.value / 100.0).ToString("0.00"), trade.CreatorAllSkinsValue.text);
            game.Run(Trade + "send_skins " + Json(new TradeSkins(3, "bob", new System.Collections.Generic.List<Item> { howl })), "press TradeScript AcceptTradeButton", Trade + "accept_trade " + Json(new TradeAccept(3, "bob")));
            Assert.True(trade.AcceptPanel.activeSelf);
            // Both sides accept once, the accept panel opens, and the player's second accept shows
            // their tick. The inventory does not change until the partner's second accept.
            game.Run("press TradeScript AcceptTrade2Button");
            Assert.True(trade.TickYou.activeSelf);
            Assert.Equal(2, game.Inv.all_skins.Count);
            // After the partner's second accept the trade ends. The saved inventory has the Howl
            // in place of the AWP, and the count stays at two.
            game.Run(Trade + "accept_trade2 " + Json(new TradeAccept(3, "bob")));
            Assert.True(trade.EndPanel.activeSelf);
            var saved = game.Control.LoadNormalData().all_skins;
            Assert.Equal(2, saved.Count);
            Assert.Contains(saved, x => x.name == howl.name);
            Assert.DoesNotContain(saved, x => x.name == awp.name);
        }
    }

    [Fact]
    public void TradeClosesWhenEitherSideLeavesAndShowsErrors()
    {
        using (var game = new Game().Profile())
        {
            // Joining someone else's trade labels the partner's column "Trader skins", not the
            // creator's "Your skins".
            game.Run("load TradeScene", Trade + "create_trade " + Json(new Trade("Bobs room", "bob", 5, "")), "press TradeButton Button_Click");
            var trade = game.Script<TradeScript>();
            Assert.True(trade.RoomPanel.activeSelf);
            Assert.Equal("Trader skins", trade.CreatorText.text);
            // A close_trade for the joined room hides the room and shows the "left" message. Back
            // then leads to ToolsScene.
            game.Run(Trade + "close_trade {\"id\":1}");
            Assert.Equal("Someone left trade...", trade.MessageText.text);
            Assert.False(trade.RoomPanel.activeSelf);
            game.Run("press TradeScript CloseMessage", "press TradeScript BackButton");
            Assert.Equal("ToolsScene", GamePlayer.scene);

            // Escape inside the player's own trade asks for confirmation. ExitTrade then sends
            // close_trade and hides the room.
            game.Run("load TradeScene", "press TradeScript CreateTradeButton", "press TradeScript NewTradeButton", "key escape");
            trade = game.Script<TradeScript>();
            Assert.True(trade.ExitPanel.activeSelf);
            string closed = game.Run("press TradeScript ExitTrade");
            Assert.Contains("close_trade", closed);
            Assert.False(trade.RoomPanel.activeSelf);
            // Joining an id the server does not know produces the "does not exist" message once
            // its reply has arrived.
            trade.ButtonClicked(new TradeRoom { id = 42 });
            game.Run("wait 0.1");
            Assert.True(trade.MessagePanel.activeSelf);
            Assert.Equal("This trade does not exist.", trade.MessageText.text);
        }
    }

    [Fact]
    public void ChatMessagesIdlePrizesAndAdminSkins()
    {
        using (var game = new Game().Profile())
        {
            game.Run("load ChatScene");
            var chat = game.Script<ChatScript>();
            Assert.True(chat.ChatPanel.activeSelf);
            // Chat lines are Text objects named "Message". Element 0 is the welcome line.
            Text[] Lines() { return Object.FindObjectsOfType(typeof(Text)).Cast<Text>().Where(t => t.name == "Message").ToArray(); }
            Assert.StartsWith("Welcome to the idle room", Lines()[0].text);
            // Two quick sends produce exactly one new_msg event, so Single would throw on a
            // second. The payload carries the text, the nickname with its rank, the type "normal"
            // and an hour:minute time.
            string sent = game.Run(Chat + "login", "type ChatScript inputfieldchat hello", "press ChatScript SendButton", "type ChatScript inputfieldchat again", "press ChatScript SendButton");
            ChatMessage seen = JsonUtility.FromJson<Message>(sent.Split('\n').Single(l => l.Contains("new_msg")).Substring(8)).chatmessage;
            Assert.Equal(new[] { "hello", "Alice [SILVER I]", "normal" }, new[] { seen.message, seen.nickname, seen.type });
            Assert.Matches(@"^\d+:\d+$", seen.date);
            // After 5 seconds, Send posts the text still in the field. A remote message follows,
            // giving the lines hello, again, hi.
            game.Run("wait 5", "press ChatScript SendButton", Chat + "message " + Json(new ChatMessage("Bob", "07", "hi", "bob")));
            Assert.Equal(new[] { "hello", "again", "hi" }, Lines().Skip(1).Select(t => t.text));

            // The admin grant gives nothing when the name entered is not the player's nickname.
            game.Run("type ChatScript inputadmin Bob", "type ChatScript countadmin 2", "press ChatScript AdminButton");
            Assert.Empty(game.Inv.all_skins);
            // With the player's own nickname and a count of 3, three skins are saved, the name is
            // sent in the message's msg field, and a confirmation line is added to the chat.
            string admin = game.Run("type ChatScript inputadmin Alice", "type ChatScript countadmin 3", "press ChatScript AdminButton");
            Assert.Equal(3, game.Control.LoadNormalData().all_skins.Count);
            Assert.Contains("\"msg\":\"Alice\"", admin);
            Assert.Equal("Sent you 3 skins :)", Lines().Last().text);

            // After 31 seconds in the chat the idle prize adds a fourth skin and announces its
            // name as the last line.
            game.Run("wait 31");
            Assert.Equal(4, game.Control.LoadNormalData().all_skins.Count);
            Assert.Equal("Alice got " + game.Inv.all_skins[3].name, Lines().Last().text);
        }
    }
}

// Stand-in for the game's online server, in process: one server per socket url (its kind, coinflip,
// jackpot, trade or chat, is named in the url), kept across scene loads. It keeps the rooms and
// answers what the scripts send, with values computed from the requests. The jackpot round runs
// on the player's clock (Engine.on_frame).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GameServer
{
    static Dictionary<string, GameServer> servers = new Dictionary<string, GameServer>();
    /// <summary>Size of the game's catalogue, for the idle prize index; set by the player.</summary>
    public static int catalogue_size = 1;

    string kind;
    List<Func<string, bool>> clients = new List<Func<string, bool>>();
    List<JObject> rooms = new List<JObject>();
    int next_id;
    JObject jackpot;
    float timer = -1, next_round = -1;
    Dictionary<int, HashSet<string>> ticks = new Dictionary<int, HashSet<string>>();

    public static GameServer Get(string url)
    {
        GameServer server;
        if (!servers.TryGetValue(url, out server))
        {
            server = servers[url] = new GameServer();
            server.kind = new[] { "coinflip", "jackpot", "trade", "chat" }.FirstOrDefault(url.Contains) ?? "chat";
            server.jackpot = NewRound();
            Engine.on_frame += server.Tick;
        }
        return server;
    }

    public static void Reset()
    {
        foreach (GameServer server in servers.Values) Engine.on_frame -= server.Tick;
        servers.Clear();
    }

    public void Join(Func<string, bool> client) { clients.Add(client); }

    static void Send(Func<string, bool> to, object msg) { to(JsonConvert.SerializeObject(msg)); }

    void Broadcast(object msg)
    {
        string json = JsonConvert.SerializeObject(msg);
        clients.RemoveAll(c => !c(json));
    }

    static int Rand(int max) { return UnityEngine.Random.Range(0, max); }

    public void Receive(Func<string, bool> sender, string ev, string json)
    {
        if (!clients.Contains(sender)) clients.Add(sender);
        JObject data = null;
        try { data = json == null ? null : JToken.Parse(json) as JObject; } catch (JsonException) { }
        if (ev == "login")
        {
            if (kind == "coinflip") Send(sender, new { type = "games", games = rooms });
            else if (kind == "jackpot") Send(sender, new { type = "game", current_game = jackpot, timer = timer >= 0 ? (int)Math.Ceiling(timer) : 30 });
            else if (kind == "trade") Send(sender, new { type = "trades", trades = rooms });
            else Send(sender, new { type = "login" });
        }
        else if (data == null) Send(sender, new { type = "error", msg = "Bad request." });
        else if (kind == "coinflip") Coinflip(sender, ev, data);
        else if (kind == "jackpot") Jackpot(sender, ev, data);
        else if (kind == "trade") Trade(sender, ev, data);
        else Chat(ev, data);
    }

    JObject Room(JObject data) { return rooms.FirstOrDefault(r => (int)r["id"] == (int?)data["id"]); }

    void Coinflip(Func<string, bool> sender, string ev, JObject bet)
    {
        if (ev == "create_game" || ev == "create_game_offline")
        {
            var room = new JObject
            {
                ["id"] = ++next_id, ["creator"] = bet["device_id"], ["creator_bet"] = bet["bet"], ["creator_items"] = bet["items"],
                ["opponent"] = "", ["opponent_bet"] = "", ["opponent_items"] = new JArray(), ["winner"] = "", ["winner_side"] = "", ["value"] = bet["value"]
            };
            rooms.Add(room);
            Broadcast(new { type = "new_game", room });
            Send(sender, new { type = "confirm", id = next_id });
        }
        else if (ev == "join_game")
        {
            JObject room = Room(bet);
            if (room == null || (string)room["winner"] != "")
            {
                Send(sender, new { type = "error", msg = "This game has already ended.", items = bet["items"] });
                return;
            }
            room["opponent"] = bet["device_id"];
            room["opponent_bet"] = bet["bet"];
            room["opponent_items"] = bet["items"];
            room["value"] = (uint)room["value"] + (uint)bet["value"];
            string side = Rand(2) == 0 ? "ct" : "tt";
            room["winner_side"] = side;
            room["winner"] = (string)room["creator_bet"] == side ? room["creator"] : room["opponent"];
            Broadcast(new { type = "end_game", room });
            Send(sender, new { type = "confirm", id = (int)room["id"] });
        }
        else Send(sender, new { type = "error", msg = "Bad request.", items = new JArray() });
    }

    static JObject NewRound()
    {
        return new JObject { ["players"] = new JArray(), ["value"] = 0.0, ["winner"] = null };
    }

    /// <summary>Jackpot values are kept in dollars; bets arrive in cents.</summary>
    void Jackpot(Func<string, bool> sender, string ev, JObject bet)
    {
        if (ev != "join_game" || next_round >= 0)
        {
            Send(sender, new { type = "error", msg = "The round is closed.", items = bet["items"] ?? new JArray() });
            return;
        }
        double value = (double)bet["value"] / 100;
        bet["value"] = value;
        var players = (JArray)jackpot["players"];
        players.Add(bet);
        jackpot["value"] = (double)jackpot["value"] + value;
        Broadcast(new { type = "update", current_game = jackpot });
        Send(sender, new { type = "confirm", value });
        if (timer < 0 && players.Select(p => (string)p["player"]["device_id"]).Distinct().Count() > 1)
        {
            timer = 30;
            Broadcast(new { type = "timer_start", timer = 30 });
        }
    }

    void Tick(float dt)
    {
        if (timer >= 0 && (timer -= dt) < 0)
        {
            Broadcast(new { type = "pre_roll" });
            double ticket = UnityEngine.Random.Range(0, 1000000) / 1000000.0 * (double)jackpot["value"];
            JToken winner = null;
            foreach (JToken bet in jackpot["players"])
            {
                winner = bet["player"];
                if ((ticket -= (double)bet["value"]) < 0) break;
            }
            jackpot["winner"] = winner;
            Broadcast(new { type = "end_game", current_game = jackpot });
            next_round = 10;
        }
        if (next_round >= 0 && (next_round -= dt) < 0)
        {
            jackpot = NewRound();
            Broadcast(new { type = "new_game" });
        }
    }

    void Trade(Func<string, bool> sender, string ev, JObject data)
    {
        if (ev == "create_trade")
        {
            var room = new JObject
            {
                ["id"] = ++next_id, ["name"] = data["name"], ["creator"] = data["creator"], ["opponent"] = "", ["value"] = data["value"],
                ["specific_user"] = data["specific_user"] ?? (JToken)"", ["creator_items"] = new JArray(), ["opponent_items"] = new JArray(),
                ["creator_accept"] = false, ["opponent_accept"] = false
            };
            rooms.Add(room);
            ticks[next_id] = new HashSet<string>();
            Broadcast(new { type = "new_trade", traderoom = room });
            return;
        }
        JObject traderoom = Room(data);
        string device = (string)data["device_id"];
        string side = traderoom == null ? null : (string)traderoom["creator"] == device ? "creator" : (string)traderoom["opponent"] == device ? "opponent" : null;
        if (traderoom != null && ev == "close_trade")
        {
            rooms.Remove(traderoom);
            Broadcast(new { type = "close_trade", traderoom });
        }
        else if (traderoom != null && ev == "join_trade" && side == null && (string)traderoom["opponent"] == "")
        {
            traderoom["opponent"] = device;
            Broadcast(new { type = "update_trade", traderoom });
        }
        else if (side != null && (string)traderoom["opponent"] != "" && ev == "send_skins")
        {
            traderoom[side + "_items"] = data["items"];
            traderoom["creator_accept"] = traderoom["opponent_accept"] = false;
            Broadcast(new { type = "update_trade", traderoom });
        }
        else if (side != null && (string)traderoom["opponent"] != "" && ev == "accept_trade")
        {
            traderoom[side + "_accept"] = true;
            Broadcast(new { type = "update_trade", traderoom });
            if ((bool)traderoom["creator_accept"] && (bool)traderoom["opponent_accept"])
                Broadcast(new { type = "pre-end_trade", traderoom });
        }
        else if (side != null && ev == "accept_trade2" && (bool)traderoom["creator_accept"] && (bool)traderoom["opponent_accept"])
        {
            ticks[(int)traderoom["id"]].Add(side);
            Broadcast(new { type = side + "_tick", traderoom });
            if (ticks[(int)traderoom["id"]].Count < 2) return;
            rooms.Remove(traderoom);
            Broadcast(new { type = "end_trade", traderoom });
        }
        else if (side != null && ev == "unaccept_trade2")
        {
            ticks[(int)traderoom["id"]].Clear();
            traderoom["creator_accept"] = traderoom["opponent_accept"] = false;
            Broadcast(new { type = "update_trade", traderoom });
        }
        else Send(sender, new { type = "error", msg = traderoom == null ? "This trade does not exist." : "You can't do that in this trade." });
    }

    void Chat(string ev, JObject data)
    {
        string date = DateTime.Now.Hour + ":" + DateTime.Now.Minute;
        if (ev == "message")
        {
            data["date"] = date;
            data["type"] = "normal";
            Broadcast(new { type = "new_msg", chatmessage = data });
        }
        else if (ev == "idle")
        {
            var chatmessage = new JObject
            {
                ["nickname"] = "[IDLE]", ["avatar"] = "41", ["message"] = data["name"] + " got ", ["device_id"] = data["device_id"],
                ["type"] = "mod", ["date"] = date, ["random"] = Rand(catalogue_size)
            };
            Broadcast(new { type = "idle", chatmessage });
        }
        else if (ev == "skins") Broadcast(new { type = "skins", msg = data["name"], items = data["items"] });
    }
}

using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Wrapper so a bare item list can pass through JsonUtility, which needs an object at the root.
/// </summary>
[Serializable]
public class Items
{
    public List<Item> items;
}

[Serializable]
public class Room
{
    public int id;
    public string creator;
    public string opponent;
    public string creator_bet;
    public string opponent_bet;
    public List<Item> creator_items;
    public List<Item> opponent_items;
    public string winner;
    public string winner_side;
    /// <summary>
    /// Unsigned, so a negative value in the JSON cannot be held here.
    /// </summary>
    public uint value;
}

[Serializable]
public class TradeAccept
{
    public int id;
    public string device_id;

    public TradeAccept(int id, string device_id)
    {
        this.id = id;
        this.device_id = device_id;
    }
}

/// <summary>
/// A named skin list sent to the server.
/// </summary>
[Serializable]
public class SkinsMessage
{
    public string name;
    public List<Item> items;

    public SkinsMessage(string name, List<Item> items)
    {
        this.name = name;
        this.items = items;
    }
}

/// <summary>
/// One class covers every server message kind; type tells which fields are filled, and the rest
/// stay default.
/// </summary>
[Serializable]
public class Message
{
    public string type;
    public List<Room> games;
    public Room room;
    public int id;
    public List<Item> items;
    public string msg;
    public JackpotRoom current_game;
    public int timer;
    /// <summary>
    /// Double here, while Room.value is uint.
    /// </summary>
    public double value;
    public List<TradeRoom> trades;
    public TradeRoom traderoom;
    public ChatMessage chatmessage;
    public List<TopPlayer> top_players;
}

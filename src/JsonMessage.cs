/*
 * Plain serializable data shapes for JSON exchanged with the game server, covering coinflip rooms,
 * jackpot, trades, chat and inventory. Message is the incoming envelope: a type string alongside
 * optional fields, and only some of them are filled for a given message. The classes with
 * constructors are outgoing requests. They mostly identify the sender by device_id and the target
 * room or trade by id. The fields are public so a field-based JSON serializer can read and write
 * them by name.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

[Serializable]
public class Items
{
    /// <summary>
    /// Wraps the list in an object so the item list can travel as a named JSON field.
    /// </summary>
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
    /// The value is unsigned, so it can never be negative.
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
    /// This is a double, unlike the uint values on rooms and trades, so it can carry fractional
    /// amounts such as jackpot dollars.
    /// </summary>
    public double value;
    public List<TradeRoom> trades;
    public TradeRoom traderoom;
    public ChatMessage chatmessage;
    public List<TopPlayer> top_players;
}

/// <summary>
/// A coinflip stake: bet is the side, "ct" or "tt"; value is the items' sum in cents.
/// </summary>
[Serializable]
public class Bet
{
    public int id;
    public string device_id;
    public string bet;
    public List<Item> items;
    public uint value;

    public Bet(int id, string device_id, string bet, List<Item> items, uint value)
    {
        this.id = id;
        this.device_id = device_id;
        this.bet = bet;
        this.items = items;
        this.value = value;
    }
}

[Serializable]
public class Player
{
    public string name;
    public string device_id;
    public string avatar_id;

    public Player(string name, string device_id, string avatar_id)
    {
        this.name = name;
        this.device_id = device_id;
        this.avatar_id = avatar_id;
    }
}

/// <summary>
/// The server keeps jackpot values in dollars.
/// </summary>
[Serializable]
public class JackpotRoom
{
    /// <summary>
    /// The list starts empty rather than null, so a JackpotRoom built in code can be iterated
    /// before any bet is added.
    /// </summary>
    public List<JackpotBet> players = new List<JackpotBet>();
    public double value;
    public Player winner;
}

[Serializable]
public class JackpotBet
{
    public List<Item> items;
    public Player player;
    public double value;

    public JackpotBet(List<Item> items, Player player, double value)
    {
        this.items = items;
        this.player = player;
        this.value = value;
    }
}

[Serializable]
public class TradeRoom
{
    public int id;
    public string name;
    public string creator;
    public string opponent;
    public uint value;
    public string specific_user;
    public List<Item> creator_items;
    public List<Item> opponent_items;
    public bool creator_accept;
    public bool opponent_accept;
}

[Serializable]
public class Trade
{
    public int id;
    public string device_id;
    public string name;
    public string creator;
    public uint value;
    public string specific_user;

    /// <summary>
    /// Use this constructor to refer to an existing trade by id. Name, creator, value and
    /// specific_user stay null or 0.
    /// </summary>
    public Trade(int id, string device_id)
    {
        this.id = id;
        this.device_id = device_id;
    }

    /// <summary>
    /// Use this constructor to describe a new trade. Id stays 0 and device_id stays null.
    /// </summary>
    public Trade(string name, string creator, uint value, string specific_user)
    {
        this.name = name;
        this.creator = creator;
        this.value = value;
        this.specific_user = specific_user;
    }
}

[Serializable]
public class TradeSkins
{
    public int id;
    public string device_id;
    public List<Item> items;

    public TradeSkins(int id, string device_id, List<Item> items)
    {
        this.id = id;
        this.device_id = device_id;
        this.items = items;
    }
}

[Serializable]
public class ChatMessage
{
    public string nickname;
    public string avatar;
    public string message;
    public string device_id;
    public string type;
    public string date;
    public int random;

    /// <summary>
    /// Type, date and random are not set here, so an outgoing message leaves them null or 0.
    /// </summary>
    public ChatMessage(string nickname, string avatar, string message, string device_id)
    {
        this.nickname = nickname;
        this.avatar = avatar;
        this.message = message;
        this.device_id = device_id;
    }
}

[Serializable]
public class TopPlayer
{
}

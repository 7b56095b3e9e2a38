using System;
using System.Collections.Generic;

/// <summary>
/// The player's saved progress: owned skins, profile, level and the balances of each game.
/// </summary>
[Serializable]
public class Inventory
{
    public List<Item> all_skins = new List<Item>();
    public string nick = string.Empty;
    public string avatar = "01";
    public int level;
    public int exp;
    public bool rate;
    public bool unlock1;
    public bool unlock2;
    public bool unlock3;
    public int spins;
    public double cost_spins;
    public int scratch;
    /// <summary>
    /// The shop's coins, stored as hundredths times pi.
    /// </summary>
    public double flappy_time;
}

using System;
using System.Collections.Generic;

/// <summary>
/// A catalogue: every skin, and the same skins by quality for the case draws.
/// </summary>
[Serializable]
public class Skins : ICloneable
{
    public List<Item> all_skins = new List<Item>();
    public List<Item> grey_skins = new List<Item>();
    public List<Item> lightblue_skins = new List<Item>();
    public List<Item> blue_skins = new List<Item>();
    public List<Item> pink_skins = new List<Item>();
    public List<Item> purple_skins = new List<Item>();
    public List<Item> red_skins = new List<Item>();
    public List<Item> gold_skins = new List<Item>();
    public List<Item> knife_skins = new List<Item>();
    public List<Item> mystic_skins = new List<Item>();

    public object Clone()
    {
        return MemberwiseClone();
    }
}

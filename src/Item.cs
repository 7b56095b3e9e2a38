using System;

/// <summary>
/// One skin. id indexes GlobalControl.skins_sprites; value is in cents. The name alone marks the
/// "plus", "gaben" and "freeas..." tiles.
/// </summary>
[Serializable]
public class Item
{
    public int id;
    public string name;
    public string name_color;
    public string quality_color;
    public uint value;

    public Item(string name)
    {
        this.name = name;
    }

    public Item(Item item)
    {
        id = item.id;
        name = item.name;
        name_color = item.name_color;
        quality_color = item.quality_color;
        value = item.value;
    }
}

using System.Collections.Generic;

/// <summary>
/// Most valuable first.
/// </summary>
public class ItemsComparer : IComparer<Item>
{
    public int Compare(Item x, Item y)
    {
        return y.value.CompareTo(x.value);
    }
}

/// <summary>
/// Newest first, as new rooms are put on top.
/// </summary>
public class RoomComparer : IComparer<Room>
{
    public int Compare(Room x, Room y)
    {
        return y.id.CompareTo(x.id);
    }
}

public class TradeRoomComparer : IComparer<TradeRoom>
{
    public int Compare(TradeRoom x, TradeRoom y)
    {
        return y.id.CompareTo(x.id);
    }
}

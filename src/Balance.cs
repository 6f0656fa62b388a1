using System.Collections.Generic;

/// <summary>
/// Upgrade table: per card level and rarity, the copies needed and what the upgrade costs and gives.
/// </summary>
public static class Balance
{
    public class Row
    {
        public int level;
        public string type;
        public int count_cards;
        public int cost_upgrade;
        public int xp_upgrade;
    }

    public static List<Row> rows = new List<Row>();

    public static void ClearBalance()
    {
        rows.Clear();
    }

    public static void AddString(int level, string type, int count_cards, int cost_upgrade, int xp_upgrade)
    {
        rows.Add(new Row { level = level, type = type, count_cards = count_cards, cost_upgrade = cost_upgrade, xp_upgrade = xp_upgrade });
    }

    /// <summary> null when the table has no row for that level and rarity. </summary>
    public static Row GetString(int level, string type)
    {
        return rows.Find(r => r.level == level && r.type == type);
    }
}

/// <summary>
/// Shop price table; a CARD entry's cost is already multiplied by the card's own shop cost.
/// </summary>
public static class ShopBalance
{
    public class Row
    {
        public int id;
        public string type;
        public int cost;
        public int count;
        public string cost_type;
    }

    public static List<Row> rows = new List<Row>();

    public static void ClearBalance()
    {
        rows.Clear();
    }

    public static void AddString(int id, string type, int cost, int count, string cost_type)
    {
        rows.Add(new Row { id = id, type = type, cost = cost, count = count, cost_type = cost_type });
    }
}

/// <summary>
/// Trophy table: one entry per trophy type, as the server sends it.
/// </summary>
public static class TrophyBalance
{
    public static List<AMUtils.AMJSONObject> rows = new List<AMUtils.AMJSONObject>();

    public static void ClearBalance()
    {
        rows.Clear();
    }

    public static void AddString(AMUtils.AMJSONObject row)
    {
        rows.Add(row);
    }
}

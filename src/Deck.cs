using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One owned card: id, count of copies, level and shop cost.
/// </summary>
public class DeckCard
{
    public int id;
    public int count;
    public int level;
    public int cost;
}

/// <summary>
/// The player's cards and the army setups (8 card ids each, -1 for an empty slot) kept in PlayerPrefs.
/// </summary>
public class Deck
{
    public const int SETUPS = 3;
    public const int SETUP_SIZE = 8;

    public List<DeckCard> allAvailableCards = new List<DeckCard>();
    public List<int>[] setup;

    /// <summary> Last army the server answered, to compare with the local setups. </summary>
    public AMUtils.AMJSONObject serverSetupsCache;

    public Deck()
    {
        setup = new List<int>[SETUPS];
        for (int i = 0; i < SETUPS; i++)
        {
            setup[i] = Enumerable.Repeat(-1, SETUP_SIZE).ToList();
            string saved = PlayerPrefs.GetString("setup" + i, string.Empty);
            string[] ids = saved.Split(',');
            if (ids.Length == SETUP_SIZE)
            {
                for (int j = 0; j < SETUP_SIZE; j++)
                {
                    int id;
                    int.TryParse(ids[j], out id);
                    setup[i][j] = id;
                }
            }
        }
    }

    DeckCard Find(int id)
    {
        return allAvailableCards.Find(c => c.id == id);
    }

    /// <summary>
    /// Adds the card, or updates it when the deck has it already.
    /// </summary>
    public void AddCardToDeck(int id, int count, int level, int cost = 0)
    {
        DeckCard card = Find(id);
        if (card == null)
        {
            card = new DeckCard { id = id };
            allAvailableCards.Add(card);
        }
        card.count = count;
        card.level = level;
        card.cost = cost;
    }

    /// <summary> -1 for a card the player does not own. </summary>
    public int GetCardLevel(int id)
    {
        DeckCard card = Find(id);
        return card == null ? -1 : card.level;
    }

    public int GetCardCount(int id)
    {
        DeckCard card = Find(id);
        return card == null ? 0 : card.count;
    }

    public void SetCardCount(int id, int count)
    {
        DeckCard card = Find(id);
        if (card != null)
        {
            card.count = count;
        }
        else
        {
            AddCardToDeck(id, count, 1);
        }
    }

    public int GetCardShopCost(int id)
    {
        DeckCard card = Find(id);
        return card == null ? 0 : card.cost;
    }

    public void SaveSetups()
    {
        for (int i = 0; i < setup.Length; i++)
        {
            SaveSetups(i);
        }
    }

    public void SaveSetups(int index)
    {
        PlayerPrefs.SetString("setup" + index, string.Join(",", setup[index].Select(id => id.ToString()).ToArray()));
        PlayerPrefs.Save();
    }
}

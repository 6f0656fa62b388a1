using System.Collections.Generic;

/// <summary>
/// A player's 8 battle cards: 0 to 3 are the hand, 4 the next card, the rest wait in line.
/// </summary>
public class Army
{
    public List<CardInfo> cards;

    public Army(List<CardInfo> cards)
    {
        this.cards = cards;
    }

    /// <summary>
    /// The played card goes to the back of the line and the next card takes its slot.
    /// </summary>
    public void RollBackCard(int index)
    {
        CardInfo played = cards[index];
        cards[index] = cards[4];
        cards.RemoveAt(4);
        cards.Add(played);
    }
}

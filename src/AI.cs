using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Bot player: plays a card of its hand when its oil allows, on its own half. Level 1 is the normal bot, 2 the tutorial
/// bot, 3 the bot of a player's first games; the weaker ones wait longer between cards.
/// </summary>
public class AI
{
    private int playerIndex;
    private int level;
    private float nextMoveTime;
    private Army _army;

    public Army army { get { return _army; } }

    public AI(int playerIndex, int level)
    {
        this.playerIndex = playerIndex;
        this.level = level;

        // Eight random cards of the factory at level 1 (towers have negative ids and are left out).
        List<int> ids = RandomListTool.RandomizeIntegers(CardsFactory.instance.allCardIDList);
        List<CardInfo> cards = new List<CardInfo>();
        for (int i = 0; i < ids.Count && cards.Count < Deck.SETUP_SIZE; i++)
        {
            cards.Add(CardsFactory.instance.GetCardInfo(ids[i], 1));
        }
        _army = new Army(cards);
        nextMoveTime = Delay();
    }

    float Delay()
    {
        switch (level)
        {
            case 2:
                return 12f;
            case 3:
                return 8f;
            default:
                return 4f;
        }
    }

    public void UpdateMe()
    {
        if (BattleManager.instance.isBattleFinished || !GameTimer.instance.IsBattleStarted)
            return;

        float time = GameTimer.instance.GetBattleTime();
        if (time < nextMoveTime)
            return;

        int slot = Random.Range(0, 4);
        CardInfo card = army.cards[slot];
        if (BattleManager.instance.GetPlayerOil(playerIndex) < card.cost)
            return;

        // Player 1 plays on the low rows (2 to 11), player 0 on the high ones (16 to 25).
        Vector2 position = new Vector2(Random.Range(3, 18), playerIndex == 1 ? Random.Range(2, 12) : Random.Range(16, 26));
        List<UnitInfo> units = CardsFactory.instance.GetUnitInfo(playerIndex, card, position);
        BattleManager.instance.MakeMove(new CardMove(units, time));
        if (playerIndex == 0)
        {
            UnitFactory.instance.CreateUnits(units);
        }
        army.RollBackCard(slot);
        nextMoveTime = time + Delay();
    }
}

// Battle (MyGame, BattleManager, PathFinder, clickCards, UnitFactory, the unit classes, AI) and tutorial tests.
using System.Linq;
using UnityEngine;
using Xunit;

public class BattleTests
{
    [Fact]
    public void BundledCardsLoadAndPathsCrossTheRiverOnlyAtCrossings()
    {
        using (Harness h = new Harness("Game", false))
        {
            h.Do("wait 0.1");
            Assert.Equal(18, CardsFactory.instance.allCardIDList.Count);
            Assert.Equal("tower", CardsFactory.instance.GetCardInfo("main").cclass);

            var path = BattleManager.instance.FindPath(new Vector2(1f, 20f), BattleManager.PLAYER2_MAIN_TOWER, 2f);
            Assert.True(path.Count > 1);
            Assert.True(Vector2.Distance(path.Last(), BattleManager.PLAYER2_MAIN_TOWER) <= 2f);
            foreach (Vector2 p in path.Where(p => Mathf.RoundToInt(p.y) == 14))
            {
                Assert.Equal(0, MyGame.instance.battlefield[14, (int)p.x]);
            }
        }
    }
}

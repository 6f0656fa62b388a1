// Battle (MyGame, BattleManager, PathFinder, clickCards, UnitFactory, the unit classes, AI) and tutorial tests.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Drives the Game scene through Harness commands such as wait, drag and click, then checks the
/// outcome on the singletons BattleManager, MyGame, GameTimer and BaseProfile. Most tests begin
/// with Battle, which restarts the scene after some idle time and waits for GameTimer to report
/// that the battle has begun. Spawn places cards directly and Jump moves the battle clock ahead, so
/// the expected oil, timer text and lifetimes are sums of the waits and jumps a test adds up.
/// </summary>
public class BattleTests
{
    /// <summary> The Game scene with its battle begun; a tutorial battle keeps the bot quiet for 12 s. </summary>
    static Harness Battle(bool tutorial = false)
    {
        Harness h = new Harness(null);
        // Set before Restart, so the new Game scene starts with it.
        BaseProfile.instance.tutorial = tutorial;
        // Some time passes before the battle, so a test can move the battle clock forward.
        h.Do("focus off", "wait 300", "focus on");
        h.Restart("Game");
        Assert.True(h.Until(() => GameTimer.instance.IsBattleStarted, 5f));
        return h;
    }

    /// <summary> Plays a card for a player at a field cell, as clickCards and the bot do. </summary>
    static List<UnitInfo> Spawn(int player, string name, float x, float y)
    {
        CardInfo card = CardsFactory.instance.GetCardInfo(name, 1, -1f);
        List<UnitInfo> units = CardsFactory.instance.GetUnitInfo(player, card, new Vector2(x, y));
        // Only player 0's units are built through UnitFactory here; player 1's go to MakeMove
        // unbuilt.
        if (player == 0) UnitFactory.instance.CreateUnits(units);
        BattleManager.instance.MakeMove(new CardMove(units, GameTimer.instance.GetBattleTime()), 0);
        return units;
    }

    static float Oil() { return BattleManager.instance.GetPlayerOil(0); }

    /// <summary>
    /// The battle clock counts from _battleStartTime, so moving it back adds the given seconds at
    /// once.
    /// </summary>
    static void Jump(float seconds) { GameTimer.instance._battleStartTime -= seconds; }

    [Fact]
    public void BundledCardsLoadAndPathsCrossTheRiverOnlyAtCrossings()
    {
        using (Harness h = Battle())
        {
            Assert.Equal(18, CardsFactory.instance.allCardIDList.Count);
            Assert.Equal("tower", CardsFactory.instance.GetCardInfo("main").cclass);
            var path = BattleManager.instance.FindPath(new Vector2(1f, 20f), BattleManager.PLAYER2_MAIN_TOWER, 2f);
            Assert.True(path.Count > 1);
            Assert.True(Vector2.Distance(path.Last(), BattleManager.PLAYER2_MAIN_TOWER) <= 2f);
            // Row 14 is the river: each path point rounding to it must be on a crossing, a
            // battlefield cell of 0; battlefield is indexed [y, x].
            Assert.All(path.Where(p => Mathf.RoundToInt(p.y) == 14), p => Assert.Equal(0, MyGame.instance.battlefield[14, (int)p.x]));
            // With a last argument of 1 the map matches battlefield cell for cell; BattleManager's
            // pf is read at doubled indices, as battlefield[6, 5] against pf.map[12][10] in the
            // tower test shows.
            PathFinder coarse = new PathFinder(BattleManager.FIELD_SIZE.r, BattleManager.FIELD_SIZE.c, MyGame.instance.battlefield, 1);
            Assert.Equal(MyGame.instance.battlefield[28, 20], coarse.map[28][20]);
        }
    }

    [Fact]
    public void TheBattleHasSixTowersTheHandATimerAndOilThatRisesToItsCapAndDoublesAfterTwoMinutes()
    {
        using (Harness h = Battle())
        {
            Assert.Equal(3, BattleManager.instance.GetPlayerUnits(0).Count(u => u.IsTower));
            Assert.Equal(3, BattleManager.instance.GetPlayerUnits(1).Count(u => u.IsTower));
            Assert.All(MyGame.instance.towers, t => Assert.Equal(BaseProfile.instance.level.ToString(), t.levelText.text));
            Army army = MyGame.instance.army;
            // Slots "0" to "3" show the first four army cards by sprite name, and the fifth shows
            // as the next card.
            Assert.Equal(Enumerable.Range(0, 4).Select(i => army.cards[i].id.ToString()), Enumerable.Range(0, 4).Select(i => Harness.Find<clickCards>(i.ToString()).selfSprite.sprite.name));
            Assert.Equal(army.cards[4].id.ToString(), MyGame.instance.fiveCard.sprite.name);
            Assert.Equal("3:00", Harness.Text("Timer"));
            // Oil starts at 5 and gains 1 per 4 s: 4 s gives 6, and 30 s more would give 13.5, so
            // it stops at the cap of 10, a full slider.
            Assert.Equal(5f, Oil(), 0);
            double global = GameTimer.instance.GetGlobalTimeMs();
            h.Do("wait 4");
            Assert.Equal(6f, Oil(), 0);
            Assert.InRange(GameTimer.instance.GetGlobalTimeMs() - global, 3950, 4050);
            Assert.Equal("2:56", Harness.Text("Timer"));
            h.Do("wait 30");
            Assert.Equal(10f, Oil(), 3);
            Assert.Equal(1f, Harness.Find<Slider>("Oil").value, 3);
            Assert.All(Enumerable.Range(0, 4), i => Assert.Equal(0f, Harness.Find<clickCards>(i.ToString()).load.transform.localScale.y));

            // After 34 s of waits, a 90 s jump passes two minutes. A card is played so oil is
            // below its cap, and 2 s must then add 1, twice the earlier rate.
            Jump(90f);
            h.Do("drag 0 0 -3");
            float left = Oil();
            h.Do("wait 2");
            Assert.Equal(left + 1f, Oil(), 1);
        }
    }

    [Fact]
    public void AnAffordableCardDroppedOnTheFieldSpawnsItsUnitsOffTheFieldOrWithoutOilItGoesBack()
    {
        using (Harness h = Battle(true))
        {
            Army army = MyGame.instance.army;
            CardInfo first = army.cards[0];
            CardInfo next = army.cards[4];
            Vector2 home = Harness.Find("0").transform.position;

            // y -9.5 is off the field: the card returns, only the three towers stand, and oil
            // stays near 5.
            h.Do("drag 0 0 -9.5");
            Assert.Equal(home, (Vector2)Harness.Find("0").transform.position);
            Assert.InRange(Oil(), 5f, 5.5f);
            Assert.Equal(3, BattleManager.instance.GetPlayerUnits(0).Count);

            h.Do("drag 0 0 -3");
            Assert.Equal(3 + first.count, BattleManager.instance.GetPlayerUnits(0).Count);
            Assert.InRange(Oil(), 5f - first.cost, 5.5f - first.cost);
            // The hand rotates: card 4 moves into slot 0 and the played card goes to index 7.
            Assert.Same(next, army.cards[0]);
            Assert.Same(first, army.cards[7]);
            Assert.Equal(next.cost.ToString(), Harness.Text("0/CardCanvas/Cost"));

            // The oil left is expected to be short of card 2's cost, so the card returns to its
            // slot, 4.4 right of slot 0, and adds no unit.
            h.Do("drag 2 0 -3");
            Assert.Equal(home + new Vector2(4.4f, 0f), (Vector2)Harness.Find("2").transform.position);
            Assert.Equal(3 + first.count, BattleManager.instance.GetPlayerUnits(0).Count);
        }
    }

    [Fact]
    public void APowerUpCardDroppedAboveTheHandCastsItsBoostWithTheMedal()
    {
        using (Harness h = new Harness("Game"))
        {
            // The wait lets the scene build its army, and card 0 is swapped for a level 1 power
            // card before the battle starts.
            h.Do("wait 0.1");
            MyGame.instance.army.cards[0] = CardsFactory.instance.GetCardInfo("power", 1, 1f);
            Assert.True(h.Until(() => GameTimer.instance.IsBattleStarted, 5f));
            h.Do("drag 0 -5.4 -3");
            Assert.NotNull(Harness.Find("MedalFrame0"));
            Assert.True(BattleManager.instance.GetPowerUpStatus(0, "usa") >= 0f);
            // While the boost lasts, usa damage is 1.3 times normal; by 21 s the medal is gone and
            // the factor is back to 1.
            Assert.Equal(1.3f, BattleManager.instance.DamageFactor(0, "usa"), 3);
            h.Do("wait 21");
            Assert.Null(Harness.Find("MedalFrame0"));
            Assert.Equal(1f, BattleManager.instance.DamageFactor(0, "usa"), 3);
        }
    }

    [Fact]
    public void TheBotPlaysItsCardsOnItsHalf()
    {
        using (Harness h = Battle())
        {
            h.Do("wait 12");
            List<CardMove> moves = BattleManager.instance.GetMoves().Where(m => m.playerIndex == 1).ToList();
            Assert.NotEmpty(moves);
            // y below the river row 14 is the bot's half; at least one placed unit must have a
            // unit object.
            Assert.All(moves, m => Assert.True(m.position.y < 14f));
            Assert.Contains(moves.SelectMany(m => m.units), u => u.unit != null);
        }
    }

    [Fact]
    public void AFallenSideTowerScoresFreesItsCellsLightsItsStarAndWidensThePlacementArea()
    {
        using (Harness h = Battle(true))
        {
            MyGame game = MyGame.instance;
            // Overwhelming damage destroys towers[3], an enemy side tower, as player 0's score of
            // 1 shows; its cells are freed in both battlefield and pf.
            game.towers[3].MakeDamage(100000);
            Assert.Equal(1, BattleManager.instance.GetPlayerScore(0));
            Assert.Equal("1", Harness.Text("Score0"));
            Assert.Equal(0, game.battlefield[6, 5]);
            Assert.Equal(0, BattleManager.instance.pf.map[12][10]);
            Assert.Equal(3, game.clickCards[10, 5]);
            Assert.Same(game.polya[1], game.ArenaCard.GetComponent<SpriteRenderer>().sprite);
            h.Do("wait 1");
            Assert.True(game.StarPath[3].activeSelf);
            Assert.False(game.kol[2].activeSelf);
        }
    }

    [Theory]
    [InlineData(4, "Victory!", "Win", false)]
    [InlineData(1, "Defeat", "Lose", true)]
    public void AFallenMainTowerEndsTheBattleWithTheResultItsSoundTheServerAndTheCounts(int tower, string result, string sound, bool lost)
    {
        using (Harness h = Battle())
        {
            // towers[4] is the enemy main tower, giving victory, and towers[1] is player 0's,
            // giving defeat; the winner shows 3 and the loser 0.
            MyGame.instance.towers[tower].MakeDamage(100000);
            h.Do("wait 2");
            Assert.True(BattleManager.instance.isBattleFinished);
            Assert.Equal(result, Harness.Text("Result"));
            Assert.Equal(lost ? "0" : "3", Harness.Text("MyScore"));
            Assert.Equal(lost ? "3" : "0", Harness.Text("EnemyScore"));
            Assert.Contains(sound, h.Show());
            // Exactly one battle_result request must arrive within 2 s, and the profile must
            // record one game played.
            Assert.True(h.Until(() => h.Requests("battle_result") == 1, 2f));
            Assert.Equal(1, BaseProfile.instance.numberGame);
            Assert.False(BaseProfile.instance.firstGameLaunch);
            Assert.Equal(lost, BaseProfile.instance.loseGame);
            PlayerPrefs.SetString("sceneAssetBundle", "scenes");
            h.Do("click ToMenu");
            h.ToMenu();
        }
    }

    [Fact]
    public void ATieAtThreeMinutesPlaysOneExtraMinuteThenEndsInADraw()
    {
        using (Harness h = Battle(true))
        {
            // About 181 s of battle with no score: the tie adds one minute, 1 s of which is gone,
            // so the timer shows 0:59.
            Jump(179f);
            h.Do("wait 2");
            Assert.False(BattleManager.instance.isBattleFinished);
            Assert.Equal("0:59", Harness.Text("Timer"));
            // 58 s more and 2 s of waiting reach about 241 s, past the extra minute, so the battle
            // ends in a draw at 0:00.
            Jump(58f);
            h.Do("wait 2");
            Assert.True(BattleManager.instance.isBattleFinished);
            Assert.Equal("Draw", Harness.Text("Result"));
            Assert.Equal("0:00", Harness.Text("Timer"));
        }
    }

    static int EnemyHp(List<UnitInfo> enemies)
    {
        // A removed unit counts 0, so destroying one lowers the total just as damage does.
        return enemies.Sum(u => BattleManager.instance.HasUnit(u) ? u.hp : 0);
    }

    [Theory]
    [InlineData("soldiers", 10f, 12f)]
    [InlineData("moto_troops", 10f, 12f)]
    [InlineData("jeep", 10f, 12f)]
    [InlineData("t34", 10f, 12f)]
    [InlineData("tiger", 10f, 12f)]
    [InlineData("m4sherman", 10f, 12f)]
    [InlineData("elefant", 10f, 12f)]
    [InlineData("air_troops", 10f, 11f)]
    [InlineData("il2", 10f, 13f)]
    [InlineData("ju87", 10f, 13f)]
    [InlineData("b17", 10f, 13f)]
    [InlineData("d44", 10f, 12f)]
    [InlineData("miner", 10f, 10f)]
    [InlineData("air_strike", 10f, 9f)]
    public void EachFightingUnitKindDamagesTheEnemy(string card, float x, float y)
    {
        using (Harness h = Battle(true))
        {
            List<UnitInfo> enemies = Spawn(1, "baraks", 10f, 9f).Concat(BattleManager.instance.GetPlayerUnits(1)).ToList();
            int hp = EnemyHp(enemies);
            List<UnitInfo> ours = Spawn(0, card, x, y);
            Assert.True(h.Until(() => EnemyHp(enemies) < hp, 10f), card + " did no damage");
            // These two must also leave the field within 3 s after doing damage.
            if (card == "miner" || card == "air_strike")
            {
                Assert.True(h.Until(() => !BattleManager.instance.HasUnit(ours[0]), 3f));
            }
        }
    }

    [Fact]
    public void ElefantsShotHurtsEveryEnemyInItsArea()
    {
        using (Harness h = Battle(true))
        {
            List<UnitInfo> enemies = Spawn(1, "baraks", 9f, 9f).Concat(Spawn(1, "baraks", 11f, 9f)).ToList();
            Spawn(0, "elefant", 10f, 12f);
            Assert.True(h.Until(() => enemies.All(e => e.hp < e.cardInfo.hp), 10f));
        }
    }

    [Fact]
    public void PlanesCircleTheirTarget()
    {
        using (Harness h = Battle(true))
        {
            UnitInfo target = Spawn(1, "baraks", 10f, 8f)[0];
            UnitInfo plane = Spawn(0, "il2", 10f, 16f)[0];
            Assert.True(h.Until(() => Vector2.Distance(plane.position, target.position) <= 2.05f, 10f));
            List<Vector2> track = new List<Vector2>();
            AirStriker striker = (AirStriker)plane.unit;
            for (int i = 0; i < 30; i++)
            {
                h.Do("wait 0.1");
                track.Add(plane.position);
                // Shadow and sprite must face the same way; (turn + 540) % 360 - 180 folds a whole
                // turn to 0, e.g. 360 gives 900 % 360 = 180, minus 180 is 0.
                float turn = striker.selfShadow.transform.rotation.eulerAngles.z - striker.selfSprite.transform.rotation.eulerAngles.z;
                Assert.Equal(0f, (turn + 540f) % 360f - 180f, 0);
            }
            // Staying 1.5 to 2.1 from the target for 3 s while moving more than 1 between the
            // first and last sample means the plane circles.
            Assert.All(track, p => Assert.InRange(Vector2.Distance(p, target.position), 1.5f, 2.1f));
            Assert.True(Vector2.Distance(track.First(), track.Last()) > 1f);
        }
    }

    [Fact]
    public void BaraksSpawnSoldiersUntilTheirLifetimeEnds()
    {
        using (Harness h = Battle(true))
        {
            UnitInfo baraks = Spawn(0, "baraks", 10f, 20f)[0];
            h.Do("wait 7");
            // By 7 s the baraks has made 2 soldiers, and it leaves the field within 30 s more.
            Assert.Equal(2, BattleManager.instance.GetPlayerUnits(0).Count(u => u.cardInfo.name == "soldiers"));
            Assert.True(h.Until(() => !BattleManager.instance.HasUnit(baraks), 30f));
        }
    }

    [Fact]
    public void AirTroopsLandAfterTheirDrop()
    {
        using (Harness h = Battle(true))
        {
            Unit trooper = Spawn(0, "air_troops", 10f, 18f)[0].unit;
            h.Do("wait 1");
            Assert.False(((Destroyable)trooper).isAvailable);
            h.Do("wait 2");
            Assert.True(((Destroyable)trooper).isAvailable);
        }
    }

    [Fact]
    public void TheTutorialBattleHasItsHandHintAfterAFailedDropAndItsTextAfterTheFirstPlacement()
    {
        using (Harness h = new Harness("Menu"))
        {
            h.ToMenu();
            h.Do("click TutorialButton", "click PlayTutorialButton");
            Assert.True(h.Until(() => Headless.ActiveScene == "Game" && GameTimer.instance.IsBattleStarted, 10f));
            Assert.Contains("[analytics] Start Tutorial", h.Log.ToString());
            // An off-field drop shows the hand hint; a good drop swaps it for the tutorial text,
            // which a drop 4 s later clears.
            h.Do("drag 0 0 -9.5");
            Assert.NotNull(Harness.Find("TutorialHand"));
            h.Do("drag 0 0 -3");
            Assert.Null(Harness.Find("TutorialHand"));
            Assert.NotNull(Harness.Find("TutorialText"));
            h.Do("wait 4", "drag 0 0 -3");
            Assert.Null(Harness.Find("TutorialText"));
            // Until 11.5 s of battle the bot has made no move, and 1 s later it has.
            h.Until(() => GameTimer.instance.GetBattleTime() > 11.5f);
            Assert.DoesNotContain(BattleManager.instance.GetMoves(), m => m.playerIndex == 1);
            h.Do("wait 1");
            Assert.Contains(BattleManager.instance.GetMoves(), m => m.playerIndex == 1);
        }
    }
}

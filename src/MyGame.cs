using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The battle scene: the field grids, the six towers, the hand of cards, oil, timer and score. It starts the battle
/// against the bot, spawns the bot's units and sends the result to the server.
/// </summary>
public class MyGame : Game
{
    /// <summary> Scene units per field cell. </summary>
    const float CELL = 0.5f;

    public static new MyGame instance
    {
        get { return gameInstance as MyGame; }
    }

    /// <summary> [row = y, column = x]: 0 free, 1 blocked. </summary>
    public int[,] battlefield;
    /// <summary> [row, column]: the cost of entering a cell. </summary>
    public int[,] weights;
    /// <summary> [row, column]: 1 where the player may place a card, 3 where a fallen tower opened the field. </summary>
    public int[,] clickCards;

    public Army army;
    public int playerIndex = BattleManager.PLAYER1;
    public int tutorCnt;

    [Header("Field")]
    public GameObject FieldAll;
    public GameObject ArenaCard;
    public Sprite[] polya;
    public GameObject[] StarPath;
    public GameObject[] kol;
    /// <summary> Player 0's left, main and right tower, then player 1's. </summary>
    public BaseTower[] towers;

    [Header("Interface")]
    public Slider bottleSlider;
    public Text Timer;
    public Text[] Score;
    public Image fiveCard;
    public GameObject[] Medal;
    public Button cancelTutorialBtn;
    public GameObject tutorialHand;
    public GameObject tutorialText;

    bool finishCounted;

    protected override void Awake()
    {
        base.Awake();

        int rows = BattleManager.FIELD_SIZE.r;
        int columns = BattleManager.FIELD_SIZE.c;
        battlefield = new int[rows, columns];
        weights = new int[rows, columns];
        clickCards = new int[rows, columns];
        for (int y = 0; y < rows; y++)
        {
            for (int x = 0; x < columns; x++)
            {
                weights[y, x] = 1;
                // The river crosses row 14; the bridges and the rock in the middle let units over.
                bool crossing = (x >= 3 && x <= 5) || (x >= 8 && x <= 12) || (x >= 15 && x <= 17);
                battlefield[y, x] = (y == 14 && !crossing) ? 1 : 0;
                // The player's half is the bottom one, rows 15 to 27.
                clickCards[y, x] = (y >= 15 && y <= 27 && x >= 1 && x <= 19) ? 1 : 0;
            }
        }
        foreach (Vector2 tower in TowerPositions())
        {
            for (int y = (int)tower.y - 1; y <= (int)tower.y + 1; y++)
            {
                for (int x = (int)tower.x - 1; x <= (int)tower.x + 1; x++)
                {
                    battlefield[y, x] = 1;
                    clickCards[y, x] = 0;
                }
            }
        }
    }

    static Vector2[] TowerPositions()
    {
        return new[] {
            BattleManager.PLAYER1_LEFT_TOWER, BattleManager.PLAYER1_MAIN_TOWER, BattleManager.PLAYER1_RIGHT_TOWER,
            BattleManager.PLAYER2_LEFT_TOWER, BattleManager.PLAYER2_MAIN_TOWER, BattleManager.PLAYER2_RIGHT_TOWER };
    }

    protected override void Start()
    {
        base.Start();

        // Level 0, the first game launched from the Menu, is played as the tutorial.
        if (LevelManager.instance.currentLevel == 0 && BaseProfile.instance.firstGameLaunch)
        {
            BaseProfile.instance.tutorial = true;
        }
        if (CardsFactory.instance.GetCardInfo("main") == null)
        {
            CardsFactory.instance.init();
        }
        if (!GameTimer.instance.IsSynhronized)
        {
            GameTimer.instance.SynchronizeTime(0);
        }

        army = new Army(PlayerCards());
        BattleManager.instance.StartBattle(GameTimer.instance.GetGlobalTimeMs() + BattleManager.BATTLE_DELAY * 1000, army,
            BaseProfile.instance.uniqueid ?? "player", "bot");
        SetTowers();

        for (int i = 0; i < 4; i++)
        {
            clickCards card = GameObject.Find(i.ToString()).GetComponent<clickCards>();
            card.selfSprite.sprite = CardInCollectionScript.GetSpriteByID(army.cards[i].id);
            card.textCard.text = army.cards[i].cost.ToString();
        }
        fiveCard.sprite = CardInCollectionScript.GetSpriteByID(army.cards[4].id);
        Score[0].text = "0";
        Score[1].text = "0";
        foreach (GameObject k in kol)
        {
            k.SetActive(BaseProfile.instance.tutorial);
        }
    }

    /// <summary>
    /// The cards of the current setup at their levels, or the first cards of the game when the deck is empty.
    /// </summary>
    List<CardInfo> PlayerCards()
    {
        Deck deck = BaseProfile.instance.playersDeck;
        List<CardInfo> cards = new List<CardInfo>();
        foreach (int id in deck.setup[BaseProfile.instance.currentSet])
        {
            CardInfo info = id < 0 ? null : CardsFactory.instance.GetCardInfo(id, Mathf.Max(deck.GetCardLevel(id), 1));
            if (info != null)
            {
                cards.Add(info);
            }
        }
        if (cards.Count < Deck.SETUP_SIZE)
        {
            cards = CardsFactory.instance.allCardIDList.Take(Deck.SETUP_SIZE).Select(id => CardsFactory.instance.GetCardInfo(id, 1)).ToList();
        }
        return cards;
    }

    void SetTowers()
    {
        string[] names = { "left", "main", "right" };
        Vector2[] positions = TowerPositions();
        int level = BaseProfile.instance.level;
        for (int i = 0; i < towers.Length; i++)
        {
            int player = i / 3;
            CardInfo card = CardsFactory.instance.GetCardInfo(names[i % 3], level, 0f);
            UnitInfo info = CardsFactory.instance.GetUnitInfo(player, card, positions[i], 1)[0];
            // A tower stands on its cell, without the offset of a card's first unit.
            info.position = positions[i];
            towers[i].transform.position = FieldToScenePosition(positions[i]);
            towers[i].unitInfo = info;
            info.SetUnit(towers[i]);
            BattleManager.instance.AddUnit(info);
        }
    }

    protected override void Update()
    {
        base.Update();

        BattleManager battle = BattleManager.instance;
        // The timer and oil are written before the update, so the frame that ends the battle shows its final time.
        if (!battle.isBattleFinished)
        {
            int last = Mathf.CeilToInt(Mathf.Max(0f, battle.GetBattleLastTime()));
            Timer.text = string.Format("{0}:{1:00}", last / 60, last % 60);
            bottleSlider.value = battle.GetPlayerOil(playerIndex) / BattleManager.MAX_OIL;
            battle.UpdateBattle();
        }
        else if (!finishCounted)
        {
            finishCounted = true;
            BaseProfile.instance.numberGame = Mathf.Max(BaseProfile.instance.numberGame, 0) + 1;
            PlayerPrefs.SetInt("firstGameLaunch", 0);
            PlayerPrefs.Save();
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        BattleManager.Dispose();
    }

    public Vector3 FieldToScenePosition(Vector2 field)
    {
        return new Vector3((field.x - 10f) * CELL, (14f - field.y) * CELL + 1f, 0f);
    }

    public Vector2 SceneToFieldPosition(Vector3 scene)
    {
        return new Vector2(scene.x / CELL + 10f, 14f - (scene.y - 1f) / CELL);
    }

    /// <summary>
    /// Width of a unit's health bar for its hit points.
    /// </summary>
    public float ValueSlider(int hp)
    {
        return Mathf.Clamp(hp / 1000f, 0.6f, 1.6f);
    }

    public void CreateBot(CardMove move)
    {
        UnitFactory.instance.CreateUnits(move.units);
    }

    /// <summary>
    /// Moves the tutorial hand from its rest point over the hand to the field, again and again while it shows.
    /// </summary>
    public void MoveHand()
    {
        Vector3 from = new Vector3(-2.06f, -7.92f, 0f);
        Vector3 to = FieldToScenePosition(new Vector2(10f, 20f));
        tutorialHand.transform.position = from;
        LeanTween.value(tutorialHand, v => tutorialHand.transform.position = Vector3.Lerp(from, to, v), 0f, 1f, 1.5f).setOnComplete(() =>
        {
            if (tutorialHand.activeSelf)
            {
                MoveHand();
            }
        });
    }

    public void SendBattleResult(string player1Id, string player2Id, int score1, int score2, List<CardStat> stat1, List<CardStat> stat2)
    {
        WWWForm form = new WWWForm();
        form.AddField("UID", player1Id);
        form.AddField("PLAYER2", player2Id);
        form.AddField("SCORE", score1);
        form.AddField("ENEMY_SCORE", score2);
        form.AddField("STAT", StatJson(stat1));
        form.AddField("ENEMY_STAT", StatJson(stat2));
        StartCoroutine(PostResult(form));
    }

    static string StatJson(List<CardStat> stats)
    {
        AMUtils.AMJSONObject json = new AMUtils.AMJSONObject();
        foreach (CardStat stat in stats)
        {
            json.Add(stat.ToJsonObject());
        }
        return json.ToString();
    }

    IEnumerator PostResult(WWWForm form)
    {
        WWW www = new WWW(LoginManager.serverURL + "api/method/battle_result", form);
        while (!www.isDone)
        {
            yield return null;
        }
        Debug.Log(www.error == null ? "Battle result sent: " + www.text : "Battle result not sent: " + www.error);
    }
}

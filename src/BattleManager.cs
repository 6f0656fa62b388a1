/*
 * Runs one two-player battle as a lazily created singleton. One of the StartBattle overloads picks
 * human or AI sides and calls Start, which resets oil, scores, card statistics, power-ups and unit
 * lists and then starts the shared GameTimer. UpdateBattle, when called, ticks any AI, tracks time
 * and ends the battle through StopBattle, which hands scores and card statistics to MyGame. Card
 * plays enter through MakeMove, which charges oil and registers units into side lists served by
 * GetPlayerUnits, while KillUnit removes units and scores towers. Pathing combines the PathFinder
 * map with a weight grid that units make heavier, and power-ups scale unit stats for twenty
 * seconds.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class BattleManager
{
 
    /// <summary>
    /// Player ids given to Start, indexed by PLAYER1 and PLAYER2; StopBattle logs them and passes
    /// them on with the result.
    /// </summary>
    private string[] _players;
    /// <summary>
    /// Armies for the two sides; Start stores them and reads their card lists to seed the usage
    /// statistics.
    /// </summary>
    private Army[] _army;
    private int[] _spentOil;//All cost of cards from first to last - spent oil
    private float[] _lostOil; //if max oil val (10) is exceeded - lost oil
    /// <summary>
    /// Oil each player holds before any time passes; Start resets it to START_OIL and GetPlayerOil
    /// adds it to the timed income.
    /// </summary>
    private float[] _startOil;
    /// <summary>
    /// KillUnit raises the opponent's score by one per side tower and sets it to 3 for the main
    /// tower; UpdateBattle ends the battle when either score equals 3.
    /// </summary>
    private int[] _score;
    /// <summary>
    /// Per-player usage counters, one entry per army card, matched by id and level in FindCardStat.
    /// </summary>
    private List<CardStat>[] _stat;

    /// <summary>
    /// Every live unit of each player; the five lists below are overlapping subsets keyed by the
    /// side codes GetSide returns, kept in step by AddUnit and KillUnit.
    /// </summary>
    private List<UnitInfo>[] _units;
    private List<UnitInfo>[] _leftUnits;
    private List<UnitInfo>[] _rightUnits;
    private List<UnitInfo>[] _leftCenterUnits;
    private List<UnitInfo>[] _rightCenterUnits;
    private List<UnitInfo>[] _centerUnits;

    /// <summary>
    /// Set once when the 180-second mark is reached with a tie, which stretches the battle by
    /// EXTRA_TIME.
    /// </summary>
    private bool extra_time_used = false;
    /// <summary>
    /// Only guards the one-time log at EXTRA_OIL_TIME; TotalOil applies the faster income from
    /// elapsed time on its own.
    /// </summary>
    private bool extra_oil_mode = false;

    /// <summary>
    /// Battle time at which each player's power-up started, one slot per country index, with -1
    /// meaning no active power-up in that slot.
    /// </summary>
    private float[][] _powerups;

    //info
    private CardInfo[][] _powerupsInfo;

    public const int PLAYER1 = 0;
    public const int PLAYER2 = 1;

    public const int BOT1 = 0;
    public const int BOT2 = 1;


    /// <summary>
    /// Side codes used by GetSide, AddUnit and GetPlayerUnits; LEFT_SIDE and RIGHT_SIDE are 0 and
    /// 1, the wider groupings take 2 to 5.
    /// </summary>
    public const int ALL_SIDE = 5;
    public const int LEFT_CENTER_SIDE = 4;
    public const int RIGHT_CENTER_SIDE = 3;
    public const int CENTER_SIDE = 2;
    public const int LEFT_SIDE = 0;
    public const int RIGHT_SIDE = 1;
    public const string TYPE_AIR = "air";
    public const string TYPE_GROUND = "ground";
    public const string TYPE_BUILDING = "building";

    /// <summary>
    /// Country indices returned by GetCountry; USA, GERMANY and USSR also index the power-up slots,
    /// and -1 marks an unknown country.
    /// </summary>
    public const int ALL_COUNTRIES = -1;
    public const int USA = 0;
    public const int GERMANY = 1;
    public const int USSR = 2;

    public const string USA_COUNTRY = "usa";
    public const string GERMANY_COUNTRY = "germany";
    public const string USSR_COUNTRY = "ussr";

    public const int COUNTRIES_COUNT = 3;
    public const float POWERUP_DURATION = 20f;

    /// <summary>
    /// Battle-time limits in seconds: a normal battle lasts 180, oil income doubles after 120, and
    /// a tie at 180 adds 60 more.
    /// </summary>
    public const float BATTLE_DURATION = 3 * 60f;
    public const float EXTRA_OIL_TIME = 2 * 60f;
    public const float EXTRA_TIME = 60f;//Extra time if score is tie

    public const float BATTLE_DELAY = 3f; //how long the battle be paused at the start of the battle

    /// <summary>
    /// Oil economy: each player starts with 5, gains one unit every 4 seconds and can hold at most
    /// 10.
    /// </summary>
    public const int START_OIL = 5;
    /// <summary>
    /// Base multiplier of 0.5 returned by SpeedFactor, which an active move power-up then scales.
    /// </summary>
    public const float SPEED_SCALE = 50.0f * 0.01f;

    public const int OIL_TIME = 4;
    public const int MAX_OIL = 10;

    public const int LONG_RANGE = 8;

    /// <summary>
    /// Power-up slot indices; their values equal USA, GERMANY and USSR, so a card's country decides
    /// which slot StartPowerUp fills and which factor methods it affects.
    /// </summary>
    private const int POWERUP = 0;
    private const int MOVE_POWER = 1;
    private const int DEFENSE = 2;

    private GameTimer _gameTimer;
    public bool isBattleFinished = false;

    /// <summary>
    /// Oil units earned before income doubles, EXTRA_OIL_TIME / OIL_TIME: 120 / 4 rounds to 30.
    /// </summary>
    private int oil_count;

    /// <summary>
    /// AI players ticked by UpdateBattle; an entry is null when that side is not driven by an AI.
    /// </summary>
    private AI[] _bots;
    /// <summary>
    /// Every card move of this battle in order, cleared by Start and returned as is by GetMoves.
    /// </summary>
    private List<CardMove> _moves;

    private bool airstrike;
    private bool airstrike2;

    public PathFinder pf;

    /// <summary>
    /// Tower, bridge and rock positions in field coordinates; GetSide treats x below the main
    /// tower's x of 10 as the left half.
    /// </summary>
    public static Vector2 PLAYER1_LEFT_TOWER = new Vector2(5, 23);
    public static Vector2 PLAYER1_MAIN_TOWER = new Vector2(10, 25);
    public static Vector2 PLAYER1_RIGHT_TOWER = new Vector2(15, 23);
    public static Vector2 PLAYER2_LEFT_TOWER = new Vector2(5, 6);
    public static Vector2 PLAYER2_MAIN_TOWER = new Vector2(10, 4);
    public static Vector2 PLAYER2_RIGHT_TOWER = new Vector2(15, 6);

    public static Vector2 LEFT_BRIDGE = new Vector2(4, 14);
    public static Vector2 RIGHT_BRIDGE = new Vector2(16, 14);

    public static Vector2 ROCK = new Vector2(10, 14);

    /// <summary>
    /// Field size in cells; PathFinder and the weight grid work at FIELD_SCALE times this
    /// resolution.
    /// </summary>
    public static Point FIELD_SIZE = new Point(29, 21);
    public static int FIELD_SCALE = 2;

    private static BattleManager _instance = null;


    /// <summary>
    /// Creates the single instance on first access; the constructor reads GameTimer.instance and
    /// MyGame.instance.battlefield, so both must exist by then.
    /// </summary>
    public static BattleManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BattleManager();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Empties and drops the unit, side and statistics lists, then clears the instance so the next
    /// access builds a fresh manager with a new PathFinder.
    /// </summary>
    public static void Dispose()
    {
        if (_instance != null)
        {
            _instance._stat[PLAYER1].Clear();
            _instance._stat[PLAYER2].Clear();
            _instance._stat = null;

            _instance._leftUnits[PLAYER1].Clear();
            _instance._leftUnits[PLAYER2].Clear();
            _instance._leftUnits = null;

            _instance._rightUnits[PLAYER1].Clear();
            _instance._rightUnits[PLAYER2].Clear();
            _instance._rightUnits = null;

            _instance._units[PLAYER1].Clear();
            _instance._units[PLAYER2].Clear();
            _instance._units = null;

            _instance._centerUnits[PLAYER1].Clear();
            _instance._centerUnits[PLAYER2].Clear();
            _instance._centerUnits = null;

            _instance._leftCenterUnits[PLAYER1].Clear();
            _instance._leftCenterUnits[PLAYER2].Clear();
            _instance._leftCenterUnits = null;

            _instance._rightCenterUnits[PLAYER1].Clear();
            _instance._rightCenterUnits[PLAYER2].Clear();
            _instance._rightCenterUnits = null;
        }
        _instance = null;
    }

    /// <summary>
    /// Mirrors a position through the field with 1-based coordinates: (x, y) becomes (c - x + 1, r
    /// - y + 1), so applying it twice gives back the original position.
    /// </summary>
    public static Vector2 InvertPosition(Vector2 pos)
    {
        return new Vector2(FIELD_SIZE.c - pos.x + 1, FIELD_SIZE.r - pos.y + 1);
    }

    /// <summary>
    /// Allocates storage for two players and three power-up slots once; Start later resets the
    /// contents instead of reallocating.
    /// </summary>
    private BattleManager()
    {
        oil_count = Mathf.RoundToInt(EXTRA_OIL_TIME / OIL_TIME);
        _players = new string[2] { string.Empty, string.Empty };
        _army = new Army[2] { null, null };
        _spentOil = new int[2] { 0, 0 };
        _lostOil = new float[2] { 0, 0 };
        _startOil = new float[2] { START_OIL, START_OIL };
        _score = new int[2] { 0, 0 };
        _moves = new List<CardMove>();

        _stat = new List<CardStat>[2];
        _stat[PLAYER1] = new List<CardStat>();
        _stat[PLAYER2] = new List<CardStat>();

        _powerups = new float[2][];
        _powerups[PLAYER1] = new float[3] { -1f, -1f, -1f };
        _powerups[PLAYER2] = new float[3] { -1f, -1f, -1f };

        _powerupsInfo = new CardInfo[2][];
        _powerupsInfo[PLAYER1] = new CardInfo[3] { null, null, null };
        _powerupsInfo[PLAYER2] = new CardInfo[3] { null, null, null };

        _units = new List<UnitInfo>[2];
        _units[PLAYER1] = new List<UnitInfo>();
        _units[PLAYER2] = new List<UnitInfo>();

        _leftUnits = new List<UnitInfo>[2];
        _leftUnits[PLAYER1] = new List<UnitInfo>();
        _leftUnits[PLAYER2] = new List<UnitInfo>();

        _rightUnits = new List<UnitInfo>[2];
        _rightUnits[PLAYER1] = new List<UnitInfo>();
        _rightUnits[PLAYER2] = new List<UnitInfo>();

        _centerUnits = new List<UnitInfo>[2];
        _centerUnits[PLAYER1] = new List<UnitInfo>();
        _centerUnits[PLAYER2] = new List<UnitInfo>();

        _leftCenterUnits = new List<UnitInfo>[2];
        _leftCenterUnits[PLAYER1] = new List<UnitInfo>();
        _leftCenterUnits[PLAYER2] = new List<UnitInfo>();

        _rightCenterUnits = new List<UnitInfo>[2];
        _rightCenterUnits[PLAYER1] = new List<UnitInfo>();
        _rightCenterUnits[PLAYER2] = new List<UnitInfo>();

        _gameTimer = GameTimer.instance;

        _bots = new AI[2];

        // PathFinder is built on the battlefield at FIELD_SCALE resolution; KillUnit refreshes it
        // when a tower falls.
        pf = new PathFinder(FIELD_SIZE.r, FIELD_SIZE.c, MyGame.instance.battlefield, FIELD_SCALE);
    }

    /// <summary>
    /// Resets every per-battle value before starting the timer, so a manager reused across battles
    /// carries nothing over. The statistics loop runs over player 1's card count and indexes player
    /// 2's cards at the same positions, so it expects army2 to hold at least as many cards.
    /// </summary>
    public void Start(double utcServerStartTimeMs, Army army1, Army army2, string player1Id, string player2id)
    {
        _moves.Clear();
        _players[PLAYER1] = player1Id;
        _players[PLAYER2] = player2id;
        _units[PLAYER1].Clear();
        _units[PLAYER2].Clear();

        _leftUnits[PLAYER1].Clear();
        _leftUnits[PLAYER2].Clear();

        _rightUnits[PLAYER1].Clear();
        _rightUnits[PLAYER2].Clear();

        _centerUnits[PLAYER1].Clear();
        _centerUnits[PLAYER2].Clear();

        _leftCenterUnits[PLAYER1].Clear();
        _leftCenterUnits[PLAYER2].Clear();

        _rightCenterUnits[PLAYER1].Clear();
        _rightCenterUnits[PLAYER2].Clear();


        _spentOil[PLAYER1] = 0;
        _spentOil[PLAYER2] = 0;

        _lostOil[PLAYER1] = 0;
        _lostOil[PLAYER2] = 0;

        _startOil[PLAYER1] = START_OIL;
        _startOil[PLAYER2] = START_OIL;

        _score[PLAYER1] = 0;
        _score[PLAYER2] = 0;

        _army[BOT1] = army1;
        _army[BOT2] = army2;

        _stat[PLAYER1].Clear();
        _stat[PLAYER2].Clear();

        // Marks every power-up slot inactive; the factor methods use the card info only while the
        // matching slot is non-negative, so info left from an earlier battle is ignored until
        // StartPowerUp overwrites it.
        _powerups[0][0] = -1;
        _powerups[0][1] = -1;
        _powerups[0][2] = -1;
        _powerups[1][0] = -1;
        _powerups[1][1] = -1;
        _powerups[1][2] = -1;

        for (int i = 0; i < _army[PLAYER1].cards.Count; ++i)
        {
            _stat[PLAYER1].Add(new CardStat(_army[PLAYER1].cards[i].id, _army[PLAYER1].cards[i].level));
            _stat[PLAYER2].Add(new CardStat(_army[PLAYER2].cards[i].id, _army[PLAYER2].cards[i].level));
        }

        extra_time_used = false;
        extra_oil_mode = false;
        // The timer starts only after all state above is reset, so GetBattleTime and GetPlayerOil
        // never see a half-reset battle.
        _gameTimer.StartBattleTimer(utcServerStartTimeMs);
        Debug.Log("BATTLE IS STARTED " + GameTimer.instance.GetGlobalTimeMs() + " " + utcServerStartTimeMs);

        if (!BaseProfile.instance.tutorial)
        {
            AnalytiAll.EventManager.LogEvent("Start Battle");
        }
        else
        {
            AnalytiAll.EventManager.LogEvent("Start Tutorial");
        }
    }

    public Army GetPlayerArmy(int playerIndex)
    {
        return _army[playerIndex];
    }

    /// <summary>
    /// Adds the unit to its owner's full list and to each side list for the code GetSide returns at
    /// this moment: left goes to left and left-centre, left-centre to left, centre and left-centre,
    /// centre to left-centre, right-centre and centre, and the main tower to all five.
    /// </summary>
    public void AddUnit(UnitInfo unit)
    {
        int side = GetSide(unit);
        _units[unit.playerIndex].Add(unit);
        switch (side)
        {
            case LEFT_SIDE:
                _leftUnits[unit.playerIndex].Add(unit);
                _leftCenterUnits[unit.playerIndex].Add(unit);
                break;

            case LEFT_CENTER_SIDE:
                _leftUnits[unit.playerIndex].Add(unit);
                _centerUnits[unit.playerIndex].Add(unit);
                _leftCenterUnits[unit.playerIndex].Add(unit);
                break;

            case RIGHT_SIDE:
                _rightUnits[unit.playerIndex].Add(unit);
                _rightCenterUnits[unit.playerIndex].Add(unit);
                break;

            case RIGHT_CENTER_SIDE:
                _rightUnits[unit.playerIndex].Add(unit);
                _centerUnits[unit.playerIndex].Add(unit);
                _rightCenterUnits[unit.playerIndex].Add(unit);
                break;

            case CENTER_SIDE:
                _leftCenterUnits[unit.playerIndex].Add(unit);
                _rightCenterUnits[unit.playerIndex].Add(unit);
                _centerUnits[unit.playerIndex].Add(unit);
                break;

            case ALL_SIDE:
                _leftUnits[unit.playerIndex].Add(unit);
                _rightUnits[unit.playerIndex].Add(unit);
                _centerUnits[unit.playerIndex].Add(unit);
                _leftCenterUnits[unit.playerIndex].Add(unit);
                _rightCenterUnits[unit.playerIndex].Add(unit);
                break;
        }
    }

    /// <summary>
    /// Removes the unit from both players' lists, so the caller need not know the owner; Remove on
    /// a list that lacks the unit does nothing.
    /// </summary>
    public void KillUnit(UnitInfo unit)
    {
        _units[PLAYER1].Remove(unit);
        _leftUnits[PLAYER1].Remove(unit);
        _rightUnits[PLAYER1].Remove(unit);
        _centerUnits[PLAYER1].Remove(unit);
        _leftCenterUnits[PLAYER1].Remove(unit);
        _rightCenterUnits[PLAYER1].Remove(unit);

        _units[PLAYER2].Remove(unit);
        _leftUnits[PLAYER2].Remove(unit);
        _rightUnits[PLAYER2].Remove(unit);
        _centerUnits[PLAYER2].Remove(unit);
        _leftCenterUnits[PLAYER2].Remove(unit);
        _rightCenterUnits[PLAYER2].Remove(unit);

        // Tower losses score for the opponent (1 - playerIndex): the main tower sets that score to
        // 3 and any other tower adds one. The field and path weights are then refreshed, with
        // UpdateWeights rebuilding only if its 30 ms timeout has passed.
        if (unit.IsTower)
        {
            if (unit.cardInfo.name == "main")
            {
                _score[1 - unit.playerIndex] = 3;
            }
            else
            {
                _score[1 - unit.playerIndex]++;
            }

            pf.RefreshField(MyGame.instance.battlefield);     
            UpdateWeights();
        }
    }

    /// <summary>
    /// Returns a new list of the player's units whose position, moved by CenterPosCorrection when
    /// on the rock, lies within areaRadius of areaCenter, boundary included.
    /// </summary>
    public List<UnitInfo> GetPlayerUnitsInArea(int playerIndex, Vector2 areaCenter, float areaRadius)
    {
        List<UnitInfo> res = new List<UnitInfo>();
        for (int i = 0; i < _units[playerIndex].Count; ++i)
        {
            if (Vector2.Distance(areaCenter, CenterPosCorrection(_units[playerIndex][i].position)) <= areaRadius)
            {
                res.Add(_units[playerIndex][i]);
            }
        }
        return res;
    }

    /// <summary>
    /// Returns the live internal list, so callers see later additions and removals, and changes
    /// made through it alter the manager's state.
    /// </summary>
    public List<UnitInfo> GetPlayerUnits(int playerIndex)
    {
        return _units[playerIndex];
    }

    /// <summary>
    /// Maps a side code to its list; CENTER_SIDE, ALL_SIDE and any unknown code all return the
    /// player's full unit list rather than _centerUnits.
    /// </summary>
    public List<UnitInfo> GetPlayerUnits(int playerIndex, int side)
    {
        switch (side)
        {
            case LEFT_CENTER_SIDE:
                return _leftCenterUnits[playerIndex];

            case LEFT_SIDE:
                return _leftUnits[playerIndex];

            case RIGHT_CENTER_SIDE:
                return _rightCenterUnits[playerIndex];

            case RIGHT_SIDE:
                return _rightUnits[playerIndex];

            case CENTER_SIDE:
            case ALL_SIDE:
                return _units[playerIndex];

            default:
                return _units[playerIndex];
        }
    }

    /// <summary>
    /// Looks only in the list of the player that the unit itself names.
    /// </summary>
    public bool HasUnit(UnitInfo unit)
    {
        return _units[unit.playerIndex].IndexOf(unit) >= 0;
    }

    /// <summary>
    /// Decides whether a target class can hit a unit type: "all" hits any non-empty type, "ground"
    /// hits ground and building, "building" hits building only, and any other target, such as
    /// "air", gives false.
    /// </summary>
    public bool MatchTargetAndType(string target, string type)
    {
        if (type == string.Empty)
        {
            return false;
        }
        if (target == "all")
        {
            return true;
        }
        if (target == TYPE_GROUND)
        {
            if (type == TYPE_BUILDING ||
                type == TYPE_GROUND)
            {
                return true;
            }
        }
        if (target == TYPE_BUILDING &&
            type == TYPE_BUILDING)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Two-sided battle with no AI on either side.
    /// </summary>
    public void StartBattle(double utcServerStartTimeMs, Army army1, Army army2, string player1Id, string player2Id)
    {
        _bots[BOT1] = null;
        _bots[BOT2] = null;
        Start(utcServerStartTimeMs, 
            army1, army2, 
            player1Id, player2Id);
    }

    /// <summary>
    /// Player against an AI seated as player index 1, whose army becomes the second army; the AI
    /// constructor's second argument is 2 in the tutorial, 3 while numberGame is 0 to 2, and 1
    /// afterwards.
    /// </summary>
    public void StartBattle(double utcServerStartTimeMs, Army army1, string player1Id, string player2Id)
    {

        if (BaseProfile.instance.tutorial)
        {
            _bots[BOT1] = new AI(1, 2);
        }
        else if (BaseProfile.instance.numberGame < 3)
        {
            _bots[BOT1] = new AI(1, 3);
        }
        else
        {
            _bots[BOT1] = new AI(1, 1);
        }

        _bots[BOT2] = null;

        Start(utcServerStartTimeMs, 
            army1, _bots[BOT1].army, 
            player1Id, player2Id);
    }

    /// <summary>
    /// Like the overload above without the early-games case, and with the opponent id set to "0",
    /// the text of PLAYER1.
    /// </summary>
    public void StartBattle(double utcServerStartTimeMs, Army army1, string player1Id)
    {
        if (BaseProfile.instance.tutorial)
        {
            _bots[BOT1] = new AI(1, 2);
        }
        else
        {
            _bots[BOT1] = new AI(1, 1);
        }

        _bots[BOT2] = null;

        Start(utcServerStartTimeMs, 
            army1, _bots[BOT1].army, 
            player1Id, PLAYER1.ToString());
    }

    /// <summary>
    /// AI against AI, with player ids "0" and "1".
    /// </summary>
    public void StartBattle(double utcServerStartTimeMs)
    {
        _bots[BOT1] = new AI(0, 1);
        _bots[BOT2] = new AI(1, 1);
        Start(utcServerStartTimeMs, 
            _bots[BOT1].army, _bots[BOT2].army, 
            PLAYER1.ToString(), PLAYER2.ToString());
    }

    /// <summary>
    /// Remaining seconds: 180 minus elapsed before extra time and 240 minus elapsed after it, e.g.
    /// 40 at 200 s of a tied battle; before the timer runs it reports the full 180.
    /// </summary>
    public float GetBattleLastTime()
    {
        if (_gameTimer.IsBattleStarted)
        {   
            return (extra_time_used ? (BATTLE_DURATION + EXTRA_TIME) : BATTLE_DURATION) - _gameTimer.GetBattleTime();
        }
        else 
        {
            return BATTLE_DURATION;
        }
    }

    /// <summary>
    /// Oil earned from elapsed time, the same for both players: one unit per 4 seconds, and twice
    /// as fast past oil_count, so at 140 s the raw 35 exceeds 30 by 5 and gives 40.
    /// </summary>
    private float TotalOil()
    {
        if (_gameTimer.IsBattleStarted)
        {
            float time = _gameTimer.GetBattleTime();
            float res = (time / OIL_TIME);
            if (res > oil_count)
            {
                res = res + (res - oil_count); //2 times speed
            }
            return res;
        }
        else {
            return 0;
        }
        
    }

    /// <summary>
    /// Balance is timed income plus start oil minus spent and lost oil. Any excess over MAX_OIL is
    /// written into _lostOil, so income beyond the cap is gone for good: at 24 s with nothing
    /// spent, 6 + 5 = 11 sets lost oil to 1 and returns 10. UpdateBattle calls it for both players
    /// on each update, which keeps the lost amount current.
    /// </summary>
    public float GetPlayerOil(int p)
    {
        if (_gameTimer.IsBattleStarted)
        {
            if (TotalOil() + _startOil[p] - _spentOil[p] - _lostOil[p] > MAX_OIL)
            {
                _lostOil[p] = TotalOil() + _startOil[p] - _spentOil[p] - MAX_OIL;
            }

            return TotalOil() + _startOil[p] - _spentOil[p] - _lostOil[p];
        }
        else
        {
            return 0;
        }

    }

    /// <summary>
    /// Classifies a unit for the side lists: the main tower is ALL_SIDE, air units split into
    /// LEFT_CENTER_SIDE or RIGHT_CENTER_SIDE by x against 10, units within 2.5 in x and 1.5 in y of
    /// the rock are CENTER_SIDE, and the rest are LEFT_SIDE or RIGHT_SIDE. Ground units thus never
    /// get the two centre-split codes.
    /// </summary>
    public int GetSide(UnitInfo unit)
    {
        //Centered though no center at all
        if (unit.cardInfo.name == "main")
        {
            return ALL_SIDE;
        }

        if (unit.cardInfo.type == TYPE_AIR)
        {
            //left or right for flyers
            return unit.position.x < PLAYER1_MAIN_TOWER.x ? LEFT_CENTER_SIDE : RIGHT_CENTER_SIDE;
        }

        if ((Mathf.Abs(unit.position.x - ROCK.x) <= 2.5f) && (Mathf.Abs(unit.position.y - ROCK.y) <= 1.5f))
        {
            return CENTER_SIDE;
        }
        return unit.position.x < PLAYER1_MAIN_TOWER.x ? LEFT_SIDE : RIGHT_SIDE;
    }

    /// <summary>
    /// Charges the card's own cost.
    /// </summary>
    public void MakeMove(CardMove move)
    {
        MakeMove(move, move.card.cost);
    }

    /// <summary>
    /// Records the move, charges cost to the mover's spent oil and registers every non-null unit; a
    /// zero cost still adds units but leaves the usage statistics alone, and statistics use only
    /// the first unit's card. Moves by player index 1 (BOT2) also go to MyGame.CreateBot before
    /// their units are added.
    /// </summary>
    public void MakeMove(CardMove move, int cost)
    {
        _moves.Add(move);
        _spentOil[move.playerIndex] += cost;
        if (cost > 0)
        {
            AddCardStat(move.units[0]);
        }
        if (move.playerIndex == BOT2)
        {
            MyGame.instance.CreateBot(move);
        }
        for (int k = 0; k < move.units.Count; k++)
        {
            if (move.units[k] != null)
            {
                AddUnit(move.units[k]);
            }
        }
    }

    /// <summary>
    /// Counts one more use of the unit's card; a card not found in the owner's statistics by id and
    /// level is ignored.
    /// </summary>
    private void AddCardStat(UnitInfo unit)
    {
        CardStat card_stat = FindCardStat(unit.playerIndex, unit.cardInfo);
        if (card_stat != null)
        {
            card_stat.IncUsageCount();
        }
    }

    /// <summary>
    /// Linear search returning the first entry that matches both id and level, or null.
    /// </summary>
    private CardStat FindCardStat(int playerIndex, CardInfo card)
    {
        for (int i = 0; i < _stat[playerIndex].Count; ++i)
        {
            if (_stat[playerIndex][i].id == card.id &&
                _stat[playerIndex][i].level == card.level)
            {
                return _stat[playerIndex][i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds one debug line per player listing each unit's card name and hp.
    /// </summary>
    private void ShowUnits()
    {
        string str = string.Empty;
        for (int i = 0; i < 2; ++i)
        {
            int j;
            str += "UNITS PLAYER " + i + ":";
            for (j = 0; j < _units[i].Count; ++j)
            {
                if (_units[i][j].IsTower)
                {
                    str += " " + _units[i][j].cardInfo.name + " " + _units[i][j].hp;
                }
                else
                {
                    str += " " + _units[i][j].cardInfo.name + " " + _units[i][j].hp;
                }
            }
            str += "\n";
        }
        Debug.Log(str);
    }

    public List<CardMove> GetMoves()
    {
        return _moves;
    }

    /// <summary>
    /// Per-update driver: reads both oil balances, which updates lost oil, ticks any AI, then
    /// checks end conditions. A score of 3 ends the battle at once; at 180 s unequal scores end it,
    /// a tie turns on extra time once, and with extra time on the battle ends at 240 s whatever the
    /// score.
    /// </summary>
    public void UpdateBattle()
    {
        float oil = GetPlayerOil(PLAYER1);
        float oil2 = GetPlayerOil(PLAYER2);
        if (_bots[BOT1] != null)
        {
            _bots[BOT1].UpdateMe();
        }
        if (_bots[BOT2] != null)
        {
            _bots[BOT2].UpdateMe();
        }
        if (_gameTimer.IsBattleStarted)
        {
            if((_gameTimer.GetBattleTime() >= EXTRA_OIL_TIME)&&(!extra_oil_mode))
            {
                extra_oil_mode = true;
                Debug.Log("OIL X2 SPEED");
            }

            if(Mathf.Max(_score[PLAYER1], _score[PLAYER2]) == 3)
            {
                StopBattle();
            }
            if (_gameTimer.GetBattleTime() >= BATTLE_DURATION) //STOP ON 3 minutes
            {
                if (_score[PLAYER1] != _score[PLAYER2])
                {
                    StopBattle();
                }
                else if (!extra_time_used)
                {
                    extra_time_used = true;
                    Debug.Log("EXTRA TIME IS USED");
                }

                if (extra_time_used && (_gameTimer.GetBattleTime() >= BATTLE_DURATION + EXTRA_TIME))
                {
                    StopBattle();
                }
            }
        }
    }

    public int GetPlayerScore(int playerIndex)
    {
        return _score[playerIndex];
    }

    /// <summary>
    /// Returns 1, -1 or 0 as the player's score is above, below or equal to the opponent's.
    /// </summary>
    public int IsPlayerWins(int playerIndex)
    {
        if (_score[playerIndex] > _score[1 - playerIndex])
        {
            return 1;
        }
        else if (_score[playerIndex] < _score[1 - playerIndex])
        {
            return -1;
        }
        return 0;
    }

    /// <summary>
    /// Stops the timer, copies scores to MyGame, hides the battle UI, cancels tweens and sounds and
    /// schedules the finish screen. The timer text is saved first and restored at the end, so the
    /// shown time is what it was before these calls. Results go to analytics and SendBattleResult
    /// outside the tutorial, or in the tutorial only while numberGame is 0.
    /// </summary>
    private void StopBattle()
    {
        string timeTextCopy = MyGame.instance.Timer.text;
        _gameTimer.StopBattleTimer();
        MyGame.instance.levelStars = GetPlayerScore(PLAYER1);
        MyGame.instance.levelStars2 = GetPlayerScore(PLAYER2);
        MyGame.instance.FieldAll.SetActive(false);
        MyGame.instance.bottleSlider.gameObject.SetActive(false);
        if (MyGame.instance.cancelTutorialBtn != null)
        {
            MyGame.instance.cancelTutorialBtn.gameObject.SetActive(false);
        }
        LeanTween.cancelAll(false);
        MyGame.instance.InvokeFinish(1, IsPlayerWins(PLAYER1));
        Debug.Log("BATTLE IS FINISHED");
        Debug.Log("_players[PLAYER1] " + _players[PLAYER1]);
        Debug.Log("_players[PLAYER2] " + _players[PLAYER2]);
        NTSound.StopAll();
        isBattleFinished = true;
        MyGame.instance.Timer.text = timeTextCopy;

        
        if (BaseProfile.instance.tutorial)
        {
            AnalytiAll.EventManager.LogEvent("Complete Tutorial",
                Main.toDictionary((_score[PLAYER1] > _score[PLAYER2] ? "win" : "lose"), "score: " + _score[PLAYER1] + ":" + _score[PLAYER2])
            );
        }

        if (!BaseProfile.instance.tutorial || (BaseProfile.instance.tutorial && BaseProfile.instance.numberGame == 0))
        {
            if (_score[PLAYER1] > _score[PLAYER2])
            {
                AnalytiAll.EventManager.LogEvent("Win Battle");
            }
            else if (_score[PLAYER1] == _score[PLAYER2])
            {
                AnalytiAll.EventManager.LogEvent("Draw Battle");
            }
            else
            {
                AnalytiAll.EventManager.LogEvent("Lose Battle");
            }
            MyGame.instance.SendBattleResult(_players[PLAYER1], _players[PLAYER2], _score[PLAYER1], _score[PLAYER2], _stat[PLAYER1], _stat[PLAYER2]);
        }
    }

    /// <summary>
    /// Returns just the start when the target is already within range; otherwise converts both ends
    /// to grid points, asks PathFinder using the current weight grid and converts the returned
    /// points back to world positions.
    /// </summary>
    public List<Vector2> FindPath(Vector2 start, Vector2 finish, float range)
    {
        List<Vector2> path = new List<Vector2>();
        if (Vector2.Distance(start, finish) <= range)
        {
            path.Add(start);
            return path;
        }
        List<Point> points = pf.FindPath(pf.Vector2ToPoint(start), pf.Vector2ToPoint(finish), range, GetWeights());
        
        for (int i = 0; i < points.Count; ++i)
        {
            path.Add(pf.PointToVector2(points[i]));
        }
        return path;
    }
    
    /// <summary>
    /// Fine grid of path costs, the static weights from MyGame plus unit crowding;
    /// lastWeightUpdateTime stays -1 until the first build.
    /// </summary>
    private int[][] weights;
    private double lastWeightUpdateTime = -1;
    
    /// <summary>
    /// Returns the grid after a rebuild that the timeout may skip, so callers can get weights up to
    /// 30 ms old.
    /// </summary>
    private int[][] GetWeights()
    {
        UpdateWeights();
        return weights;
    }

    
    /// <summary>
    /// Weights are rebuilt only when more than 30 ms of global time have passed since the last
    /// rebuild, or on first use.
    /// </summary>
    private bool isWeightsTimeout()
    {
        return (lastWeightUpdateTime < 0) || (_gameTimer.GetGlobalTimeMs() - lastWeightUpdateTime > 30);
    }
    
    /// <summary>
    /// Allocates the grid on the first build only. Each build copies the coarse MyGame weights so
    /// every coarse cell covers FIELD_SCALE by FIELD_SCALE fine cells (fine [i][j] reads coarse [i
    /// / 2, j / 2]), then adds both players' units on top.
    /// </summary>
    private void UpdateWeights()
    {        
        if (isWeightsTimeout())
        {
            int rows = FIELD_SIZE.r * FIELD_SCALE;
            int cols = FIELD_SIZE.c * FIELD_SCALE;
            if (lastWeightUpdateTime == -1)
            {                      
                weights = new int[rows][];
                for (int i = 0; i < rows; ++i)
                {
                    weights[i] = new int[cols];
                    for (int j = 0; j < cols; ++j)
                    {
                        weights[i][j] = 0;
                    }
                }                
            }            
            for (int i = 0; i < rows; ++i)
            {
                for (int j = 0; j < cols; ++j)
                {
                    weights[i][j] = MyGame.instance.weights[i / FIELD_SCALE, j / FIELD_SCALE];
                }
            }
            FillPlayerUnitsWeight(rows, cols, _units[PLAYER1]);
            FillPlayerUnitsWeight(rows, cols, _units[PLAYER2]);
            lastWeightUpdateTime = _gameTimer.GetGlobalTimeMs();
        }
    }

    /// <summary>
    /// Adds crowding cost for ground units and buildings, while air units add none. The main tower
    /// (cardId below 0) spreads over radius 2.5, cards 1, 4 and 5 only over their own cell, and
    /// others over radius 2. Cells within the radius get hp / (200 * (distance + 1)), truncated:
    /// for 1000 hp that is 5 at the centre, 2 at distance 1 and 1 at distance 2.
    /// </summary>
    private void FillPlayerUnitsWeight(int rows, int cols, List<UnitInfo> units)
    {
        for (int i = 0; i < units.Count; ++i)
        {
            UnitInfo unit = units[i];
            float unitRadius = 2f;
            int radius = 1;
            if (unit.cardInfo.type == TYPE_GROUND ||
                unit.cardInfo.type == TYPE_BUILDING)
            {
                if (unit.cardId < 0)
                {
                    //main is big
                    unitRadius = 2.5f;
                }
                else if (unit.cardId == 1 || unit.cardId == 4 || unit.cardId == 5)
                {
                    // it is small
                    unitRadius = 0f;
                }
                radius = Mathf.CeilToInt(unitRadius);
                Point unitPos = pf.Vector2ToPoint(unit.position);
                Point cellPos = new Point(0, 0);
                if (radius == 0)
                {
                    // A zero-radius unit adds a flat 2 to its own cell, only when unit.unit exists
                    // and HasPalce returns true.
                    if (unit != null && unit.unit != null && unit.unit.HasPalce())
                    {
                        weights[unitPos.r][unitPos.c] += 2;
                    }
                }
                else
                {
                    // Scans the bounding square of side 2 * radius + 1 and keeps only in-grid
                    // cells within unitRadius, so the corners are skipped.
                    for (int rowIndex = unitPos.r - radius; rowIndex <= unitPos.r + radius; ++rowIndex)
                    {
                        for (int colIndex = unitPos.c - radius; colIndex <= unitPos.c + radius; ++colIndex)
                        {
                            cellPos.r = rowIndex;
                            cellPos.c = colIndex;
                            float cellDist = Point.Distance(unitPos, cellPos);
                            if (cellPos.r >= 0 && cellPos.r < rows &&
                                cellPos.c >= 0 && cellPos.c < cols &&
                                cellDist <= unitRadius)
                            {
                                weights[cellPos.r][cellPos.c] += (int)(unit.cardInfo.hp / (200 * (cellDist + 1)));
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns pos's own cell when it is inside the grid, free in the PathFinder map and weighted 5
    /// or less; otherwise searches the 9 by 9 square around it for the closest such cell, keeping
    /// the first one found in row order on ties. If none qualifies, the original cell is returned
    /// as it is.
    /// </summary>
    public Vector2 GetNearestEmptyPosition(Vector2 pos)
    {        
        int rows = FIELD_SIZE.r * FIELD_SCALE;
        int cols = FIELD_SIZE.c * FIELD_SCALE;
        Point p = pf.Vector2ToPoint(pos);
        UpdateWeights();
        Point resP = new Point(p.r, p.c);
        if (resP.r >= 0 && resP.r < rows && resP.c >= 0 && resP.c < cols && pf.map[resP.r][resP.c] == 0 && weights[resP.r][resP.c] <= 5)
        {
            return pf.PointToVector2(resP);
        }

        int radius = 4;
        // 100 exceeds the largest distance in the square, about 5.66, so any qualifying cell
        // replaces it.
        float minDist = 100;
        Point cellPos = new Point(0, 0);
        for (int rowIndex = p.r - radius; rowIndex <= p.r + radius; ++rowIndex)
        {
            for (int colIndex = p.c - radius; colIndex <= p.c + radius; ++colIndex)
            {
                cellPos.r = rowIndex;
                cellPos.c = colIndex;
                float cellDist = Point.Distance(p, cellPos);
                if (cellPos.r >= 0 && cellPos.r < rows &&
                    cellPos.c >= 0 && cellPos.c < cols &&
                    pf.map[cellPos.r][cellPos.c] == 0 && cellDist < minDist &&
                    weights[cellPos.r][cellPos.c] <= 5)
                {
                    resP.r = cellPos.r;
                    resP.c = cellPos.c;
                    minDist = cellDist;
                }
            }
        }
        return pf.PointToVector2(resP);
    }

    /// <summary>
    /// Narrower than the rock box in GetSide: within 2 in x and 1 in y of (10, 14).
    /// </summary>
    public bool IsInCenter(Vector2 pos)
    {
        return (Mathf.Abs(pos.x - ROCK.x) <= 2) &&
            (Mathf.Abs(pos.y - ROCK.y) <= 1);
    }

    /// <summary>
    /// A unit on the rock is treated as one cell further along y, e.g. (10, 14) becomes (10, 15);
    /// CenterExtraRange gives it 1 extra range.
    /// </summary>
    public Vector2 CenterPosCorrection(Vector2 pos)
    {
        if (IsInCenter(pos))
        {
            return new Vector2(pos.x, pos.y + 1);
        }
        return pos;
    }
    public float CenterExtraRange(Vector2 pos)
    {
        return IsInCenter(pos) ? 1 : 0;
    }

    /// <summary>
    /// Stores the start time and card in the slot of the card's country, replacing and restarting
    /// any power-up already there.
    /// </summary>
    public void StartPowerUp(int playerIndex, CardInfo card)
    {
        int n = GetCountry(card.country);
        _powerups[playerIndex][n] = _gameTimer.GetBattleTime();
        _powerupsInfo[playerIndex][n] = card;
    }

    /// <summary>
    /// Fraction of the 20-second duration elapsed, e.g. 0.25 five seconds after start, or -1 when
    /// inactive; expired slots are cleared first, so values stay within 0 to 1.
    /// </summary>
    public float GetPowerUpStatus(int playerIndex, string country)
    {
        int n = GetCountry(country);
        RefreshPowerUps();
        if (_powerups[playerIndex][n] < 0)
        {
            return -1;
        }
        float time = _gameTimer.GetBattleTime();
        return (time - _powerups[playerIndex][n]) / POWERUP_DURATION;
    }

    /// <summary>
    /// Returns 1 when the given country's slot holds a start time above 0 and the unit's card is of
    /// that same country, else 0.
    /// </summary>
    public int GetPowerUpState(UnitInfo info, string country)
    {
        int n = GetCountry(info.cardInfo.country);
        int n2 = GetCountry(country);
        RefreshPowerUps();
        if ((_powerups[info.playerIndex][n2] > 0) &&
            (n2 == n))
        {
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// Move power-up from the GERMANY slot: SPEED_SCALE times 1 + speed / 100, so speed 20 gives
    /// 1.2 * 0.5 = 0.6, else plain 0.5. It applies when the country is unknown or maps to that
    /// slot. The card is read before RefreshPowerUps, but an expired slot is reset to -1 there and
    /// the check below falls back to the default.
    /// </summary>
    public float SpeedFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;
        CardInfo card = _powerupsInfo[playerIndex][MOVE_POWER];
        if (card != null)
        {
            res = 1.0f + card.speed / 100.0f;
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == MOVE_POWER)
        {
            if (_powerups[playerIndex][MOVE_POWER] >= 0)
            {
                return res * SPEED_SCALE;
            }
        }
        return SPEED_SCALE;
    }

    /// <summary>
    /// Also from the move slot: returns 1 / (1 + hit_speed / 100), so hit_speed 25 gives 0.8, else
    /// 1.
    /// </summary>
    public float HitSpeedFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;
        CardInfo card = _powerupsInfo[playerIndex][MOVE_POWER];
        if (card != null)
        {
            res = 1.0f / (1.0f + card.hit_speed / 100.0f);
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == MOVE_POWER)
        {
            if (_powerups[playerIndex][MOVE_POWER] >= 0)
            {
                return res;
            }
        }
        return 1;
    }

    /// <summary>
    /// Damage multiplier from the USA slot: damage 50 gives 1.5, else 1.
    /// </summary>
    public float DamageFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;
        CardInfo card = _powerupsInfo[playerIndex][POWERUP];
        if (card != null)
        {
            res = 1.0f + card.damage / 100.0f;
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == POWERUP)
        {
            if (_powerups[playerIndex][POWERUP] >= 0)
            {
                return res;
            }
        }
        return 1;
    }

    /// <summary>
    /// Range multiplier from the USSR slot: range 10 gives 1.1, else 1.
    /// </summary>
    public float RangeFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;
        CardInfo card = _powerupsInfo[playerIndex][DEFENSE];
        if (card != null)
        {
            res = 1.0f + card.range / 100.0f;
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == DEFENSE)
        {
            if (_powerups[playerIndex][DEFENSE] >= 0)
            {
                return res;
            }
        }
        return 1;
    }

    /// <summary>
    /// Area radius multiplier from the same USA slot as DamageFactor.
    /// </summary>
    public float AreaFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;
        CardInfo card = _powerupsInfo[playerIndex][POWERUP];
        if (card != null)
        {
            res = 1.0f + card.area_radius / 100.0f;
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == POWERUP)
        {
            if (_powerups[playerIndex][POWERUP] >= 0)
            {
                return res;
            }
        }
        return 1;
    }
    /// <summary>
    /// Returns 1 / (1 + hp / 100) from the USSR slot, so hp 100 gives 0.5, else 1.
    /// </summary>
    public float DefenseFactor(int playerIndex, string country)
    {
        int n = GetCountry(country);
        float res = 1;

        CardInfo card = _powerupsInfo[playerIndex][DEFENSE];
        if (card != null)
        {
            res = 1.0f / (1.0f + card.hp / 100.0f);
        }
        RefreshPowerUps();
        if (n == ALL_COUNTRIES || n == DEFENSE)
        {
            if (_powerups[playerIndex][DEFENSE] >= 0)
            {
                return res;
            }
        }
        return 1;
    }

    /// <summary>
    /// Clears every slot whose power-up started strictly more than 20 seconds ago; each power-up
    /// query calls it, so expiry needs no timer of its own.
    /// </summary>
    private void RefreshPowerUps()
    {
        float time = _gameTimer.GetBattleTime();
        for (int i = PLAYER1; i <= PLAYER2; ++i)
        {
            for (int j = 0; j < COUNTRIES_COUNT; ++j)
            {
                if ((_powerups[i][j] >= 0) && (time - _powerups[i][j] > POWERUP_DURATION))
                {
                    _powerups[i][j] = -1;
                    _powerupsInfo[i][j] = null;
                }
            }
        }
    }

    /// <summary>
    /// Exact, case-sensitive match on the three country strings; anything else, including an empty
    /// string, maps to ALL_COUNTRIES.
    /// </summary>
    private int GetCountry(string country)
    {
        if (country == USA_COUNTRY)
        {
            return USA;
        }
        if (country == USSR_COUNTRY)
        {
            return USSR;
        }
        if (country == GERMANY_COUNTRY)
        {
            return GERMANY;
        }
        return ALL_COUNTRIES;
    }
}

/*
 * Base behaviour for battle units. It holds the stats copied from the unit's card, the opposing
 * units, the current target and the spawn countdown. Assigning unitInfo runs init at once. Update
 * then shows the exit timer until the born time is reached, and only then sets isInited.
 * isAvailable needs that flag, the unit being alive, and the battle still running. Subclasses
 * override init, Update, ClearCells and the animation hooks.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// Class for FleetUnits and DefUnits!!
/// </summary>
public class Unit: MonoBehaviour {
    [Header("_______{Unit_Class}______________", order = 0)]

    [Header("_[Main] {Unit_Class}", order = 1)]

    //main (sprites, animations)
    public SpriteRenderer selfSprite;
    [SerializeField] protected bool hasCannon = false;
    protected bool isMoving = false;


    [Header("_[Animations] {Unit_Class}")]
    public Animator selfAnimation;
    public Animator headAnimation;
    public ParticleSystem[] fireAnimation;

    [Header("_[Exit timer] {Unit_Class}")]

    public Image exitTimer;
    // hiển thị mũi têen quay
    public GameObject exitArrow;


    protected List<UnitInfo> _units;
    protected UnitInfo _unitInfo;

    /// <summary>
    /// ESSENCE TARGET for thig unit!!!
    /// </summary>
    protected UnitInfo activeTarget;

    private string _name;
    private int _side;
    private int _cost;
    private int _count;
    private int _level;
    private string _type;
    private string _target;
    private float _speed;
    private float _hit_speed;
    private int _damage;
    private float _range;

    protected bool isInited = false;
    protected bool isAlive = false;

    protected List<NTSound> attackSound = new List<NTSound>();
    protected List<NTSound> moveSound = new List<NTSound>();


    private bool firstTime = true;

    //get, set ---------------------------------------------------------------------

    public string name
    {
        get { return _name; }
        set { _name = value; }
    }

    public int side
    {
        get { return _side; }
        set { _side = value; }
    }

    public int cost
    {
        get { return _cost; }
        set { _cost = value; }
    }

    public int count
    {
        get { return _count; }
        set { _count = value; }
    }

    public int level
    {
        get { return _level; }
        set { _level = value; }
    }

    public string type
    {
        get { return _type; }
        set { _type = value; }
    }

    public string target
    {
        get { return _target; }
        set { _target = value; }
    }

    public float speed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    public float hit_speed
    {
        get { return _hit_speed; }
        set { _hit_speed = value; }
    }

    public int damage
    {
        get { return _damage; }
        set { _damage = value; }
    }

    public float range
    {
        get { return _range; }
        set { _range = value; }
    }

    /// <summary>
    /// Setting this runs init immediately, so BattleManager must already be able to resolve the
    /// unit's side and opponents.
    /// </summary>
    public UnitInfo unitInfo
    {
        get
        {
            return _unitInfo;
        }
        set
        {
            _unitInfo = value;
            init();
        }
    }

    //Mono ---------------------------------------------------------------------
    public virtual void init()
    {
        name = _unitInfo.cardInfo.name;
        side = BattleManager.instance.GetSide(unitInfo);
        level = _unitInfo.cardInfo.level;
        range = _unitInfo.cardInfo.range;

        isAlive = true;
        GetUnits();
    }

    public bool isAvailable
    {
        get
        {
            return isInited && isAlive && !BattleManager.instance.isBattleFinished;
        }
    }

    protected virtual void GetUnits()
    {
        // Players are indexed 0 and 1, so 1 - playerIndex picks the opponent. Troops calls this
        // again every frame.
        _units = BattleManager.instance.GetPlayerUnits(1 - unitInfo.playerIndex, side);
    }

    protected virtual void KillUnit(float delay = 1f) {
        // The unit is marked dead before the manager is told, so it stops acting at once. The
        // GameObject stays for the delay, 1 s by default, before it is destroyed.
        isAlive = false;
        ClearCells();
        BattleManager.instance.KillUnit(unitInfo);
        // The opponent's score label is refreshed because the kill counts for them.
        MyGame.instance.Score[1 - unitInfo.playerIndex].text = "" + BattleManager.instance.GetPlayerScore(1 - unitInfo.playerIndex);
        GameObject.Destroy(gameObject, delay);
    }

    protected virtual void ClearCells()
    {
    }

    public virtual void Start()
    {
        animFireStop();
        animSelfStop();
    }

    public virtual void Update()
    {
        
        if (firstTime)
        {
            // Milliseconds since the born time, negative while waiting. A unit born 1500 ms ahead
            // gives -1500 and a timer value of 1.5.
            float timer = (float)(GameTimer.instance.GetGlobalTimeMs() - unitInfo.bornGlobalTimeMs);

            if (timer < 0)
            {
                // fillAmount and the arrow expect the remaining time in seconds, negated to be
                // positive.
                updateExitTimer(-timer / 1000);
            }
            else
            {
                endExitTimer();
                // Runs once: after this the unit counts as inited and the countdown check is
                // skipped.
                isInited = true;
                firstTime = false;
            }
        }
    }

    protected virtual void updateExitTimer(float val)
    {
        if(exitTimer != null)
        {
            if (!exitTimer.gameObject.activeSelf)
            {
                exitTimer.gameObject.SetActive(true);
            }
            exitTimer.fillAmount = val;
            if(exitArrow != null)
            {
                // The arrow turns a full circle per second left: 0.25 s gives -90 degrees.
                exitArrow.transform.localRotation = Quaternion.Euler(0, 0, -val * 360);
            }
        }
    }

    protected virtual void endExitTimer()
    {
        if (exitTimer != null)
        {
            exitTimer.gameObject.SetActive(false);
        }
    }

    protected bool targetIsAvailable
    {
        get
        {
            // True only for a target whose unit is a Destroyable that is itself available.
            if (activeTarget == null) return false;
            Destroyable destroyable = activeTarget.unit as Destroyable;
            if(destroyable != null && destroyable.isAvailable)
            {
                return true;
            }
            return false;
        }
    }




    public virtual void animFirePlay() { }

    public virtual void animFireStop() { }

    public virtual void animSelfPlay() { }

    public virtual void animSelfStop() { }

    /// <summary>
    /// Troops overwrites this each frame. Units that never change it keep true.
    /// </summary>
    protected bool _hasPlace = true;

    public bool HasPalce()
    {
        return _hasPlace;
    }
}

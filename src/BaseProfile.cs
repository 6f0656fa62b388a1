/*
 * Keeps the player's persistent profile in PlayerPrefs behind one lazily created shared instance,
 * so each property reads or writes its key on every access instead of caching it. Setters write
 * the key and then call Save. The gold, metal, game count, experience, rating and garage setters
 * also raise InterfaceValuesChanged so listeners can refresh shown values. Level and in-level
 * experience are derived from the stored total experience through a table of running totals that
 * is built on first use.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaseProfile
{
    private static BaseProfile _instance;

    private Deck _playersDeck;

    /// <summary>
    /// Experience needed to go from each level to the next: level 1 needs 20, level 2 needs 50
    /// more, and so on. Its 13 entries give levels 1 to 14.
    /// </summary>
    public static int[] expToNextLevel = { 20, 50, 100, 200, 400, 1000, 2000, 5000, 10000, 30000, 40000, 80000, 100000 };
    /// <summary>
    /// Running totals of expToNextLevel. It stays null until the level getter first fills it, and
    /// trunkExp indexes it afterwards.
    /// </summary>
    private static int[] expToNextLevelCumulative = null;

    /// <summary>
    /// The instance is created on first access and never replaced, so every caller shares one
    /// profile.
    /// </summary>
    public static BaseProfile instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new BaseProfile();
            }
            return _instance;
        }
    }

    public Deck playersDeck
    {
        get
        {
            if (_playersDeck == null)
            {
                _playersDeck = new Deck();
            }
            return _playersDeck;
        }
    }

    public bool firstLaunch
    {
        get
        {
            // Reading this consumes the flag. A missing key counts as true, and that first read
            // stores 0, so later reads return false until the setter stores true. The getter does
            // not call Save.
            bool first = PlayerPrefs.GetInt("firstLaunch", 1) == 1;
            if (first)
                PlayerPrefs.SetInt("firstLaunch", 0);
            return first;
        }
        set
        {
            PlayerPrefs.SetInt("firstLaunch", value ? 1 : 0);
            Save();
        }
    }

    public bool firstApplicationLaunch
    {
        //Первый запуск приложения
        get
        {
            // A missing key counts as a first launch. No member of this class writes this key or
            // the firstGameLaunch key.
            return PlayerPrefs.GetInt("firstApplicationLaunch", 1) == 1;
        }
    }

    public bool firstGameLaunch
    {
        //Первый запуск игры (из меню)
        get
        {
            return PlayerPrefs.GetInt("firstGameLaunch", 1) == 1;
        }
    }

    public string uniqueid
    {
        get
        {
            // The id is returned only when its hash equals the value the setter stored beside it.
            // A missing id or a mismatch yields null.
            string res = PlayerPrefs.GetString("uniqueid", null);
            if (res == null)
                return res;
            int secureiid = PlayerPrefs.GetInt("secureid", 0);
            if (res.GetHashCode() == secureiid)
                return res;
            return null;
        }
        set
        {
            PlayerPrefs.SetString("uniqueid", value);
            PlayerPrefs.SetInt("secureid", (value == null) ? 0 : value.GetHashCode());
            Debug.Log(value);
            Save();
        }
    }

    public int gold
    {
        get
        {
            // A missing key reads as -1, which tells a never-stored value apart from zero. Metal,
            // numberGame, exp and rating use the same default.
            return PlayerPrefs.GetInt("GOLD", -1);
        }
        set
        {
            PlayerPrefs.SetInt("GOLD", value);
            InterfaceValuesChanged();
            Save();
        }
    }
    public int metal
    {
        get
        {
            return PlayerPrefs.GetInt("METALL", -1);
        }
        set
        {
            PlayerPrefs.SetInt("METALL", value);
            InterfaceValuesChanged();
            Save();
        }
    }
    public int numberGame
    {
        get
        {
            return PlayerPrefs.GetInt("numberGame", -1);
        }
        set
        {
            PlayerPrefs.SetInt("numberGame", value);
            InterfaceValuesChanged();
            Save();
        }
    }

    public int exp //всего опыта набрано
    {
        get
        {
            return PlayerPrefs.GetInt("XP", -1);
        }
        set
        {
            PlayerPrefs.SetInt("XP", value);
            InterfaceValuesChanged();
            Save();
        }
    }
    public int rating
    {
        get
        {
            return PlayerPrefs.GetInt("RATING", -1);
        }
        set
        {
            PlayerPrefs.SetInt("RATING", value);
            InterfaceValuesChanged();
            Save();
        }
    }
    public int level //уровень можета
    {
        get
        {
            int exp = this.exp; //опыт
            // Entry i holds the sum of thresholds 0 through i, giving 20, 70, 170, 370 and so on.
            if (expToNextLevelCumulative == null)
            {
                expToNextLevelCumulative = new int[expToNextLevel.Length];
                for (int i = 0; i < expToNextLevelCumulative.Length; ++i)
                {
                    for (int j = 0; j < i + 1; ++j)
                    {
                        expToNextLevelCumulative[i] += expToNextLevel[j];
                    }
                }
            }
            // The level is one more than the number of totals already reached. Exp 60 reaches 20
            // but not 70, so the loop stops at index 1 and returns 2. Exp at or past the last
            // total gives 14, and the default -1 gives 1.
            for (int i = 0; i < expToNextLevelCumulative.Length; ++i)
            {
                if (exp < expToNextLevelCumulative[i])
                {
                    return i + 1;
                }
            }
            return expToNextLevelCumulative.Length + 1;
        }
    } //вислчисление уровень по имеющемуся опыту
    public int trunkExp //опыт набраный ловится в рамках игры, без учета прошлых уровней
    {
        get
        {
            // Reading level first also builds the table indexed below. At level 1 there is no
            // earlier total, so all exp counts.
            if (level < 2)
                return exp;
            // This subtracts the total needed to reach the current level: exp 60 at level 2 gives
            // 60 - 20 = 40.
            return exp - expToNextLevelCumulative[level - 2];
        }
    }
    public int currentSet
    {
        get
        {
            return PlayerPrefs.GetInt("currentSet", 0);
        }
        set
        {
            PlayerPrefs.SetInt("currentSet", value);
            Save();
        }
    }
    public string playerName
    {
        get
        {
            return PlayerPrefs.GetString("playerName", "Player");
        }
        set
        {
            PlayerPrefs.SetString("playerName", value);
            Save();
        }
    }
    public bool tutorial
    {
        get
        {
            return PlayerPrefs.GetInt("tutorial", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("tutorial", value ? 1 : 0);
            Save();
        }
    }
    public bool loseGame
    {
        get
        {
            return PlayerPrefs.GetInt("loseGame", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("loseGame", value ? 1 : 0);
            Save();
        }
    }

    public bool GarageOrShop
    {
        get
        {
            return PlayerPrefs.GetInt("GarageOrShop", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("GarageOrShop", value ? 1 : 0);
            Save();
        }
    }

    public bool NoADS
    {
        get {
			return PlayerPrefs.GetInt("NoADS", 0) == 1;
        }
        set {
            PlayerPrefs.SetInt("NoADS", value ? 1 : 0);
            Save();
        }
    }
    public int countGarage
    {
        get
        {
            return PlayerPrefs.GetInt("countGarage", 0);
        }
        set
        {
            PlayerPrefs.SetInt("countGarage", value);
            InterfaceValuesChanged();
            Save();
        }
    }

    public delegate void InterfaceValuesChangedEvent();
    /// <summary>
    /// Starts with an empty handler so the setters can raise it without checking for subscribers.
    /// </summary>
    public event InterfaceValuesChangedEvent InterfaceValuesChanged = delegate { };

    public void Save()
    {
        // Flushes PlayerPrefs to disk, so each setter call costs a write.
        PlayerPrefs.Save();
    }
}

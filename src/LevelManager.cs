/// <summary>
/// Level the next game starts with.
/// </summary>
public class LevelManager
{
    static LevelManager _instance;

    public static LevelManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new LevelManager();
            }
            return _instance;
        }
    }

    /// <summary> -1 until a level is chosen; level 0 is the tutorial of the first launch. </summary>
    public int currentLevel = -1;
}

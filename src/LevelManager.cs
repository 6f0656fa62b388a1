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

    public int currentLevel;
}

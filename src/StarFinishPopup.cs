using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Finish popup content: the result and both scores; its button goes back to the Menu.
/// </summary>
public class StarFinishPopup : MonoBehaviour
{
    public Text resultText;
    public Text scoreText;
    public Text enemyScoreText;
    public Button menuButton;

    /// <summary>
    /// success is 1 for a win, 0 for a draw and -1 for a loss; a loss is remembered for the upgrade popup.
    /// </summary>
    public void Configure(int success, int stars, int enemyStars)
    {
        resultText.text = Localization.GetText(success > 0 ? "win" : (success < 0 ? "lose" : "draw"));
        scoreText.text = stars.ToString();
        enemyScoreText.text = enemyStars.ToString();
        if (success < 0)
        {
            BaseProfile.instance.loseGame = true;
        }
        menuButton.onClick.RemoveAllListeners();
        menuButton.onClick.AddListener(() => Main.instance.LoadScene(NTScene.Menu.ToString()));
    }
}

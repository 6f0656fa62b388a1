/*
 * Wires the main menu buttons: Play either sends a first-time player straight to the Game scene at
 * level 0 or follows the normal next-scene flow, and Settings opens the sound panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class Menu : Main
{
    public Button playButton;
    public Button settingsButton;

    public PopupPanel soundPanel;

    [Header("Menu")]
    public bool loadGameAtFirstLaunch = true;
    protected override void Start()
    {
        base.Start();


        playButton.onClick.AddListener(delegate
        {
            if (loadGameAtFirstLaunch && BaseProfile.instance.firstGameLaunch)
            {
                Debug.Log("first launch, loading Game");
                LevelManager.instance.currentLevel = 0;
                LoadSceneS(NTScene.Game.ToString(), false);

                // The name is captured as a string so the back action loads the scene that was
                // next when Play was pressed.
                string tempNextSceneName = nextScene.ToString();

                if (nextScene != NTScene.Game && nextScene != NTScene.Menu)
                {
                    // The back action loads that scene, then removes itself.
                    AddBackAction(() =>
                        {
                            UnityEngine.SceneManagement.SceneManager.LoadScene(tempNextSceneName);
                            RemoveBackAction();
                        });
                }
            } else
            {
                
                LoadNextScene(false);
                    
            }
        });
        settingsButton.onClick.AddListener(delegate
        {
            soundPanel.OpenPanel(false);
   
        });

    }

}

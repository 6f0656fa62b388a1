using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;

public enum NTScene
{
    Menu,
    LoadingPage,
    ModeSelect,
    Game,
    Dummy
}

/// <summary>
/// Base of the scene scripts: loads scenes straight or through the Dummy loading screen, and keeps the back stack
/// whose newest action the Escape key runs.
/// </summary>
public class Main : MonoBehaviour
{
    public static Main instance;

    /// <summary> Scene that LoadNextScene opens. Set in inspector </summary>
    public NTScene nextScene;

    static List<Action> backActions = new List<Action>();

    protected virtual void Awake()
    {
        instance = this;
    }

    protected virtual void Start()
    {
    }

    protected virtual void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && backActions.Count > 0)
        {
            backActions[backActions.Count - 1]();
        }
    }

    protected virtual void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// Loads the scene through the Dummy loading screen.
    /// </summary>
    public void LoadScene(string sceneName)
    {
        LoadSceneS(sceneName, true);
    }

    public void LoadSceneS(string sceneName, bool throughDummy)
    {
        if (throughDummy)
        {
            Dummy.sceneToLoad = sceneName;
            SceneManager.LoadScene(NTScene.Dummy.ToString());
        }
        else
        {
            SceneManager.LoadScene(sceneName);
        }
    }

    public void LoadNextScene(bool throughDummy)
    {
        LoadSceneS(nextScene.ToString(), throughDummy);
    }

    public static void AddBackAction(Action action)
    {
        backActions.Add(action);
    }

    public static void AddEmptyBackAction()
    {
        AddBackAction(() => { });
    }

    public static void RemoveBackAction()
    {
        if (backActions.Count > 0)
        {
            backActions.RemoveAt(backActions.Count - 1);
        }
    }

    /// <summary>
    /// One-entry parameter set for analytics events.
    /// </summary>
    public static Dictionary<string, string> toDictionary(string key, string value)
    {
        return new Dictionary<string, string> { { key, value } };
    }
}

/*
 * Runs a loading screen: music is muted, any shot images are revealed one at a time with a sound,
 * then the scene named in the static sceneToLoad is loaded while onProgressUpdate reports
 * progress. Scenes in the build load through SceneManager; other names are loaded from an asset
 * bundle, initializing AssetBundleManager first when it has no instance. sceneToLoad must be set
 * before Start runs, and OnDestroy restores the music volume saved in Start.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using TemplateExtensions;
using AssetBundles;

public class Dummy : Main
{
    #region Fields
	/// <summary>
	/// Progress from 0f to 1f.
	/// </summary>
	[Header("Dummy")]
	[Tooltip("Progress from 0f to 1f")]
	public UnityFloatEvent onProgressUpdate;

	public static string sceneToLoad;

	public float currentMusicValue;

    public Image[] shots;
    #endregion
    #region Methods
    protected override void Awake()
    {
        base.Awake();
        AddEmptyBackAction();
        if (shots != null && shots.Length > 0)
        {
            // Shots start hidden so that Animate can reveal them in order.
            for (int i = 0; i < shots.Length; i++)
            {
                shots[i].enabled = false;
            }
        }
    }

	protected override void Start()
	{
		base.Start();

        // The volume is saved here so OnDestroy can put it back after the load has run silent.
        currentMusicValue = NTMusic.volume;
        NTMusic.volume = 0f;

        // With no scene name, only the error is logged and nothing is loaded.
        if (sceneToLoad == null || sceneToLoad == string.Empty)
        {
            Debug.LogError("Bad scene name");
        }
        else
        {
            StartCoroutine(LoadNewLevel());
        } 
        
    }

    IEnumerator Animate()
    {
        yield return new WaitForSeconds(0.5f);

        for(int i = 0; i < shots.Length; i++)
        {
            shots[i].enabled = true;
            NTSound.PlayOneShot("ShotSound");
            // Each shot waits 0.15 to 0.2 seconds, so five shots take about 0.75 to 1 second
            // plus the 0.5 second lead-in.
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.15f, 0.2f));
        }

    }

    IEnumerator LoadNewLevel()
    {
        if(shots != null && shots.Length > 0)
        {
            yield return StartCoroutine(Animate());
        } else
        {
            // Without shots, loading starts after a single frame.
            yield return null;
        }

        // A scene in the build goes through SceneManager; anything else is taken from the asset
        // bundle named in PlayerPrefs.
        if (Application.CanStreamedLevelBeLoaded(sceneToLoad))
        {
            AsyncOperation asyncOperation = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneToLoad);
            while(!asyncOperation.isDone)
            {
                onProgressUpdate.Invoke(asyncOperation.progress);

                yield return null;
            }
        }
        else
        {
            // The bundle manifest must be set up before a level can be read from a bundle.
            if (AssetBundleManager.goInstanse == null)
            {
                yield return StartCoroutine(Initialize());
            }


            yield return StartCoroutine(InitializeLevelAsync(sceneToLoad, false));
        }
        // The async loop ends once isDone is true without reporting that last step, so completion
        // is sent explicitly here.
        onProgressUpdate.Invoke(1f);
    }

    /// <summary>
    /// Used as the onAnyAsyncOperation handler so that bundle loading feeds the same progress
    /// event.
    /// </summary>
    void SetSliderValue(float value)
    {
        onProgressUpdate.Invoke(value);
    }

    // Initialize the downloading url and AssetBundleManifest object.
    protected IEnumerator Initialize()
    {
        AssetBundleManager.SetSourceAssetBundleURL(LoginManager.assetsURL);
        var request = AssetBundleManager.Initialize();
        if (request != null)
            yield return StartCoroutine(request);
    }

    protected IEnumerator InitializeLevelAsync(string levelName, bool isAdditive)
    {
        // This is simply to get the elapsed time for this phase of AssetLoading.
        float startTime = Time.realtimeSinceStartup;

        // Load level from assetBundle.
        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(PlayerPrefs.GetString("sceneAssetBundle"), levelName, isAdditive);
        if (request != null)
        {
            // The handler is subscribed only while this request runs; removing it afterwards stops
            // later bundle operations from calling into this screen.
            AssetBundleManager.onAnyAsyncOperation += SetSliderValue;
            yield return StartCoroutine(request);
            AssetBundleManager.onAnyAsyncOperation -= SetSliderValue;
        }
        else
            yield break;

        // Calculate and display the elapsed time.
        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
    }

    protected override void OnDestroy()
	{
		base.OnDestroy();

        // Undoes the mute from Start.
        NTMusic.volume = currentMusicValue;
        RemoveBackAction();
	}
	#endregion
}

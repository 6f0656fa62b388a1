/*
 * Drives the startup screen: it checks that the asset folder answers and that the server's version
 * allows this client, then loads the asset bundle manifest and the scene named by sceneName from
 * sceneAssetBundle, filling progressUpdateSlider along the way. LoadNewLevel is the main
 * coroutine. IncreaseSliderValue creeps the slider while initialLoading is set, and the two
 * SetSliderValue handlers take over once bundle callbacks arrive, each rebasing on
 * sliderValueBeforeNextStep, which is saved before each stage. A download failure reported through
 * OnDownloadingFinished stops every coroutine and waits for the network, then reloads this scene
 * through LoadMainPageScene, which also sets fastLoad.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using UnityEngine.UI;
using AMEvents;
using AssetBundles;

public class LoadingPageScript : MonoBehaviour
{
    public string sceneAssetBundle;
    public string sceneName = "";

    bool isPluginsInited = false;

    [Tooltip("Progress from 0f to 1f")]
    public Slider progressUpdateSlider;
    public Text errorText;
    public Button storeButton;

    /// <summary>
    /// True while only the fake creep of IncreaseSliderValue drives the slider; while it is set,
    /// OnDownloadingFinished ignores successful download reports.
    /// </summary>
    bool initialLoading = true;

    public PopupPanel badVersionPanel;

	public Image[] shots;

    /// <summary>
    /// Slider position at the start of the current stage. Both SetSliderValue overloads scale
    /// progress from here, so it must be saved before each stage begins.
    /// </summary>
    float sliderValueBeforeNextStep;
    /// <summary>
    /// Static, so the launch event in Awake is logged once per application run, not on every reload
    /// of this scene.
    /// </summary>
    static bool launchReported;

    /// <summary>
    /// Set by LoadMainPageScene and cleared when the fast path is taken, so only the next load of this
    /// scene shows all shots at once and skips their animation.
    /// </summary>
    public static bool fastLoad = false;

    /// <summary>
    /// Also the reload target of StopAllAndReload once the network answers again.
    /// </summary>
    public static void LoadMainPageScene()
    {
        fastLoad = true;
        SceneManager.LoadScene("LoadingPage");
    }

	/// <summary>
	/// Music volume saved in Awake before muting; OnDestroy puts it back.
	/// </summary>
	public float currentMusicValue = 0.0f;
	
    void Awake()
    {
        if (!launchReported)
        {
            launchReported = true;
            AnalytiAll.EventManager.LogEvent("Application Start");
        }

        PlayerPrefs.SetString("sceneAssetBundle", sceneAssetBundle);
        initialLoading = true;
        // The event lives on AssetBundleManager and outlives this scene object, so OnDestroy must
        // unsubscribe it.
        AssetBundleManager.onDownloadingFinish += OnDownloadingFinished;
        StartCoroutine(IncreaseSliderValue());
        currentMusicValue = NTMusic.volume;
        NTMusic.volume = 0f;

        // Shots start visible only on the fast path; otherwise they stay hidden until Animate
        // enables them one by one.
        if (shots != null && shots.Length > 0)
        {
            for (int i = 0; i < shots.Length; i++)
            {
                if (shots[i] != null)
                {
                    shots[i].enabled = fastLoad;
                }
            }
        }
    }

    void Start()
    {
        StartCoroutine(LoadNewLevel());
        // Paired with Main.RemoveBackAction in OnDestroy.
        Main.AddEmptyBackAction();
    }

    IEnumerator Animate()
    {
        yield return new WaitForSeconds(0.5f);
        for (int i = 0; i < shots.Length; i++)
        {
            if (shots[i] != null)
            {
                shots[i].enabled = true;
                NTSound.PlayOneShot("ShotSound");
                yield return new WaitForSeconds(0.05f);
                // Together with the 0.05 s wait above, shots appear 0.2 to 0.25 s apart after the
                // first 0.5 s delay, each with a sound; null entries are skipped with no delay.
                yield return new WaitForSeconds(Random.Range(0.15f, 0.2f));
            }
        }
    }

    IEnumerator LoadNewLevel()
    {
        yield return null;
        Localization.ResetLanguage(Localization.GetDeviceLang());

        bool isAssetsExist = false;
        bool isClientAllowed = false;

        // First probe is a request for the platform folder under assetsURL. Success or a 403
        // counts as the folder existing; a 404 leaves isAssetsExist false, so the flow below ends
        // at the bad-version panel.
        WWW request = new WWW(LoginManager.assetsURL + Utility.GetPlatformName() + "/");
        while (!request.isDone) yield return null;
        if (request.error == null)
        {
            isAssetsExist = true;
        }
        else
        if (request.error.Contains("403"))
        {
            isAssetsExist = true;
        }
        else
        if (request.error.Contains("404"))
        {

        }
        else
        {
            // For any other error, no network at all aborts through the connection-error path;
            // with network the flow goes on with isAssetsExist still false.
            request.Dispose();
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                OnDownloadingFinished("get_assets_version", false);
                yield break;
            }
        }
        request.Dispose();

        WWWForm versionForm = new WWWForm();
        string deviceID = SystemInfo.deviceUniqueIdentifier;
        versionForm.AddField("DEVICE_ID", deviceID);
        versionForm.AddField("clientVersion", LoginManager.currentVersion);

        // Second request asks for the server's current version, posting the bare device identifier
        // and this client's version. A failed request aborts through the connection-error path.
        request = new WWW(LoginManager.serverURL + "api/method/get_current_version", versionForm);
        while (!request.isDone) yield return null;
        if (request.error == null)
        {
            AMUtils.AMJSONObject jobj = new AMUtils.AMJSONObject(request.text);
            request.Dispose();

            if (jobj.HasField("current_version"))
            {
                string[] serverVersion = jobj.GetField("current_version").str.Split('.');
                string[] clientVersion = LoginManager.currentVersion.Split('.');

                int sVersion = 0;
                int cVersion = 0;

                // Only major and minor are compared: the server's major must be at most the
                // client's, and on the same major so must its minor; both strings need the same
                // number of parts. E.g. server "0.3.9" and client "0.3.3" pass, server "0.4.0"
                // fails, server "0.4.0" and client "1.2.0" pass, "0.3" against "0.3.3" fails.
                if (serverVersion.Length == clientVersion.Length && serverVersion.Length > 1 &&
                    int.TryParse(serverVersion[0], out sVersion) &&
                    int.TryParse(clientVersion[0], out cVersion) &&
                    sVersion <= cVersion &&
                    (sVersion < cVersion ||
                    int.TryParse(serverVersion[1], out sVersion) &&
                    int.TryParse(clientVersion[1], out cVersion) &&
                    sVersion <= cVersion))
                    isClientAllowed = true;
            }

            // The store link comes from urls.google on Android and urls.ios on iPhone; on any
            // other platform storeURL stays null and the button is hidden.
            string storeURL = null;
            if (jobj.HasField("urls"))
            {
                jobj = jobj.GetField("urls");
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (jobj.HasField("google"))
                        storeURL = jobj.GetField("google").str;
                }
                else
                {
                    if (Application.platform == RuntimePlatform.IPhonePlayer)
                    {
                        if (jobj.HasField("ios"))
                            storeURL = jobj.GetField("ios").str;
                    }
                }
                if (!string.IsNullOrEmpty(storeURL))
                {
                    if (storeButton != null)
                    {
                        storeButton.gameObject.SetActive(true);
                        storeButton.onClick.RemoveAllListeners();
                        storeButton.onClick.AddListener(delegate { Application.OpenURL(storeURL); });
                    }
                }
                else
                {

                    if (storeButton != null) storeButton.gameObject.SetActive(false);
                }


            }
            // Also runs when the response has no urls field; storeURL is then null and the button
            // is hidden.
            if (!string.IsNullOrEmpty(storeURL))
            {
                if (storeButton != null)
                {
                    storeButton.onClick.RemoveAllListeners();
                    storeButton.onClick.AddListener(delegate { Application.OpenURL(storeURL); });
                }
            }
            else
            {

                if (storeButton != null) storeButton.gameObject.SetActive(false);
            }
        }
        else
        {
            request.Dispose();
            OnDownloadingFinished("get_current_version", false);
            yield break;
        }

        // Clearing initialLoading stops IncreaseSliderValue; the panel ends the flow and nothing
        // reloads from here.
        if (! isAssetsExist || !isClientAllowed)
        {
            AnalytiAll.EventManager.LogEvent("Client is Outdated", Main.toDictionary("clientVersion", LoginManager.currentVersion));
            initialLoading = false;
            if (badVersionPanel != null) badVersionPanel.OpenPanel();
            yield break;
        }
        // The manifest must be loaded before InitializeLevelAsync can resolve the scene bundle.
        yield return StartCoroutine(Initialize());

        if (fastLoad)
        {
            // Cleared here, where the fast path is taken, so a normal launch after this does not take it.
            fastLoad = false;
            // On the fast path an interstitial is shown after a 1 s pause, and a further 0.75 s
            // passes before the scene load starts.
            yield return new WaitForSeconds(1f);
            yield return null;
            AMEvents.Ad.Interstitial.ShowInterstitial();
            yield return new WaitForSeconds(0.75f);
        }
        else
        {
            if (shots != null && shots.Length > 0)
            {
                yield return StartCoroutine(Animate());
            }
            else
            {
                yield return null;
            }
        }

        // From here on OnDownloadingFinished processes successful downloads, and the slider's
        // current value becomes the base for the scene stage.
        initialLoading = false;
        yield return null;
        if (progressUpdateSlider != null) sliderValueBeforeNextStep = progressUpdateSlider.value;
        yield return StartCoroutine(InitializeLevelAsync(sceneName, false));
        // Once the scene operation completes, the slider is pinned at 0.8, the top of the
        // async-operation mapping.
        if (progressUpdateSlider != null) progressUpdateSlider.value = 0.8f;
 
        yield return null;
    }

    // Initialize the downloading url and AssetBundleManifest object.
    protected IEnumerator Initialize()
    {
        AssetBundleManager.SetSourceAssetBundleURL(LoginManager.assetsURL);

        // Initialize AssetBundleManifest which loads the AssetBundleManifest object.
        var request = AssetBundleManager.Initialize();
        if (request != null)
            yield return StartCoroutine(request);
    }

    /// <summary>
    /// Fakes progress while nothing real is reported, adding 0.0005 per frame, so from 0 it passes
    /// 0.1 after about 200 frames. At that point it saves the value as the next base and clears
    /// initialLoading itself. Without a slider it ends at once.
    /// </summary>
    IEnumerator IncreaseSliderValue()
    {
        while (initialLoading)
        {
            if (progressUpdateSlider != null)
            {
                if (progressUpdateSlider.value > 0.1f)
                {
                    sliderValueBeforeNextStep = progressUpdateSlider.value;
                    initialLoading = false;
                    yield break;
                }
                progressUpdateSlider.value += 0.0005f;
            }
            else { yield break; }
            yield return null;
        }
        yield return null;
    }

    /// <summary>
    /// Handler for onAnyAsyncOperation. E.g. base 0.2 and value 0.5 give 0.2 + 0.5 * 0.6 = 0.5.
    /// </summary>
    void SetSliderValue(float value)
    {
        if (progressUpdateSlider != null)
        {
            // Async operation progress moves the slider from the last saved value up to 0.8.
            progressUpdateSlider.value = sliderValueBeforeNextStep + value * (0.8f - sliderValueBeforeNextStep);
        }
    }

    /// <summary>
    /// Handler for onDownloadingProgress. Only progress of sceneAssetBundle counts, mapped up to
    /// 0.6; e.g. base 0.1 and value 0.5 give 0.1 + 0.5 * 0.5 = 0.35.
    /// </summary>
    void SetSliderValue(string dName, float value)
    {
        if (dName.Equals(sceneAssetBundle) && progressUpdateSlider != null)
        {
            progressUpdateSlider.value = sliderValueBeforeNextStep + value * (0.6f - sliderValueBeforeNextStep);
        }
    }

    /// <summary>
    /// Called by AssetBundleManager when a download ends, and directly by LoadNewLevel with false.
    /// The first-launch warning timer is stopped on every call. A success while initialLoading is
    /// set is ignored, and a success for the scene bundle only saves the slider as the new base. In
    /// every other case it logs a connection error, stops the bundle manager's coroutines, flushes
    /// downloads and stops this object's coroutines, then starts StopAllAndReload with the
    /// localized wifi_error text.
    /// </summary>
    void OnDownloadingFinished(string dName, bool status)
    {
        // Stopping by name works because InitializeLevelAsync starts this coroutine by name.
        this.StopCoroutine("SetFirstLaunchWarning");
        if (status)//опциональный вариант с положительным сценарием
        {
            if (initialLoading) return;

            if (dName.Equals(sceneAssetBundle))
            {
                if (progressUpdateSlider != null) sliderValueBeforeNextStep = progressUpdateSlider.value;
                return;
            }
        }
        AnalytiAll.EventManager.LogEvent("Asset Bundles Loading - Connection Error");
        if (AssetBundleManager.goInstanse != null) AssetBundleManager.goInstanse.StopAllCoroutines();
        AssetBundleManager.FlushAllDownloads();
        this.StopAllCoroutines();
        this.StartCoroutine(StopAllAndReload(Localization.GetText("wifi_error")));
    }
    
    /// <summary>
    /// Shows the message and waits 3 s, then polls every 3 s until the device reports reachability.
    /// It then pings a fixed address: a finished ping reloads this scene with fastLoad set. If
    /// there is no answer within 3 s of level time, it destroys the ping, waits 3 s and starts a
    /// new one, looping until one finishes.
    /// </summary>
    IEnumerator StopAllAndReload(string message)
    {
        if (errorText != null) errorText.text = message;

        yield return new WaitForSeconds(3f);

        while (Application.internetReachability == NetworkReachability.NotReachable)
            yield return new WaitForSeconds(3f);

        float startTime = Time.timeSinceLevelLoad;
        Ping ping = new Ping("8.8.8.8");

        while (true)
        {
            if (ping.isDone)
            {
                LoadMainPageScene();
                yield break;
            }
            if (Time.timeSinceLevelLoad - startTime > 3f)
            {
                ping.DestroyPing();
                yield return new WaitForSeconds(3f);
                startTime = Time.timeSinceLevelLoad;
                ping = new Ping("8.8.8.8");
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Shows the localized firstlaunch text once 10 s of level time pass; OnDownloadingFinished
    /// stops it earlier when any download report arrives.
    /// </summary>
    IEnumerator SetFirstLaunchWarning()
    {
        float startTime = Time.timeSinceLevelLoad;
        while (true)
        {
            if (Time.timeSinceLevelLoad - startTime > 10f)
            {
                AnalytiAll.EventManager.LogEvent("Asset Bundles Loading - Downloading From Server");
                if (errorText != null) errorText.text = Localization.GetText("firstlaunch");
                yield break;
            }
            yield return new WaitForFixedUpdate();
        }
    }

    // custom version of AssetBundleManager.LoadLevelAsync
    protected IEnumerator InitializeLevelAsync(string levelName, bool isAdditive)
    {
        float startTime = Time.realtimeSinceStartup;

        // Both progress handlers are subscribed only while the load operation runs. A null
        // operation logs an error and returns before the timing log, leaving the slider where it
        // is.
        AssetBundleLoadOperation request = AssetBundleManager.LoadLevelAsync(sceneAssetBundle, levelName, isAdditive);
        if (request != null)
        {
            this.StartCoroutine("SetFirstLaunchWarning");
            AssetBundleManager.onDownloadingProgress += SetSliderValue;
            AssetBundleManager.onAnyAsyncOperation += SetSliderValue;
            yield return StartCoroutine(request);
            AssetBundleManager.onDownloadingProgress -= SetSliderValue;
            AssetBundleManager.onAnyAsyncOperation -= SetSliderValue;
        }
        else
        {
            AnalytiAll.EventManager.LogEvent("Asset Bundles Loading - Error");
            yield break;
        }

        float elapsedTime = Time.realtimeSinceStartup - startTime;
        Debug.Log("Finished loading scene " + levelName + " in " + elapsedTime + " seconds");
    }

    /// <summary>
    /// Undoes Awake and Start: restores the saved music volume, unsubscribes all three handlers in
    /// case a load was cut short, and removes the back action.
    /// </summary>
    void OnDestroy()
    {
        NTMusic.volume = currentMusicValue;

        AssetBundleManager.onDownloadingFinish -= OnDownloadingFinished;
        AssetBundleManager.onDownloadingProgress -= SetSliderValue;
        AssetBundleManager.onAnyAsyncOperation -= SetSliderValue;
        Main.RemoveBackAction();
    }
}

/*
 * Logs the device in to the game server and keeps retrying until it succeeds: Start launches
 * reLogin, which runs startRoutine every 3 s while loggedIn is false. startRoutine posts a
 * platform-tagged device ID and reports request progress through OnLoginProgress. It then stores
 * the returned user ID in the profile, syncs the player name, and raises LoginSuccessful with
 * whether the server already knew the user. The static serverURL, assetsURL and currentVersion are
 * shared with the loading screen's asset and version checks.
 */
using UnityEngine;
using System.Collections;
using AnalytiAll;

public class LoginManager : MonoBehaviour
{
    /// <summary>
    /// Both events start with an empty handler, so they can be invoked with no subscribers.
    /// </summary>
    public event loginSuccessfulEvent LoginSuccessful = (bool exist) => { };

    public event onLoginProgressEvent OnLoginProgress = (float value) => {};

    public static string serverURL = "http://api.example/";

    /// <summary>
    /// Sent with the loading screen's version request and compared there, by major and minor parts,
    /// against the server's current_version.
    /// </summary>
    public static readonly string currentVersion = "0.3.3";
    public static string assetsURL = "http://assets.example/dash_of_tanks/files/DOTSv6/Google/AssetBundles/";

    public Event onLoginProgress;

    private void registerLocalUser(string uniqueid)
    {
        ProfileManager.profile.uniqueid = uniqueid;
    }

    public bool loggedIn;
    private bool loginInProgress;

    static LoginManager _instance;
    /// <summary>
    /// Falls back to a scene search until Awake assigns the instance.
    /// </summary>
    public static LoginManager instance
    {
        get {
            if (_instance == null)
                _instance = FindObjectOfType<LoginManager>();
            return _instance;
        }
    }

    // Use this for initialization
    void Awake()
    {
        _instance = this;
    }

    //Method TO Login
    void Start()
    {
        BaseProfile.instance.tutorial = false;
        StartCoroutine(reLogin());
    }

    IEnumerator startRoutine()
    {
        loginInProgress = true;

        // With no network the attempt ends at once with a connection popup, and reLogin tries
        // again 3 s later.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            
            AnalytiAll.EventManager.LogEvent("Login Error - No Connection");
            InfoPopupController.ThrowConnectionError();
            loginInProgress = false;
            loggedIn = false;
            yield break;
        }

        WWWForm form = new WWWForm();
        string deviceID = SystemInfo.deviceUniqueIdentifier;
        // Android, iPhone and Windows-family players get a suffix; any other platform sends the
        // bare identifier.
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                deviceID += "_GOOGLEANDROID";
                break;
            case RuntimePlatform.IPhonePlayer:
                deviceID += "_APPLE";
                break;
            case RuntimePlatform.WSAPlayerX86:
            case RuntimePlatform.WSAPlayerX64:
            case RuntimePlatform.WSAPlayerARM:
            case RuntimePlatform.WP8Player:
            case RuntimePlatform.WindowsPlayer:
                deviceID += "_WIN";
                break;
        }
        form.AddField("DEVICE_ID", deviceID);

        WWW www = new WWW(serverURL + "api/method/req_login", form);
        while (!www.isDone)
        {
            // Progress is reported from 0 while waiting and always ends with one report of 1, even
            // when the request failed.
            OnLoginProgress.Invoke(www.progress);
            yield return null;
        }
        OnLoginProgress.Invoke(1f);
        yield return null;
        if (www.error == null)
        {
            InfoPopupController.HideErrors();
            AMUtils.AMJSONObject jobj = new AMUtils.AMJSONObject(www.text);
            www.Dispose();

            // UID is preferred, and UIDv2 is read only when UID is missing. A response with
            // neither, or with a null value, shows an unknown-error popup and leaves loggedIn
            // false for the next retry.
            bool newServer = false;
            if (!jobj.HasField("UID"))
            {
                if (!jobj.HasField("UIDv2"))
                {
                    AnalytiAll.EventManager.LogEvent("Login Error - Bad JSON", Main.toDictionary("bad json", jobj.ToString()));
                    InfoPopupController.ThrowUnknownError();
                    loginInProgress = false;
                    loggedIn = false;
                    yield break;
                }
                else newServer = true;
            }

            string unique = jobj.GetField(newServer ? "UIDv2" : "UID").str;
            if (unique == null)
            {
                AnalytiAll.EventManager.LogEvent("Login Error - Bad JSON", Main.toDictionary("no UID in json", jobj.ToString()));
                InfoPopupController.ThrowUnknownError();
                loginInProgress = false;
                loggedIn = false;
                yield break;
            }

            bool reg = false;
            if (jobj.HasField("EXIST"))
            {
                reg = jobj.GetField("EXIST").b;
            }

            // A known user whose ID already matches the profile changes nothing. A known user with
            // a different ID is stored and numberGame goes up by one, while a new user is stored
            // without the count.
            if (reg)
            {
                AnalytiAll.EventManager.LogEvent("Login Successful", Main.toDictionary("exist", "true"));
                if (unique.Equals(ProfileManager.profile.uniqueid))
                {
                }
                else
                {
                    registerLocalUser(unique);
                    BaseProfile.instance.numberGame++;
                }
            }
            else
            {
                AnalytiAll.EventManager.LogEvent("Login Successful - New User", Main.toDictionary("exist", "false"));
                registerLocalUser(unique);
            }


            if (jobj.HasField("NAME"))
            {
                string serverNickname = jobj.GetField("NAME").str;
                // When the server name contains user_ and the local name is custom, neither
                // "Player" nor containing user_, the local name is pushed to the server; otherwise
                // the server's name replaces the local one.
                if (serverNickname.Contains("user_") && !BaseProfile.instance.playerName.Equals("Player") && !BaseProfile.instance.playerName.Contains("user_"))
                {
                    StartCoroutine(SetPlayerName(BaseProfile.instance.playerName));
                }
                else BaseProfile.instance.playerName = jobj.GetField("NAME").str;
            }

            // Setting loggedIn ends the reLogin loop after its next 3 s wait.
            loggedIn = true;

            if (loggedIn)
            {
                InfoPopupController.HideErrors();
                LoginSuccessful(reg);
            }
            else
            {
                AnalytiAll.EventManager.LogEvent("Login Error");
            }

            loginInProgress = false;
            yield break;

        }
        else
        {
            Debug.LogError(www.error);
            AnalytiAll.EventManager.LogEvent("Login Error", Main.toDictionary("connection error", www.error));

            www.Dispose();

            InfoPopupController.ThrowConnectionError();
            loginInProgress = false;
            loggedIn = false;
            yield break;
        }
    }

    /// <summary>
    /// Posts the profile's UID with the wanted name; if the server answers with NEW_NAME, that name
    /// is stored locally instead. A failed request changes nothing and logs no event.
    /// </summary>
    public static IEnumerator SetPlayerName(string _name)
    {
        WWWForm form = new WWWForm();
        form.AddField("UID", BaseProfile.instance.uniqueid);
        form.AddField("NAME", _name);

        WWW www = new WWW(serverURL + "api/method/set_name", form);
        while (!www.isDone) yield return null;
        if (www.error == null)
        {
            AMUtils.AMJSONObject jobj = new AMUtils.AMJSONObject(www.text);
            if (jobj != null)
            {
                if (jobj.HasField("NEW_NAME"))
                {
                    _name = jobj.GetField("NEW_NAME").str;
                    BaseProfile.instance.playerName = _name;
                }
            }
            AnalytiAll.EventManager.LogEvent("Change Player Name", Main.toDictionary("new name", _name));
        }
        www.Dispose();
    }

    /// <summary>
    /// Every attempt, successful or not, is followed by a 3 s wait before loggedIn is checked
    /// again.
    /// </summary>
    IEnumerator reLogin()
    {
        while (!loggedIn)
        {
            yield return StartCoroutine(startRoutine());
            yield return new WaitForSeconds(3);
        }
    }
}

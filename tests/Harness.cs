// Test helper: starts the game as the start does, on a fresh engine, profile and PlayerPrefs file, against its own
// server stand-in, and drives it with the start's typed commands.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

sealed class Harness : IDisposable
{
    public GameServer.Server Server;
    public StringWriter Log = new StringWriter();

    public Harness(string firstScene, bool startServer = true)
    {
        Server = new GameServer.Server(FreePort(), AppDomain.CurrentDomain.BaseDirectory);
        if (startServer) Server.Start();
        LoginManager.serverURL = Server.Url;
        LoginManager.assetsURL = Server.Url + "assets/";
        PlayerPrefs.FilePath = Path.GetTempFileName();
        Headless.Out = Log;
        Scenes.Register();
        Restart(firstScene);
    }

    public static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>
    /// Ends the running game and starts it again at the scene, on the same PlayerPrefs file and server.
    /// </summary>
    public void Restart(string scene)
    {
        PlayerPrefs.Save();
        Headless.Reset();
        foreach (Type t in new[] { typeof(BaseProfile), typeof(TrophyManager), typeof(LevelManager) })
        {
            t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        ((System.Collections.IList)typeof(Main).GetField("backActions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        CardsFactory.Dispose();
        BattleManager.Dispose();
        GameTimer.Dispose();
        AssetBundles.AssetBundleManager.FlushAllDownloads();
        ((System.Collections.IDictionary)typeof(AssetBundles.AssetBundleManager).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        LoadingPageScript.fastLoad = false;
        TrophyObject.canStartProgress = true;
        NTSound.volume = 1f;
        PlayerPrefs.FilePath = PlayerPrefs.FilePath;
        if (scene != null) Headless.LoadSceneNow(scene);
    }

    public void Do(params string[] commands)
    {
        foreach (string c in commands) Commands.Execute(c);
    }

    public bool Until(Func<bool> condition, float seconds = 30f)
    {
        return Headless.RunUntil(condition, seconds);
    }

    public static GameObject Find(string name)
    {
        return GameObject.Find(name);
    }

    public static T Find<T>(string name)
    {
        GameObject go = GameObject.Find(name);
        return go == null ? default(T) : go.GetComponent<T>();
    }

    public static string Text(string name)
    {
        Text t = Find<Text>(name);
        return t == null ? null : t.text;
    }

    /// <summary> What the start's show prints now. </summary>
    public string Show()
    {
        int from = Log.GetStringBuilder().Length;
        Commands.Show();
        return Log.ToString().Substring(from);
    }

    public int Requests(string method)
    {
        lock (Server.Log) return Server.Log.Count(l => l.Contains("/api/method/" + method));
    }

    /// <summary> Runs until the Menu has loaded the profile (the loading overlay is gone). </summary>
    public void ToMenu()
    {
        if (!Until(() => Headless.ActiveScene == "Menu" && Find("LoadingOverlay") == null && Text("GoldLabel") != "", 60f))
        {
            throw new Exception("Menu did not load:\n" + Log);
        }
    }

    public void Dispose()
    {
        Headless.Reset();
        Server.Stop();
        Headless.Out = System.Console.Out;
    }
}

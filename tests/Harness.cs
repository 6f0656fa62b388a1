// Test helper: starts the game as the start does, on a fresh engine, profile and PlayerPrefs file, against its own
// server stand-in, and drives it with the start's typed commands.
using System;
using System.IO;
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

    public Harness(string firstScene, bool withServer = true)
    {
        Headless.Reset();
        foreach (Type t in new[] { typeof(BaseProfile), typeof(TrophyManager) })
        {
            t.GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        }
        ((System.Collections.IList)typeof(Main).GetField("backActions", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Clear();
        CardsFactory.Dispose();
        BattleManager.Dispose();
        GameTimer.Dispose();
        AssetBundles.AssetBundleManager.FlushAllDownloads();
        LoadingPageScript.fastLoad = false;
        TrophyObject.canStartProgress = true;
        NTSound.volume = 1f;
        PlayerPrefs.FilePath = Path.GetTempFileName();
        Headless.Out = Log;
        if (withServer)
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new GameServer.Server(port);
            Server.Start();
            LoginManager.serverURL = Server.Url;
            LoginManager.assetsURL = Server.Url + "assets/";
        }
        else
        {
            LoginManager.serverURL = "http://127.0.0.1:9/";
            LoginManager.assetsURL = "http://127.0.0.1:9/assets/";
        }
        Scenes.Register();
        if (firstScene != null) Headless.LoadSceneNow(firstScene);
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
        if (Server != null) Server.Stop();
        Headless.Out = System.Console.Out;
    }
}

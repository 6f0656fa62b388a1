// The start: registers the scenes, points the game at the server stand-in, loads the first scene and runs the typed
// commands (see the README) until quit.
using UnityEngine;

static class Program
{
    static int Main(string[] args)
    {
        // Settings: GAME_SERVER_URL and GAME_ASSETS_URL (the server stand-in), plus the engine's own (GAME_PREFS, ...).
        string server = Headless.Env("GAME_SERVER_URL", "http://127.0.0.1:8765/");
        LoginManager.serverURL = server;
        LoginManager.assetsURL = Headless.Env("GAME_ASSETS_URL", server + "assets/");
        Scenes.Register();
        Headless.LoadSceneNow(args.Length > 0 ? args[0] : "LoadingPage");
        Commands.Run(System.Console.In);
        return 0;
    }
}

// Stand-in for the game's HTTP server: command-line entry that serves until Ctrl+C.
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        /// <summary>Port from args[0], else GAME_SERVER_PORT, else 8765. Stdin is not read, so it may be closed.</summary>
        static int Main(string[] args)
        {
            string text = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("GAME_SERVER_PORT");
            int port = 8765;
            if (!string.IsNullOrEmpty(text) && !int.TryParse(text, out port))
            {
                Console.Error.WriteLine("Bad port: " + text);
                return 2;
            }
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            var server = new Server(port);
            server.Requested += line => Console.WriteLine(line);
            try
            {
                server.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Cannot listen on " + server.Url + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("Game server stand-in on " + server.Url);
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}

// Test helper: a server that answers each api method with a fixed text, for replies the stand-in never gives
// (bad JSON, missing tables); a method without a reply answers 404.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;

/// <summary>
/// Serves on a loopback port with one background thread that handles requests one at a time: each
/// request records its method in Calls and gets Replies[method] with status 200, or 404 and "not
/// found" when no reply is set.
/// </summary>
sealed class FakeServer : IDisposable
{
    public readonly Dictionary<string, string> Replies = new Dictionary<string, string>();
    public readonly List<string> Calls = new List<string>();
    public readonly string Url;
    readonly HttpListener listener = new HttpListener();

    public FakeServer()
    {
        Url = "http://127.0.0.1:" + Harness.FreePort() + "/";
        listener.Prefixes.Add(Url);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                // Dispose closes the listener, which makes a blocked GetContext throw; returning
                // here ends the thread.
                try { c = listener.GetContext(); } catch (Exception) { return; }
                // For /api/method/get_army the key is "get_army".
                string method = c.Request.Url.AbsolutePath.Replace("/api/method/", string.Empty);
                string reply;
                lock (Calls)
                {
                    Calls.Add(method);
                    Replies.TryGetValue(method, out reply);
                }
                // The status is set before the body is written, as HttpListener sends the headers
                // with the first write.
                c.Response.StatusCode = reply == null ? 404 : 200;
                byte[] body = Encoding.UTF8.GetBytes(reply ?? "not found");
                c.Response.OutputStream.Write(body, 0, body.Length);
                c.Response.Close();
            }
        }) { IsBackground = true }.Start();
    }

    public int Count(string method)
    {
        // Counts exact matches only: calls get_resources, req_login, get_resources give 2 for
        // get_resources.
        lock (Calls) return Calls.FindAll(m => m == method).Count;
    }

    public void Dispose()
    {
        listener.Close();
    }
}

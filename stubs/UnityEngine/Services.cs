// Stand-in for the Unity engine's services: Time (virtual clock), Debug (console), PlayerPrefs (kept in a file),
// Resources (the game's Resources folder), Application, SystemInfo, Screen, Input, Camera, and real HTTP for WWW,
// WWWForm and Ping. Each setting is an environment variable named in the README.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// deltaTime is read from Headless.FrameTime, not measured from the last frame as in Unity.
        /// </summary>
        public static float deltaTime { get { return Headless.FrameTime; } }
        public static float time { get { return Headless.time; } }
        public static float realtimeSinceStartup { get { return Headless.realtime; } }
        public static float timeSinceLevelLoad { get { return Headless.time - Headless.levelLoadTime; } }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity's console is replaced by Headless.Out, and LogError only adds an "ERROR: " prefix,
        /// with no stack trace or log type.
        /// </summary>
        public static void Log(object message) { Headless.Out.WriteLine(message); }
        public static void LogError(object message) { Headless.Out.WriteLine("ERROR: " + message); }
    }

    /// <summary>
    /// Kept in the file named by GAME_PREFS (default game.prefs in the working folder), one "key type value" line each.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;
        static string path;

        public static string FilePath
        {
            get { return path ?? (path = Headless.Env("GAME_PREFS", "game.prefs")); }
            set { path = value; values = null; }
        }

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return values;
                foreach (string line in File.ReadAllLines(FilePath))
                {
                    string[] p = line.Split(new[] { '\t' }, 3);
                    if (p.Length < 3) continue;
                    string v = Uri.UnescapeDataString(p[2]);
                    if (p[1] == "i") values[p[0]] = int.Parse(v, CultureInfo.InvariantCulture);
                    else values[p[0]] = v;
                }
                return values;
            }
        }

        static T Get<T>(string key, T fallback)
        {
            object v;
            return Values.TryGetValue(key, out v) && v is T ? (T)v : fallback;
        }

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value ?? string.Empty; }

        /// <summary>
        /// Values reach the file only when Save runs, whereas Unity also writes PlayerPrefs when
        /// the application quits.
        /// </summary>
        public static void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, object> kv in Values)
            {
                string type = kv.Value is int ? "i" : "s";
                string v = Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
                sb.Append(kv.Key).Append('\t').Append(type).Append('\t').Append(Uri.EscapeDataString(v)).Append('\n');
            }
            File.WriteAllText(FilePath, sb.ToString());
        }
    }

    public class TextAsset : Object
    {
        public string text { get; private set; }
        public TextAsset(string name, string text)
        {
            this.name = name;
            this.text = text;
        }
    }

    /// <summary>
    /// A blank sprite: only its name and its size in world units (pixels / 100).
    /// </summary>
    public class Sprite : Object
    {
        public Bounds bounds { get; private set; }
        public Sprite(string name, float width, float height)
        {
            this.name = name;
            bounds = new Bounds(Vector3.zero, new Vector3(width, height, 0.2f));
        }
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// Loads from the game's Resources folder beside the assembly (setting GAME_RESOURCES): text files as TextAsset,
    /// images as a blank Sprite named after the file; null when absent.
    /// </summary>
    public static class Resources
    {
        static Dictionary<string, Object> cache = new Dictionary<string, Object>();
        static readonly string[] textExtensions = { ".json", ".txt", ".bytes", ".xml", ".csv" };
        static readonly string[] imageExtensions = { ".png" };

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string key = type.Name + ":" + path;
            Object found;
            if (cache.TryGetValue(key, out found)) return found;
            string basePath = Path.Combine(Headless.ResourcesPath, path);
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                string file = textExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
                if (file != null) found = new TextAsset(Path.GetFileName(path), File.ReadAllText(file));
            }
            if (found == null && type.IsAssignableFrom(typeof(Sprite)))
            {
                string file = imageExtensions.Select(e => basePath + e).FirstOrDefault(File.Exists);
                if (file != null) found = LoadSprite(file, Path.GetFileName(path));
            }
            cache[key] = found;
            return found;
        }

        static Sprite LoadSprite(string file, string name)
        {
            byte[] b = File.ReadAllBytes(file);
            // PNG header: width and height are big-endian at bytes 16 and 20.
            int w = b.Length > 24 ? (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19] : 1;
            int h = b.Length > 24 ? (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23] : 1;
            return new Sprite(name, w / 100f, h / 100f);
        }
    }

    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, WP8Player = 21
    }

    public enum NetworkReachability
    {
        NotReachable = 0, ReachableViaCarrierDataNetwork = 1, ReachableViaLocalAreaNetwork = 2
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    /// <summary>
    /// Platform (GAME_PLATFORM, default Android), reachability (GAME_REACHABILITY: none, carrier or lan) and system
    /// language (GAME_LANGUAGE, default English) are settings; OpenURL prints the address.
    /// </summary>
    public static class Application
    {
        public static RuntimePlatform platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), Headless.Env("GAME_PLATFORM", "Android"), true);
        public static SystemLanguage systemLanguage = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), Headless.Env("GAME_LANGUAGE", "English"), true);

        public static NetworkReachability internetReachability
        {
            get
            {
                string r = Headless.Env("GAME_REACHABILITY", "lan");
                return r == "none" ? NetworkReachability.NotReachable
                    : r == "carrier" ? NetworkReachability.ReachableViaCarrierDataNetwork
                    : NetworkReachability.ReachableViaLocalAreaNetwork;
            }
        }

        public static void OpenURL(string url)
        {
            Headless.Out.WriteLine("OpenURL: " + url);
        }

        /// <summary>
        /// True for a scene the start registered as part of the build; scenes that come in an asset bundle are not.
        /// </summary>
        public static bool CanStreamedLevelBeLoaded(string levelName) { return Headless.HasScene(levelName, false); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// A hash of this machine's id, the same on every run here (GAME_DEVICE_ID overrides it).
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                string id = Headless.Env("GAME_DEVICE_ID", null);
                if (id != null) return id;
                string source = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                using (var sha = System.Security.Cryptography.SHA1.Create())
                {
                    return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(source)).Select(b => b.ToString("x2")));
                }
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// This is a fixed portrait size of 1080 by 1920, whereas Unity reports the current window
        /// or display size. The camera conversions below depend on it.
        /// </summary>
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
    }

    public enum KeyCode
    {
        None = 0, Escape = 27
    }

    /// <summary>
    /// Mouse and keys as the console's typed commands set them.
    /// </summary>
    public static class Input
    {
        public static Vector3 mousePosition;
        internal static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
    }

    /// <summary>
    /// An orthographic camera: the screen's height spans twice orthographicSize world units.
    /// </summary>
    public class Camera : Behaviour
    {
        public float orthographicSize = 10f;

        public static Camera main
        {
            get
            {
                // Returns whatever Camera is found, without Unity's check for the MainCamera tag.
                return (Camera)Object.FindObjectOfType(typeof(Camera));
            }
        }

        float UnitsPerPixel { get { return 2f * orthographicSize / Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // With orthographicSize 10, a pixel spans 20/1920 world units, so the screen point
            // (1080, 960) lands 5.625 units right of the camera and level with it. Camera rotation
            // is ignored, and z is passed through unchanged, whereas Unity treats it as a distance
            // from the camera.
            return new Vector3(c.x + (p.x - Screen.width / 2f) * UnitsPerPixel, c.y + (p.y - Screen.height / 2f) * UnitsPerPixel, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            // Returns the input z, where Unity gives the point's distance from the camera.
            return new Vector3((p.x - c.x) / UnitsPerPixel + Screen.width / 2f, (p.y - c.y) / UnitsPerPixel + Screen.height / 2f, p.z);
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }

    /// <summary>
    /// Form fields sent urlencoded.
    /// </summary>
    public class WWWForm
    {
        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? string.Empty)); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString(CultureInfo.InvariantCulture)); }

        public byte[] data
        {
            get
            {
                return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value))));
            }
        }
    }

    /// <summary>
    /// A real HTTP GET (or POST with a form) on a background thread. error is null on success, else "404 Not Found"
    /// and the like, or the connection error.
    /// </summary>
    public class WWW : YieldInstruction, IDisposable
    {
        internal static int inFlight;
        volatile bool done;
        float received;
        byte[] body = new byte[0];
        string err;
        HttpWebRequest request;

        public WWW(string url) : this(url, (WWWForm)null)
        {
        }

        public WWW(string url, WWWForm form)
        {
            this.url = url;
            Interlocked.Increment(ref inFlight);
            byte[] post = form == null ? null : form.data;
            new Thread(() => Fetch(post)) { IsBackground = true }.Start();
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public float progress { get { return done ? 1f : received; } }
        public string error { get { return done ? err : null; } }
        public string text { get { return Encoding.UTF8.GetString(body); } }

        void Fetch(byte[] post)
        {
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 15000;
                request.Proxy = null;
                if (post != null)
                {
                    request.Method = "POST";
                    request.ContentType = "application/x-www-form-urlencoded";
                    request.ContentLength = post.Length;
                    using (Stream s = request.GetRequestStream()) s.Write(post, 0, post.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    body = Read(response);
                }
            }
            catch (WebException e)
            {
                HttpWebResponse response = e.Response as HttpWebResponse;
                if (response != null)
                {
                    err = (int)response.StatusCode + " " + response.StatusDescription;
                    body = Read(response);
                }
                else
                {
                    err = e.Message;
                }
            }
            catch (Exception e)
            {
                err = e.Message;
            }
            done = true;
            Interlocked.Decrement(ref inFlight);
        }

        byte[] Read(HttpWebResponse response)
        {
            long total = response.ContentLength;
            MemoryStream ms = new MemoryStream();
            using (Stream s = response.GetResponseStream())
            {
                byte[] buffer = new byte[16384];
                int n;
                while ((n = s.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, n);
                    if (total > 0) received = Math.Min(0.99f, ms.Length / (float)total);
                }
            }
            return ms.ToArray();
        }

        public void Dispose()
        {
            if (!done && request != null) request.Abort();
        }

        /// <summary>
        /// While a request or a ping is on the way a frame takes at least its real 1/30 s, so the virtual clock keeps
        /// pace with the network.
        /// </summary>
        internal static void Pace()
        {
            if (inFlight > 0) Thread.Sleep((int)(Headless.FrameTime * 1000));
        }
    }

    /// <summary>
    /// Pings the host named by the setting GAME_PING_HOST (default 127.0.0.1), whatever address the caller gives.
    /// </summary>
    public class Ping
    {
        volatile bool done;

        public Ping(string address)
        {
            string host = Headless.PingHost;
            Interlocked.Increment(ref WWW.inFlight);
            new Thread(() =>
            {
                try
                {
                    using (var p = new System.Net.NetworkInformation.Ping())
                    {
                        var reply = p.Send(host, 1000);
                        done = reply.Status == System.Net.NetworkInformation.IPStatus.Success;
                    }
                }
                catch (Exception)
                {
                }
                Interlocked.Decrement(ref WWW.inFlight);
            }) { IsBackground = true }.Start();
        }

        public bool isDone { get { return done; } }
        /// <summary>
        /// The body is empty here, unlike Unity, which releases the ping. The background thread
        /// keeps running until its 1000 ms send ends.
        /// </summary>
        public void DestroyPing() { }
    }
}

// Replacement for the AssetBundle manager the loading screens use: it downloads the manifest and the named bundle from
// the assets URL with real HTTP, raises the progress and finish events of AssetBundleDelegates.cs (a failed download
// reports status false), then loads the named scene. Here a bundle is a text file naming the scenes it holds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace AssetBundles
{
    public class Utility
    {
        public static string GetPlatformName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android: return "Android";
                case RuntimePlatform.IPhonePlayer: return "iOS";
                case RuntimePlatform.WindowsPlayer: return "Windows";
                case RuntimePlatform.OSXPlayer: return "OSX";
                case RuntimePlatform.WebGLPlayer: return "WebGL";
                // Platforms not listed get their enum name as the folder name here, whereas
                // Unity's AssetBundle Manager sample returns null for them.
                default: return Application.platform.ToString();
            }
        }
    }

    /// <summary>
    /// Yielded by a coroutine until done; the manager moves it on each frame.
    /// </summary>
    public abstract class AssetBundleLoadOperation : IEnumerator
    {
        public object Current { get { return null; } }
        public bool MoveNext() { return !IsDone(); }
        public void Reset() { }
        public abstract bool Update();
        public abstract bool IsDone();
    }

    public class AssetBundleLoadManifestOperation : AssetBundleLoadOperation
    {
        string name;
        public AssetBundleLoadManifestOperation(string name) { this.name = name; }
        public override bool Update() { return !IsDone(); }
        /// <summary>
        /// This operation finishes once the manifest download has either succeeded or failed, and
        /// it hands back no manifest object, unlike the sample's manifest operation, which loads an
        /// AssetBundleManifest asset from the bundle.
        /// </summary>
        public override bool IsDone() { return AssetBundleManager.IsFinished(name); }
    }

    public class AssetBundleLoadLevelOperation : AssetBundleLoadOperation
    {
        string bundle;
        string level;
        AsyncOperation request;
        bool done;

        public AssetBundleLoadLevelOperation(string bundle, string level)
        {
            this.bundle = bundle;
            this.level = level;
        }

        public override bool Update()
        {
            if (done) return false;
            if (request == null)
            {
                if (!AssetBundleManager.IsFinished(bundle)) return true;
                string[] scenes = AssetBundleManager.GetBundle(bundle);
                if (scenes == null || !scenes.Contains(level))
                {
                    if (scenes != null) Debug.LogError("There is no scene with name \"" + level + "\" in " + bundle);
                    done = true;
                    return false;
                }
                request = SceneManager.LoadSceneAsync(level);
            }
            AssetBundleManager.ReportAsyncProgress(request.progress);
            done = request.isDone;
            return !done;
        }

        public override bool IsDone() { return done; }
    }

    public class AssetBundleManager : MonoBehaviour
    {
        public static event OnDownloadingFinishedEvent onDownloadingFinish;
        public static event OnDownloadingProgressEvent onDownloadingProgress;
        public static event OnAnyAsyncOperationEvent onAnyAsyncOperation;

        /// <summary>
        /// The manager's own object, kept across scenes; null until Initialize.
        /// </summary>
        public static AssetBundleManager goInstanse;

        static string baseURL;
        static Dictionary<string, string[]> loaded = new Dictionary<string, string[]>();
        static HashSet<string> failed = new HashSet<string>();
        static Dictionary<string, WWW> downloading = new Dictionary<string, WWW>();
        static List<AssetBundleLoadOperation> operations = new List<AssetBundleLoadOperation>();

        public static void SetSourceAssetBundleURL(string url)
        {
            baseURL = url + Utility.GetPlatformName() + "/";
        }

        /// <summary>
        /// Starts the manifest download (named after the platform).
        /// </summary>
        public static AssetBundleLoadOperation Initialize()
        {
            if (goInstanse == null)
            {
                GameObject go = new GameObject("AssetBundleManager");
                DontDestroyOnLoad(go);
                goInstanse = go.AddComponent<AssetBundleManager>();
            }
            string name = Utility.GetPlatformName();
            Download(name);
            return Add(new AssetBundleLoadManifestOperation(name));
        }

        /// <summary>
        /// isAdditive is ignored here, so the scene is always loaded in single mode and replaces
        /// the open scenes, whereas the sample loads it additively when the flag is true.
        /// </summary>
        public static AssetBundleLoadOperation LoadLevelAsync(string assetBundleName, string levelName, bool isAdditive)
        {
            Download(assetBundleName);
            return Add(new AssetBundleLoadLevelOperation(assetBundleName, levelName));
        }

        public static void FlushAllDownloads()
        {
            foreach (WWW www in downloading.Values) www.Dispose();
            downloading.Clear();
            operations.Clear();
        }

        static AssetBundleLoadOperation Add(AssetBundleLoadOperation op)
        {
            operations.Add(op);
            return op;
        }

        static void Download(string name)
        {
            failed.Remove(name);
            if (loaded.ContainsKey(name) || downloading.ContainsKey(name)) return;
            downloading[name] = new WWW(baseURL + name);
        }

        internal static bool IsFinished(string name) { return loaded.ContainsKey(name) || failed.Contains(name); }

        internal static string[] GetBundle(string name)
        {
            string[] scenes;
            return loaded.TryGetValue(name, out scenes) ? scenes : null;
        }

        internal static void ReportAsyncProgress(float value)
        {
            if (onAnyAsyncOperation != null) onAnyAsyncOperation(value);
        }

        void Update()
        {
            foreach (KeyValuePair<string, WWW> pair in downloading.ToList())
            {
                WWW www = pair.Value;
                if (!www.isDone)
                {
                    if (onDownloadingProgress != null) onDownloadingProgress(pair.Key, www.progress);
                    continue;
                }
                downloading.Remove(pair.Key);
                bool ok = www.error == null;
                if (ok)
                {
                    // Here a bundle is only its text, with one scene name for each non-empty line,
                    // whereas the sample keeps the downloaded AssetBundle object and loads the
                    // scene from it.
                    loaded[pair.Key] = www.text.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
                    if (onDownloadingProgress != null) onDownloadingProgress(pair.Key, 1f);
                }
                else
                {
                    failed.Add(pair.Key);
                    Debug.LogError("Failed downloading bundle " + pair.Key + " from " + www.url + ": " + www.error);
                }
                if (onDownloadingFinish != null) onDownloadingFinish(pair.Key, ok);
            }
            foreach (AssetBundleLoadOperation op in operations.ToList())
            {
                if (!op.Update()) operations.Remove(op);
            }
        }
    }
}

/*
 * Callback signatures for async operation progress and for per-name download progress and
 * completion.
 */
namespace AssetBundles {
    public delegate void OnAnyAsyncOperationEvent(float value);

    public delegate void OnDownloadingFinishedEvent(string name, bool status);

    public delegate void OnDownloadingProgressEvent(string name, float value);
}

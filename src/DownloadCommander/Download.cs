/*
 * Wraps one download so callers see only events. Start launches a coroutine on the Downloader
 * component, and that coroutine creates a DownloadJob and checks the state every frame while it is
 * Downloading or Stopping. The job reports back through the IHandler methods below, which only set
 * fields and flags. The coroutine turns those fields into Updated, Complete and Failed events on
 * its next frame. Stop works outside the coroutine: it halts the job, sets the state to Idle and
 * raises Stopped itself.
 */
using System;
using System.Net;
using System.Collections;

using UnityEngine;

namespace DownloadCommander {

[Serializable]
public class Download : DownloadJob.IHandler {
    #region Types

    /// <summary>
    /// Start accepts only Idle or Failed, and the monitoring coroutine expects to finish in Failed
    /// or Complete.
    /// </summary>
    public enum State {
        Idle,
        Downloading,
        Stopping,
        Stopped,
        Failed,
        Complete
    }

    #endregion

    #region Fields

    private Downloader _downloader;
    private MemoryPool _memoryPool;

    public string url = null;

    private IDownloaded _downloaded = null;
    public State state = State.Idle;
    private DownloadError _error = DownloadError.None;
    private HttpWebResponse _httpResponse = null;
    /// <summary>
    /// Set by the job's OnUpdate and cleared by OnUpdated, so several updates within one frame
    /// raise Updated once, with the latest values.
    /// </summary>
    private bool _progressUpdated = false;
    private long _totalBytesDownloaded = 0;
    private long _onlineFileSize = 0;
    public float progress = 0;

    private DownloadJob _job = null;

    #endregion

    #region Public Methods

    public Download(Downloader downloader, MemoryPool memoryPool, string url, IDownloaded downloaded) {
        _downloader = downloader;
        _memoryPool = memoryPool;

        this.url = url;
        _downloaded = downloaded;
    }

    public HttpWebResponse httpResponse {
        get {
            return _httpResponse;
        }
    }

    private MonoBehaviour surrogate {
        get {
            return _downloader;
        }
    }

    private Downloader.Configuration config {
        get {
            return _downloader.configuration;
        }
    }

    public void Start() {
        switch (state) {
            case State.Idle:
            case State.Failed:
                break;
            default:
                throw new InvalidOperationException("Cannot start download, already downloading (state=" + state + ")");
        }

        if (config.debug) {
            Debug.Log("Starting download");
        }

        surrogate.StartCoroutine(MonitorDownloadCo());
    }

    /// <summary>
    /// Only a Downloading download can be stopped. The state ends at Idle, which makes the
    /// coroutine leave its loop and return without raising Failed or Complete.
    /// </summary>
    public void Stop() {
        if (state != State.Downloading) {
            Debug.LogError("Cannot stop downloading, not downloading (state=" + state + ")");
            return;
        }

        state = State.Stopping;

        if (config.debug) {
            Debug.Log("Stopping download");
        }

        _job.Stop();
        state = State.Idle;

        if (config.debug) {
            Debug.Log("Download stopped");
        }

        OnStopped();
    }

    public string GetLocalPath() {
        return _downloaded.GetLocalPath();
    }

    public byte[] GetData() {
        return _downloaded.GetData();
    }

    #endregion

    #region Event Handlers

    public event Action<Download, long, long, float> Updated;

    private void OnUpdated() {
        _progressUpdated = false;
        if (Updated != null)
            Updated(this, _totalBytesDownloaded, _onlineFileSize, progress);
    }

    public event Action<Download> Complete;

    private void OnComplete() {
        if (Complete != null)
            Complete(this);
    }

    public event Action<Download, DownloadError> Failed;

    private void OnFailed() {
        if (Failed != null)
            Failed(this, _error);
    }

    public event Action<Download> Stopped;

    private void OnStopped() {
        if (Stopped != null)
            Stopped(this);
    }

    #endregion

    #region Private Methods

    // ---- Coroutines ----
    
    private IEnumerator MonitorDownloadCo() {
        // Resets the error, the response and the update flag, so a retry after Failed does not
        // carry values over from the earlier attempt.
        state = Download.State.Downloading;
        _error = DownloadError.None;
        _httpResponse = null;
        _progressUpdated = false;

        _job = new DownloadJob(config, this, _memoryPool, url, _downloaded);
        _job.Start();

        while (state == State.Downloading || state == State.Stopping) {
            if (_progressUpdated) {
                OnUpdated();
            }
            yield return null;
        }

        // Idle means Stop has already halted the job and raised Stopped, so nothing more is raised
        // here.
        if (state == State.Idle) 
            yield break;

        _job = null;

        // Any other end state, including Stopped set by the job's own OnStopped callback, reaches
        // the default branch and throws.
        switch (state) {
            case State.Failed:
                if (config.debug) {
                    Debug.Log("Download failed: error=" + _error +
                        " Application.internetReachability=" + Application.internetReachability);
                }
                OnFailed();
                break;
            case State.Complete:
                if (config.debug) {
                    Debug.Log("Download complete");
                }
                // One last Updated lets listeners see the full size and a progress of 1 before
                // Complete fires.
                OnUpdated();
                OnComplete();
                break;
            default:
                throw new InvalidOperationException("Invalid download finish state: " + state);
        }
    }

    // ---- Callbacks from DownloadJob ----
    void DownloadJob.IHandler.OnUpdate(long totalBytesDownloaded, long onlineFileSize, float progress) {
        _totalBytesDownloaded = totalBytesDownloaded;
        _onlineFileSize = onlineFileSize;
        this.progress = progress;
        _progressUpdated = true;
    }

    void DownloadJob.IHandler.OnComplete() {
        // Sets the downloaded count to the online size, so a 5000-byte file reports 5000 of 5000
        // at 1.0.
        _totalBytesDownloaded = _onlineFileSize;
        progress = 1f;
        state = State.Complete;
    }

    void DownloadJob.IHandler.OnFailed(DownloadError error) {
        state = State.Failed;
        _error = error;
    }

    /// <summary>
    /// Only this path sets the response, so Failed listeners can read httpResponse, for example its
    /// status code.
    /// </summary>
    void DownloadJob.IHandler.OnFailedHttp(HttpWebResponse httpResponse) {
        state = State.Failed;
        _error = DownloadError.HttpError;
        _httpResponse = httpResponse;
    }

    void DownloadJob.IHandler.OnStopped() {
        state = State.Stopped;
    }

    #endregion
}

} // namespace DownloadCommander

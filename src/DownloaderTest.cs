/*
 * Drives downloads from a UI. Start creates one download for the inspector URL and four for fixed
 * URLs, and the two buttons start and stop all five together. Handlers are attached only to the
 * first download, so the status text and the button states follow that download alone.
 */
using DownloadCommander;
using UnityEngine;
using UnityEngine.UI;

public class DownloaderTest : MonoBehaviour
{
    #region Fields

    public string url = string.Empty;
    public Text status;
    public Button startButton;
    public Button stopButton;

    private Download _download;
	private Download d2;
	private Download d3;
	private Download d4;
	private Download d5;

    #endregion

    #region Public Methods

    #endregion

    #region Unity Methods

    private void Start()
    {
        _download = Downloader.DownloadToTemporaryCacheDirectory(url);
        _download.Updated += OnDownloadUpdated;
        _download.Complete += OnDownloadComplete;
        _download.Failed += OnDownloadFailed;
        _download.Stopped += OnDownloadStopped;
        // Shows zero progress before anything has started.
        OnDownloadUpdated(_download, 0, 0, 0);

		d2 = Downloader.DownloadToTemporaryCacheDirectory("http://updates.example/dlc/vod/biba.mp4");
		d3 = Downloader.DownloadToTemporaryCacheDirectory("http://updates.example/dlc/vod/ketobasu.mp4");
		d4 = Downloader.DownloadToTemporaryCacheDirectory("http://updates.example/dlc/vod/mumeireap.mp4");
		d5 = Downloader.DownloadToTemporaryCacheDirectory("http://updates.example/dlc/vod/wazatori.mp4");
    }

    #endregion

    #region Callbacks

    public void onStartClicked()
    {
        startButton.interactable = false;
        stopButton.interactable = true;

        // The start button is disabled before this call, and only the Failed and Stopped handlers
        // enable it again.
        _download.Start();

        Debug.Log("Download started");

		d2.Start ();
		d3.Start ();
		d4.Start ();
		d5.Start ();
	}

    public void onStopClicked()
    {
        stopButton.interactable = false;

        // Stop logs an error and returns for any download that is not Downloading, such as one
        // that has already completed.
        _download.Stop();
		d2.Stop ();
		d3.Stop ();
		d4.Stop ();
		d5.Stop ();
    }

    #endregion

    #region Download Handlers

    private void OnDownloadUpdated(Download download, long totalBytesDownloaded, long onlineFileSize, float progress)
    {
        // The values come straight from the Updated event, so the text reflects the latest state
        // the download's coroutine has seen.
        var progressString = DCUtils.FormatPercent(progress);
        status.text = string.Format("Download: " + progressString + "\n" +
                                    "{0} out of {1}",
                                    DCUtils.FormatFileSize(totalBytesDownloaded), DCUtils.FormatFileSize(onlineFileSize));
    }

    private void OnDownloadComplete(Download download)
    {
        Debug.Log("Download complete");
        Debug.Log("Downloaded file path: " + download.GetLocalPath());

        // Both buttons stay disabled because Start throws on a completed download.
        startButton.interactable = false;
        stopButton.interactable = false;
    }

    private void OnDownloadFailed(Download download, DownloadError error)
    {
        Debug.LogError("Download failed: error=" + error);
        if (error == DownloadError.HttpError)
        {
            // httpResponse is set only for HttpError failures, so it is read only inside this
            // check.
            Debug.LogError("  HTTP status code: " + download.httpResponse.StatusCode);
        }
        
        stopButton.interactable = false;
        startButton.interactable = true;
    }

    private void OnDownloadStopped(Download download)
    {
        Debug.Log("Download stopped");
        startButton.interactable = true;
    }

    #endregion
}

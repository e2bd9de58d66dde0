/*
 * Keeps a download's bytes in one array that Init sizes to the online file size. AppendBuffer
 * copies each received chunk in at the running offset, so the array is full once that offset
 * reaches the size.
 */
using System;

using UnityEngine;

namespace DownloadCommander {

public class DownloadedToMemory : IDownloaded {
    #region Types

    #endregion

    #region Fields

    private byte[] _data;
    private long _totalBytesDownloaded = 0;

    #endregion

    #region Public Methods

    public DownloadedToMemory(Downloader.Configuration config) {
    }

    public long totalBytesDownloaded {
        get {
            return _totalBytesDownloaded;
        }
    }

    public DownloadError Init(long onlineFileSize) {
        _totalBytesDownloaded = 0;
        _data = new byte[onlineFileSize];
        
        return DownloadError.None;
    }

    /// <summary>
    /// Resets only the offset. The old bytes stay in the array until later appends overwrite them.
    /// </summary>
    public void Clear() {
        Debug.LogWarning("Strangely, DownloadedToMemory.clear was called");
        _totalBytesDownloaded = 0;
    }

    public void AppendBuffer(byte[] buffer, int numBytesRead) {
        Buffer.BlockCopy(buffer, 0, _data, (int)_totalBytesDownloaded, numBytesRead);
        _totalBytesDownloaded += numBytesRead;
    }

    public void OnHalt() {
    }
    public void OnComplete() {
    }

    public void Cleanup()
    {
    }

    public string GetLocalPath() {
        throw new InvalidOperationException("Cannot get local path when downloading to memory");
    }

    public byte[] GetData() {
        return _data;
    }

    #endregion
}

} // namespace DownloadCommander

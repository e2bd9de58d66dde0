namespace DownloadCommander
{
    /// <summary>
    /// Where a download's bytes go (a file or memory); called from the job thread.
    /// </summary>
    public interface IDownloaded
    {
        long totalBytesDownloaded { get; }

        /// <summary>
        /// Prepares for a file of onlineFileSize bytes, resuming what is already stored.
        /// </summary>
        DownloadError Init(long onlineFileSize);

        void Clear();

        void AppendBuffer(byte[] buffer, int numBytesRead);

        void OnHalt();

        void OnComplete();

        void Cleanup();

        string GetLocalPath();

        byte[] GetData();
    }
}

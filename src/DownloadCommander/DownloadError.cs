/*
 * Outcome codes for download steps, such as IDownloaded.Init's result.
 */
namespace DownloadCommander
{
    public enum DownloadError
    {
        None,
        HttpError,
        Unknown,
        NoNetwork,
        NoData,
        DiskFull,
    }
}

/// <summary>
/// Eventer event names used by the boot and patch flow; each value is its own name, since other code
/// fires and listens to the same events by literal.
/// </summary>
public static class GameEvent
{
    /// <summary>
    /// Program's boot trace listens to both of these by literal, so changing a value here silently
    /// stops those logs.
    /// </summary>
    public const string EnterVersionCheck = "EnterVersionCheck";
    public const string LeaveVersionCheck = "LeaveVersionCheck";
    /// <summary>
    /// Unlike QueryUserDownloadPatchFiles on the next line, this event is not in the boot trace.
    /// </summary>
    public const string UserConfirmDownloadPatchFile = "UserConfirmDownloadPatchFile";
    public const string QueryUserDownloadPatchFiles = "QueryUserDownloadPatchFiles";
    /// <summary>
    /// All three ServerVersionFile events are traced at boot; the ServerPatchFile ones below are
    /// not.
    /// </summary>
    public const string ServerVersionFileDownloadStart = "ServerVersionFileDownloadStart";
    public const string ServerVersionFileDownloadFail = "ServerVersionFileDownloadFail";
    public const string ServerVersionFileInvalid = "ServerVersionFileInvalid";
    public const string ServerPatchFileDownloadStart = "ServerPatchFileDownloadStart";
    public const string ServerPatchFileDownloadFail = "ServerPatchFileDownloadFail";
    public const string StartVersionPatchTask = "StartVersionPatchTask";
    /// <summary>
    /// The per-file download events are not among the boot trace's names, so they are not logged
    /// there.
    /// </summary>
    public const string StartDownloadingFile = "StartDownloadingFile";
    public const string DownloadingFileProgress = "DownloadingFileProgress";
    public const string DownloadingFileDone = "DownloadingFileDone";
    public const string DownloadFileWriteError = "DownloadFileWriteError";
    public const string CdnPatchFileInvalid = "CdnPatchFileInvalid";
    public const string VersionNeedInstallNewBinary = "VersionNeedInstallNewBinary";
    public const string VersionUpdateFinished = "VersionUpdateFinished";
    /// <summary>
    /// Traced at boot, with its Fire arguments printed after the name.
    /// </summary>
    public const string GameStartProgressValue = "GameStartProgressValue";
    public const string GameLaunchFailed = "GameLaunchFailed";
    /// <summary>
    /// Not traced at boot.
    /// </summary>
    public const string GameReload = "GameReload";
}

/// <summary>
/// Static build switches for release mode and version updates, all enabled by default.
/// </summary>
public static class BuildSetting {
    public static bool ReleaseMode = true;
    public static bool EnableVersionUpdate = true;
    public static bool FirstRunCheckVersionUpdate = true;
}

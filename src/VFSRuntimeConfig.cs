/// <summary>
/// One VFS entry: its Resources path, the derived document file name with .bytes appended, and a
/// full-read flag.
/// </summary>
public class VFSRuntimeConfig {
    public VFSRuntimeConfig(string _internalAssetPath, bool _fullReadStream) {
        internalAssetPath = _internalAssetPath;
        fullReadStream = _fullReadStream;
        documentPathname = internalAssetPath + ".bytes";
    }

    public string internalAssetPath;
    public string documentPathname;
    public bool fullReadStream;
}

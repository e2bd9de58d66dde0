/*
 * Holds a patched bundle's file path together with a VersionData built from the version passed to
 * the constructor.
 */
using UnityEngine;

public class PatchedBundleRecord {
    public string bundleFilePath;
    public VersionData recentVersion;

    public PatchedBundleRecord(string _bundleFilePath, VersionData _recentVersion) {
        this.bundleFilePath = _bundleFilePath;
        this.recentVersion = new VersionData(_recentVersion);
    }
}

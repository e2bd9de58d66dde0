/*
 * Wraps a shared AssetBundle with a public reference count that starts at 1 for its first
 * reference.
 */
using UnityEngine;

public class SharedBundleRecord {
    AssetBundle sharedBundle;
    public int ReferenceCount = 1;

    public SharedBundleRecord(AssetBundle bundle) {
        this.sharedBundle = bundle;
    }

    public AssetBundle Bundle {
        get { return this.sharedBundle; }
    }
}

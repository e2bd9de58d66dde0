/*
 * On each enable, clears the points of every TrailRenderer under this object, inactive ones
 * included, so a re-enabled object starts with empty trails.
 */
using UnityEngine;

/// <summary>
/// 拖尾效果缓存清理
/// </summary>
public class TrailRendererCleaner : MonoBehaviour {

    private void OnEnable()
    {
        TrailRenderer[] trailRenderers = GetComponentsInChildren<TrailRenderer>(true);
        foreach(var renderer in trailRenderers)
        {
            renderer.Clear();
        }
    }

}

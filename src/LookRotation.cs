/*
 * Turns the object to face the main camera, or alterCamera when set, while a child renderer is
 * visible. The lockAxis components above 0.5 are read only once in Awake, so later edits have no
 * effect. The component disables itself whenever no child has a Renderer and checks again when
 * children change.
 */
using UnityEngine;

public class LookRotation : MonoBehaviour {
    public Camera alterCamera;
    public Vector3 lockAxis = Vector3.zero;

    private bool lockX;
    private bool lockY;
    private Renderer targetRenderer;

    private void Awake() {
        lockX = lockAxis.x > 0.5f;
        lockY = lockAxis.y > 0.5f;

        var childCount = transform.childCount;
        for (var i = 0; i < childCount; i++) {
            var child = transform.GetChild(i);
            // Each direct child gets a TransformChildrenChangedNotify component, added only if it
            // is absent.
            GameObjectHelper.AddMissingComponent<TransformChildrenChangedNotify>(child.gameObject);
        }
        OnTransformChildrenChanged();
    }

    void OnTransformChildrenChanged() {
        targetRenderer = GetComponentInChildren<Renderer>();
        if (null != targetRenderer) {
            enabled = true;
            Update();
        }
        else {
            enabled = false;
        }
    }

    void Update() {
        if (null != targetRenderer) {
            if (targetRenderer.isVisible) {
                var cam = null != alterCamera ? alterCamera : Camera.main;
                if (null != cam) {
                    var camPos = cam.transform.position;
                    var myPos = transform.position;
                    // Matching the target height removes pitch, so the object turns only around
                    // the vertical axis; lockY does the same for the x offset.
                    if (lockX) {
                        camPos.y = myPos.y;
                    }
                    if (lockY) {
                        camPos.x = myPos.x;
                    }
                    transform.LookAt(camPos);
                }
            }
        }
    }
}

/*
 * Adds the rotate Euler angles in local space every frame, so speed depends on frame rate.
 */
using UnityEngine;

public class SimpleAnimationRotate : MonoBehaviour {
    public Vector3 rotate = new Vector3();

    private void Update() {
        transform.rotation = transform.rotation * Quaternion.Euler(rotate);
    }
}

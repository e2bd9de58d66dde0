/*
 * Each late update, moves LineRenderer vertex i onto the position of points[i], skipping null
 * entries; the renderer needs at least as many positions as points.
 */
using System.Collections.Generic;
using UnityEngine;

public class EfxLine : MonoBehaviour {
    public List<GameObject> points;

    LineRenderer line;

    void LateUpdate() {
        if (line == null) {
            line = GetComponent<LineRenderer>();
        }
        if (line != null) {
            for (int i = 0; i < points.Count; i++) {
                if (points[i] != null) {
                    line.SetPosition(i, points[i].transform.position);
                }
            }
        }
    }
}

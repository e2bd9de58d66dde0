// Stand-in for UnityEngine.UI's GraphicRaycaster (UnityEngine.UI), written from the callers in src/.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Hits the raycast-target Graphics of its Canvas whose rect holds the pointer, seen through the canvas camera.
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas { get { return GetComponent<Canvas>(); } }

        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null || c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        public override int sortOrderPriority
        {
            get
            {
                Canvas c = canvas;
                return c != null && c.renderMode == RenderMode.ScreenSpaceOverlay ? c.sortingOrder : base.sortOrderPriority;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null)
            {
                return;
            }
            c.Fit();
            Camera cam = eventCamera;
            Vector2 sp = eventData.position;
            // Graphics in hierarchy order: a later one is drawn over an earlier one, so its depth is higher.
            Graphic[] graphics = c.GetComponentsInChildren<Graphic>();
            var hits = new List<int>();
            for (int i = 0; i < graphics.Length; i++)
            {
                Graphic g = graphics[i];
                if (g.raycastTarget && g.rectTransform != null && RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, sp, cam) && g.Raycast(sp, cam))
                {
                    hits.Add(i);
                }
            }
            // Depth here is the hierarchy index, and the hits are reversed so the topmost Graphic
            // comes first; Unity instead sorts hits by each Graphic's drawn depth and skips any
            // Graphic not yet drawn.
            hits.Reverse();
            Ray ray = cam != null ? cam.ScreenPointToRay(sp) : new Ray(new Vector3(sp.x, sp.y, -100f), Vector3.forward);
            Vector3 viewDir = cam != null ? cam.transform.forward : Vector3.forward;
            foreach (int depth in hits)
            {
                Transform t = graphics[depth].transform;
                Vector3 forward = t.forward;
                // Reversed Graphics are always skipped here; in Unity this depends on
                // ignoreReversedGraphics, which is on by default.
                if (Vector3.Dot(viewDir, forward) <= 0f)
                {
                    continue;
                }
                float distance = 0f;
                if (cam != null)
                {
                    distance = Vector3.Dot(forward, t.position - ray.origin) / Vector3.Dot(forward, ray.direction);
                    if (distance < 0f)
                    {
                        continue;
                    }
                }
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = t.gameObject,
                    module = this,
                    distance = distance,
                    screenPosition = sp,
                    index = resultAppendList.Count,
                    depth = depth,
                    sortingLayer = c.sortingLayerID,
                    sortingOrder = c.sortingOrder,
                    worldPosition = ray.origin + ray.direction * distance,
                    worldNormal = -forward
                });
            }
        }
    }
}

// Stand-in for UnityEngine.EventSystems' Physics2DRaycaster (UnityEngine.UI), written from the callers in src/.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Hits the 2D colliders under the pointer along the ray of the camera on this object (or the main camera).
    public class Physics2DRaycaster : BaseRaycaster
    {
        public override Camera eventCamera
        {
            get
            {
                Camera cam = GetComponent<Camera>();
                return cam != null ? cam : Camera.main;
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Camera cam = eventCamera;
            if (cam == null)
            {
                return;
            }
            Ray ray = cam.ScreenPointToRay(eventData.position);
            float dirZ = ray.direction.z;
            float distance = Mathf.Approximately(dirZ, 0f) ? Mathf.Infinity : Mathf.Abs((cam.farClipPlane - cam.nearClipPlane) / dirZ);
            // The layer mask is only the camera's culling mask, unlike Unity, which also applies
            // the raycaster's event mask. No check is made that the pointer lies inside the
            // camera's viewport either.
            foreach (RaycastHit2D hit in Physics2D.GetRayIntersectionAll(ray, distance, cam.cullingMask))
            {
                GameObject go = hit.collider.gameObject;
                SpriteRenderer sr = go.GetComponent<SpriteRenderer>();
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = Vector3.Distance(cam.transform.position, hit.point),
                    worldPosition = hit.point,
                    worldNormal = hit.normal,
                    screenPosition = eventData.position,
                    index = resultAppendList.Count,
                    sortingLayer = sr != null ? sr.sortingLayerID : 0,
                    sortingOrder = sr != null ? sr.sortingOrder : 0
                });
            }
        }
    }
}

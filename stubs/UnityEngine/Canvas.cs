// Stand-in for UnityEngine's Canvas, CanvasGroup and RenderMode (UnityEngine.UIModule), written from the callers in src/.
namespace UnityEngine
{
    public enum RenderMode
    {
        ScreenSpaceOverlay,
        ScreenSpaceCamera,
        WorldSpace
    }

    // A root screen-space canvas lays itself over the screen as Unity does: sized to the screen, placed at the
    // screen centre (overlay) or planeDistance in front of worldCamera, scaled to fill the view.
    public sealed class Canvas : Behaviour
    {
        RenderMode m_RenderMode;
        Camera m_WorldCamera;
        float m_PlaneDistance = 100f, m_ScaleFactor = 1f;

        public int sortingOrder;
        public int sortingLayerID;

        // A nested canvas reports the render mode and camera of the canvas above it, as Unity's do.
        public RenderMode renderMode { get { return isRootCanvas ? m_RenderMode : transform.parent.GetComponentInParent<Canvas>().renderMode; } set { m_RenderMode = value; Fit(); } }
        public Camera worldCamera { get { return isRootCanvas ? m_WorldCamera : transform.parent.GetComponentInParent<Canvas>().worldCamera; } set { m_WorldCamera = value; Fit(); } }
        public float planeDistance { get { return m_PlaneDistance; } set { m_PlaneDistance = value; Fit(); } }
        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; Fit(); } }

        public bool isRootCanvas
        {
            get { return transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null; }
        }

        void OnEnable()
        {
            Fit();
        }

        internal void Fit()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas || Screen.height <= 0)
            {
                return;
            }
            float w = Screen.width, h = Screen.height;
            rt.sizeDelta = new Vector2(w, h) / m_ScaleFactor;
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_WorldCamera : null;
            if (cam == null)
            {
                rt.position = new Vector3(w * 0.5f, h * 0.5f, 0f);
                rt.rotation = Quaternion.identity;
                rt.localScale = Vector3.one * m_ScaleFactor;
                return;
            }
            float viewHeight = cam.orthographic ? 2f * cam.orthographicSize
                : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
            rt.position = cam.transform.position + cam.transform.forward * m_PlaneDistance;
            rt.rotation = cam.transform.rotation;
            rt.localScale = Vector3.one * (viewHeight / h * m_ScaleFactor);
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;
    }
}

// Stand-in for UnityEngine's Camera (UnityEngine.CoreModule), written from the callers in src/: keeps its settings and does the real projection maths.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Cameras = new List<Camera>();

        float m_Aspect = -1f;
        Matrix4x4? m_Projection;

        public float fieldOfView = 60f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public float depth;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Camera()
        {
            s_Cameras.Add(this);
        }

        public static Camera[] allCameras
        {
            get
            {
                s_Cameras.RemoveAll(c => c == null);
                return s_Cameras.FindAll(c => c.isActiveAndEnabled).ToArray();
            }
        }

        public static Camera main
        {
            get
            {
                foreach (var c in allCameras)
                {
                    if (c.tag == "MainCamera")
                    {
                        return c;
                    }
                }
                return null;
            }
        }

        // The camera draws into its target texture when it has one, otherwise onto the screen.
        float targetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float targetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get { return new Rect(rect.x * targetWidth, rect.y * targetHeight, rect.width * targetWidth, rect.height * targetHeight); }
            set { rect = new Rect(value.x / targetWidth, value.y / targetHeight, value.width / targetWidth, value.height / targetHeight); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect
        {
            get
            {
                if (m_Aspect > 0f)
                {
                    return m_Aspect;
                }
                var r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
            set { m_Aspect = value; }
        }

        public void ResetAspect() { m_Aspect = -1f; }

        /// <summary>
        /// Draws nothing, while Unity renders the camera into its target.
        /// </summary>
        public void Render() { }

        // Unity's view space is right-handed: the camera looks down -Z there, down +Z in the world.
        public Matrix4x4 cameraToWorldMatrix
        {
            get { return Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one) * Matrix4x4.Scale(new Vector3(1f, 1f, -1f)); }
        }

        public Matrix4x4 worldToCameraMatrix { get { return cameraToWorldMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (m_Projection.HasValue)
                {
                    return m_Projection.Value;
                }
                if (orthographic)
                {
                    float w = orthographicSize * aspect;
                    return Matrix4x4.Ortho(-w, w, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
                }
                return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
            }
            set { m_Projection = value; }
        }

        public void ResetProjectionMatrix() { m_Projection = null; }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var view = worldToCameraMatrix.MultiplyPoint3x4(p);
            var clip = projectionMatrix * new Vector4(view.x, view.y, view.z, 1f);
            float w = clip.w != 0f ? clip.w : 1e-7f;
            return new Vector3((clip.x / w + 1f) * 0.5f, (clip.y / w + 1f) * 0.5f, -view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            // The view-space line through the viewport point (near to far plane), cut at depth v.z.
            var inv = projectionMatrix.inverse;
            float nx = v.x * 2f - 1f, ny = v.y * 2f - 1f;
            var near = inv.MultiplyPoint(new Vector3(nx, ny, -1f));
            var far = inv.MultiplyPoint(new Vector3(nx, ny, 1f));
            float dz = far.z - near.z;
            float t = dz != 0f ? (-v.z - near.z) / dz : 0f;
            return cameraToWorldMatrix.MultiplyPoint3x4(Vector3.LerpUnclamped(near, far, t));
        }

        public Vector3 ViewportToScreenPoint(Vector3 v)
        {
            var r = pixelRect;
            return new Vector3(r.x + v.x * r.width, r.y + v.y * r.height, v.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 s)
        {
            var r = pixelRect;
            return new Vector3(r.width != 0f ? (s.x - r.x) / r.width : 0f, r.height != 0f ? (s.y - r.y) / r.height : 0f, s.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p) { return ViewportToScreenPoint(WorldToViewportPoint(p)); }

        public Vector3 ScreenToWorldPoint(Vector3 s) { return ViewportToWorldPoint(ScreenToViewportPoint(s)); }

        public Ray ViewportPointToRay(Vector3 v)
        {
            var near = ViewportToWorldPoint(new Vector3(v.x, v.y, nearClipPlane));
            var far = ViewportToWorldPoint(new Vector3(v.x, v.y, farClipPlane));
            return new Ray(near, far - near);
        }

        public Ray ScreenPointToRay(Vector3 s) { return ViewportPointToRay(ScreenToViewportPoint(s)); }
    }
}
